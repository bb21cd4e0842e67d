/// <summary>
/// The order is the old save's: ImportData reads steps 0 to 14 from "Samouczek 0" to "Samouczek
/// 14" and steps 15 to 18 from "OpisZakladki 0" to "OpisZakladki 3", by number.
/// </summary>
public enum TutorialStep
{
    EnteringNick,
    BuildButton,
    BuildingOfStand1,
    RawMaterialAtStand,
    StandFinishedProduction,
    BuildingOfStand2,
    UpgradeButton,
    SelectingWorker,
    RepairOfStand,
    WholeProductionLineWasBuilt,
    CarWasProduced,
    CarParked,
    RawMaterials,
    TrainingOfWorker,
    Production,
    // Old descriptions of the human resources and achievements tabs; no step shows them now.
    TabDescription0,
    TabDescription1,
    TabDescription2,
    TabDescription3,
    Bonuses
}
