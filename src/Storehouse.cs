using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using TMPro;
using Assets.Scripts.Production_line.OfflineIncome;

public class StorehouseData
{
    public int level = 0;
    public int capacity = 50; // startowa pojemność
    public float upgradingTimeInSeconds;
    public bool upgradingInProgress;
    public float upgradingTimePassed;
    public Dictionary<int, int> rawMaterials = new Dictionary<int, int>();
}

public class Storehouse: Singleton<Storehouse>
{
    [HideInInspector] public int maxLevel = 49; // poziom 49 (ostatni) (tu bedzie wyglad ret_kon)
    public StorehouseAppearance appearance;
    public Dictionary<int, RawMaterial> rawMaterials;
    public StorehouseData data;
    List<int> addedCapacities = new List<int>() {10, 20, 50, 100, 200, 400, 750, 1000, 1500, 2000}; // o ile sie powiekszy kolejny level
    [HideInInspector] public int maxCapacity;
    [HideInInspector] public List<int> maxCapacitiesOnEraChange;
    public static bool canAddMaterialsWithQuickButton = true; // potrzebne - żeby nie zazylbyc malo materialow po kliknieciu w quick buttons przyciskiem dddmaterial/enoughRaw
    [HideInInspector] public int level {get{return data.level;}}
    [HideInInspector] public int capacity {get{return data.capacity;}}
    [HideInInspector] public float upgradingTimeInSeconds {get{return data.upgradingTimeInSeconds;}}
    [HideInInspector] public bool upgradingInProgress {get{return data.upgradingInProgress;}}
    [HideInInspector] public float upgradingTimePassed {get{return data.upgradingTimePassed;}}
    [HideInInspector] public long upgradingPrice;
    [HideInInspector] public int skipCrystalsMaxPrice;
    [HideInInspector] public PayButton payButton;
	public const float levelWorkTimeMultiplier = 0.98f;

    private bool offlineTimeWasAdded;

    private void Start()
    {
        data = Singleton<Player>.Instance.storehouseData;

        // Appearance waits one frame so the objects it relies on are loaded after reconnecting.
        StartCoroutine(UpdateAppearanceInNextFrame()); // gdybyśmy chcieli uruchomić wszystko w jednej klatce to przy kolejnym podłączeniu ten obiekt jeszcze nie zostanie załadowany przy obliczaniu price i capacity (mogłoby być nul) -> dlatego update się odpala w koreutynie (bez price i capacity value)

        if(data.upgradingInProgress) // podłączenie do ulepszania, jeśli wcześniej zostawiliśmy budynek podczas ulepszania
        {
            ContinueUpgrading();
        }

        maxCapacity = GetCapacity(maxLevel);
        
        maxCapacitiesOnEraChange = new List<int>() {0, 190, 940, 3940, 12690, 28190}; // max pojemność na początku ery (jakby cos psulo sie za bardzo z tym calym addedCapacities, to mozna tutaj wpisac recznie potrzebne max pojemnosci)

        rawMaterials = new Dictionary<int, RawMaterial>();
    }

	public float UpgradingTimeLeft ()
	{
		return upgradingTimeInSeconds - upgradingTimePassed;
	}

    private IEnumerator UpdateAppearanceInNextFrame()
    {
        yield return null;

        appearance.UpdateAppearance();
    }

    public void StartUpdateCanAddMaterialsWitQuickButton()
    {
        StartCoroutine(UpdateCanAddMaterials());
    }
    
    /// <summary>
    /// Blocks quick-button material adds for 0.1 s so stands can notice the change before using it.
    /// </summary>
    private IEnumerator UpdateCanAddMaterials() // potrzebna żeby stand zdążył zobaczyc zmianę w canAddMaterials zanim z niej skorzystamy
    {
        canAddMaterialsWithQuickButton = false;
        yield return new WaitForSeconds(0.1f);
        canAddMaterialsWithQuickButton = true;
    }

    public int GetMaterialsOnStand(int standNumber)
    {
        // Stand numbers start at 1 and dictionary keys start at 0.
        return rawMaterials[standNumber - 1].quantity;
    }

    public void AddRawMaterialsToStand(int standNumber, int numberOfMaterials, int price)
    {
        Player.SubtractMoney(price);
        rawMaterials[standNumber - 1].Add(numberOfMaterials);
    }

    public int GetPriceForBuyingMaterials(int standNumber, int numberOfMaterials, bool startPrice = false)
    {
        return rawMaterials[standNumber - 1].GetPrice(startPrice) * numberOfMaterials;
    }

    public int GetPriceForSelingMaterials(int standNumber, int numberOfMaterials)
    {
        return rawMaterials[standNumber - 1].PriceSell() * numberOfMaterials; // stała cena odkupienia materiałów
    }

    public void SubstractRawMaterialsFromStand(int standNumber, int numberOfMaterials)
    {
        rawMaterials[standNumber - 1].Substract(numberOfMaterials); // odejmij określoną liczbę materiałów od stanowiska
        Singleton<PanelManager>.Instance.TryToRefreshInformationInPanel(Panel.RawMaterials);
    }

    public bool FirstMaterialsAreAvailable()
    {
        return IsThereEnoughMaterials(1);
    }

    public bool IsThereEnoughMaterials(int standNumber)
    { 
        return GetMaterialsOnStand(standNumber) >= ProductionController.Instance.stands[standNumber - 1].materialsRequiredToBuildSubassembly;
    }

    private IEnumerator UpdateUpgrading()
    {
        while(upgradingInProgress)
        {
            // Time advances by the controller's frequency per wait, so this must match the
            // WaitForSeconds interval below.
            data.upgradingTimePassed += Singleton<ProductionController>.Instance.upgradeAndBuildFrequency;

            // On completion upgradingInProgress becomes false, which ends the loop after the save
            // below.
            if(upgradingTimePassed >= upgradingTimeInSeconds)
            {
                UpgradingCompleted();
            }

			yield return new WaitForSeconds(Singleton<ProductionController>.Instance.upgradeAndBuildFrequency);
            Singleton<Player>.Instance.SaveStorehouse(data);
        }
    }

    public void UpgradingCompleted() // ulepszenie zakończone, zmiana level itd.
    {
        // The capacity gain is read with the old level, before level is incremented.
        data.upgradingInProgress = false;
        data.capacity += GetAddedCapacity(level);
        data.level += 1;

        Singleton<Era>.Instance.TryToAddEra();
        Singleton<Player>.Instance.SaveStorehouse(data);

        Singleton<Forklift>.Instance.UpdateRouteEndAndLeftBoxPosition();

        appearance.OnFinishUpgrading();

        // A subassembly that could not be created during the upgrade is retried once the upgrade
        // ends.
        if(Singleton<Subassemblies>.Instance.upgradingIsInProgress) // jeśli podczas ulepszenia magazynu, dostaniemy dodatkowy subassembly - to nie będzie wstanie go uzyskać, więc gdy skończy się ulepszanie - spróbuj ponownie
        {
            StartCoroutine(Singleton<Subassemblies>.Instance.CreateNewSubassembly(0));
        }

        Singleton<ProductionController>.Instance.UpdateQuickButtonsForAllStands();
        Singleton<Sounds>.Instance.PlaySound(SoundName.BuildingOrUpgradingFinished);
        Singleton<Achievements>.Instance.SetAmountForAchievement(data.level + 1, AchievementType.Storehouse);
        Singleton<Tasks>.Instance.BuidlingWasUpgraded();
    }

    public bool IsAtMaxLevel()
    {
        // Max is reached at maxLevel - 1, to match the stands' level convention.
        return level >= maxLevel - 1; // level - 1, żeby było jak na stanowisku
    }

    public void StartUpgrading() // ulepszanie - start
    {
        data.upgradingTimePassed = 0; // w stand controllerze zresetuje utowrzy sie taki timer
        data.upgradingTimeInSeconds = UpgradeTimeAndPrice.Instance.GetParkingAndStorehouseUpgradeTime(level + 1, UpgradeBuildingType.Storehouse);
        data.upgradingInProgress = true;

        StartCoroutine(UpdateUpgrading()); // aktualizacja ulepszania (gdyby one były update - bedá się over ladowywlac)
        appearance.OnStartUpgrading();
        Player.SubtractMoney(upgradingPrice);
        Singleton<Sounds>.Instance.PlaySound(SoundName.BuildingOrUpgradingStarted);
    }

    public void ContinueUpgrading() // zapisany save i próba kontynuacji ulepszania
    {
        StartCoroutine(UpdateUpgrading());
        appearance.OnStartUpgrading();
    }

    public void ReduceUpgradeTime() // buy watching video 
    {
        if (upgradingInProgress)
	    {
		    float percentage = 45.0f / 100.0f;
		    // Moves elapsed time forward by 45% of the whole duration, not of what is left.
		    // Example: 100 s total, 70 s passed gives 115, which is clamped to 100.
		    data.upgradingTimePassed += percentage * upgradingTimeInSeconds; // przywrócenie x procent oryginalnego czasu (x (-) czas skrócony)
		    if (data.upgradingTimePassed > upgradingTimeInSeconds) // jeśli czas spadł do 0 lub poniżej
		    {
			    data.upgradingTimePassed = upgradingTimeInSeconds;
            }

		    appearance.UpdateUpgradingTimeLeft();
	    }
    }

	public void SkipUpgradeTime() // buy currency
	{
		if(upgradingInProgress)
		{
			data.upgradingTimePassed = upgradingTimeInSeconds;
		    appearance.UpdateUpgradingTimeLeft();
		}

        // Crystals are charged at the current button price even when no upgrade is running.
        Player.SubtractCrystals(payButton.price);
        
        AnalyticsEvents.EventsManagerMethods.BuildingOrUpgradingTimeWasSkippedByPayingCrystals();
	}

    public int GetAddedCapacity(int level) // zwraca capacity który został dodany na dany level
    {
        // Each group of 5 levels, counted from level+1, adds the next amount from addedCapacities.
        // Example: level 3 gives index (3+1)/5 = 0, so +10; level 4 gives index 1, so +20. Levels
        // above 48 would run past the 10 entries.
        return addedCapacities[(level + 1) / 5]; // co 5 levelów jest zmiana capacity o x (takie sa dane)
    }

    private int GetCapacity(int maxLevel) // zwraca cała capacity na danym level
    {
        // Starts from a new storehouse's capacity, as the loop adds every level's gain.
        int capacity = new StorehouseData().capacity;

        for(int i = 0; i < maxLevel - 1; i++) // wylicz wszsytkie 'add capacity'
        {
            capacity += GetAddedCapacity(i);
        }

        return capacity;
    }

    public long GetPriceOfMaterialsNeededToBuildCar(Dictionary<CarParams, int> amountOfMaterials)
    {
        long result = 0;

        result += GetPriceForBuyingMaterials(1, amountOfMaterials[CarParams.FirstResource], true); 
        result += GetPriceForBuyingMaterials(2, amountOfMaterials[CarParams.SecondResource], true); 
        result += GetPriceForBuyingMaterials(3, amountOfMaterials[CarParams.ThirdResource], true); 
        result += GetPriceForBuyingMaterials(4, amountOfMaterials[CarParams.FourthResource], true); 
        result += GetPriceForBuyingMaterials(5, amountOfMaterials[CarParams.FifthResource], true); 

        return result;
    }

    private int GetSumOfMaterials()
    {
        int sum = 0;

        foreach(KeyValuePair<int, RawMaterial> k in rawMaterials)
        {
            sum += k.Value.quantity;
        }

        return sum;
    }
    
    public IEnumerator TryToAddOfflineTimeForUpgrading(float delay, int offlineTimeInSeconds)
    {
        if(delay > 0) // wejscia na koreutyne moga byc nieasynchroniczne
        {
            yield return new WaitForSeconds(delay);
        }
    
        // Offline time is added at most once per Storehouse instance, even if the coroutine is
        // started several times.
        if(upgradingInProgress && !offlineTimeWasAdded)
        {
            data.upgradingTimePassed += offlineTimeInSeconds;
            offlineTimeWasAdded = true;
        }
    }
}
