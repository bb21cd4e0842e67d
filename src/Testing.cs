using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

#if ENABLE_LOG
    using Debug = UnityEngine.Debug;
#else
    using Debug = FakeDebug;
#endif

// class will be active in build mode even if there is no button the gameObject.SetActive(false);
public class Testing : Singleton<Testing> {
    public GameObject buttonsContainer;
    public Text fps;
    public Button hideShowButtonsButtons;
    public Text hideShowButtonsText;
    public Toggle shorterTimeToggle;
    public Toggle singleTapToggle;
    public Toggle dailyLoginShorterTimeToggle;
    public Toggle serverErrorToggle;
    public Toggle overUIToggle;
    public Text apiText;
    public const float apiDelay = 10f;
    public static bool isDelayForApiOn;
    public const bool ignoreServerTime = false;

    // in build mode private variables don't survive scene loading
    [HideInInspector] public bool shorterTime;
    [HideInInspector] public bool singleTap;
    [HideInInspector] public bool dailyLoginShorterTime;
    [HideInInspector] public bool serverError;

    [HideInInspector] public int companyPoints;

    bool buttonsAreHidden = false;
    const bool buttonsContainerShouldBeActive = false;

    void Start() {
        buttonsContainer.SetActive(buttonsContainerShouldBeActive);
        apiText.text = ApiManager.stage ? "stage" : "prod";
        AddInstantiatedButtons();

        if (Application.platform == RuntimePlatform.WindowsEditor) {
            var screenshotBase64 = "";
            if (!string.IsNullOrEmpty(screenshotBase64)) { 
                byte[] screenshot = Convert.FromBase64String(screenshotBase64);
                File.WriteAllBytes("screenshot.png", screenshot);
            }
        }
    }

    void AddInstantiatedButtons() {
        AddButton("Remove sounds of buttons", Singleton<Sounds>.Instance.RemoveSoundsOfButtons);
        AddButton("Release pool", Singleton<Sounds>.Instance.ReleasePool);
        AddButton("Remove auth token", () => Singleton<SaveGame>.Instance.Remove("authToken"));
        AddButton("Unlock all cars", UnlockAllCars);
        AddButton("Error", () => {
            int zero = 0;
            int dividend = 0;
            var dividedByZero = dividend / zero;
        });
    }

    void AddButton(string name, UnityEngine.Events.UnityAction listener) {
        var button = ((GameObject) Instantiate(Resources.Load("Panels/Testing buttons/" + name), transform.Find("Container"))).GetComponent<Button>();
        button.onClick.AddListener(listener);
    }
    
    public static void OnGameWasStarted() {
        ApiManager.stage = false;
    }

    public static bool ShouldShowGamesOfferFaster() {
        return false;
    }

    void Update() {
        fps.text = ((int) (1.0f / Time.smoothDeltaTime)).ToString();
    }
    
    // montage

    public void AddCars(int numberOfCars) {
        StartCoroutine(NotImmediatelyAddCars(numberOfCars));
    }

    IEnumerator NotImmediatelyAddCars(int numberOfCars) {
        const float delay = 1f;
        for (var i = 0; i < numberOfCars; i++) {
            if (Singleton<Parking>.Instance.HasFreeParkingSpots()) {
                var subassembly = Singleton<Subassemblies>.Instance.subassemblyPrefab.GetComponent<Subassembly>();
                subassembly.data = new SubassemblyData();
                subassembly.data.carInformation = Singleton<Production>.Instance.currentlyManufacturedCar;
                Singleton<Parking>.Instance.CreateParkingCar(subassembly);
                yield return new WaitForSeconds(delay);
            }
        }
    }

    public void SellCars(int numberOfCars) {
        StartCoroutine(NotImmediatelySellCars(numberOfCars));
    }

    IEnumerator NotImmediatelySellCars(int numberOfCars) {
        const float delay = 1f;
        for (var i = 0; i < numberOfCars; i++) {
            var car = Singleton<Parking>.Instance.GetRandomCar();
            if (car != null) {
                Singleton<CarSeller>.Instance.SellCar(car);
                yield return new WaitForSeconds(delay);
            } else {
                break;
            }
        }
    }

    public void SetTimeScale(float time) {
        Time.timeScale = time;
    }

    public void UpgradeStands() {
        foreach (var stand in Singleton<ProductionController>.Instance.stands) {
            stand.UpgradingCompleted();
        }
    }

    public void ChangeShifts() {
        Singleton<Player>.Instance.dateTime = Singleton<Player>.Instance.dateTime.AddHours(8);
        OnAddedTime();
    }

    public void AddDay() {
        Singleton<Player>.Instance.dateTime = Singleton<Player>.Instance.dateTime.AddHours(24);
        OnAddedTime();
    }

    void OnAddedTime() {
        StartCoroutine(Singleton<HumanResources>.Instance.PayToWorkers(0));
        StartCoroutine(Singleton<HumanResources>.Instance.AddAvailableTrainingToWorkers(0));
    }

    public void AddAvailableTraining() {
        Singleton<HumanResources>.Instance.AddAvailableTrainingForAllWorkers(10);
    }

    public void HideShowButtons() {
        buttonsAreHidden = !buttonsAreHidden;
        hideShowButtonsText.text = buttonsAreHidden ? "Show buttons" : "Hide Buttons";
        foreach (Transform child in gameObject.transform.Find("Container")) {
            if (child.GetComponent<Button>() != null || child.GetComponent<Toggle>() != null) {
                if (child != hideShowButtonsButtons.transform) {
                    child.gameObject.SetActive(buttonsAreHidden == false);
                }
            }
        }
    }

    public void BuildAllStands() {
        foreach (var stand in Singleton<ProductionController>.Instance.stands) {
            if (stand.state == StandState.Available || stand.state == StandState.Hidden) {
                stand.BuildingCompleted();
            }
        }
    }
    
    public void AddMoney(int amount) {
        Player.AddMoney(amount);
    }

    public void SubtractMoney(int amount) {
        Player.SubtractMoney(amount);
    }
    
    public void AddCrystals(int amount) {
        Player.AddCrystals(amount, AnalyticsEvents.SourceOfCrystalEarnings.Testing);
    }

    public void AddPrestige() {
        Player.AddPrestige();
    }

    public void AddCompanyPoints(int points) {
        companyPoints += points;
    }

    public void SetShorterTime() {
        shorterTime = shorterTimeToggle.isOn;
        isDelayForApiOn = shorterTime;
    }

    public void Powerups() {
        PowerupsController.isTestingMode = true;
        SceneManager.LoadScene("Game");
        Singleton<Player>.Instance.Load();
    }

    public void ToggleApi() {
        ApiManager.stage = !ApiManager.stage;
        SceneManager.LoadScene("Game");
        Singleton<Player>.Instance.Load();
    }

    public void SetSingleTap() {
        singleTap = singleTapToggle.isOn;
    }

    public void DailyLoginShorterTime() {
        dailyLoginShorterTime = dailyLoginShorterTimeToggle.isOn;
        Singleton<DailyLogin>.Instance.AddNewDataToRewardsTable(false, new DateTime());
        Singleton<DailyLogin>.Instance.UpdateNearestTimeAfterPlayerCanAcceptReward(startRefreshCoroutine: true);
    }

    public void ResetSavegame() {
        SaveGame.ClearSavedGame();
        SceneManager.LoadScene("Register");
    }

    public void SetServerError() {
        serverError = serverErrorToggle.isOn;
    }

    public void ButtonsOverUI() {
        if (overUIToggle.isOn) {
            transform.SetAsLastSibling();
        } else {
            transform.SetAsFirstSibling();
        }
    }

    public void EmployAllWorkers() {
        if (HumanResources.data.notEmployedWorkers.Count == 0) {
            Singleton<HumanResources>.Instance.NewNotEmployedWorkers();
        }

        for (var standNumber = 0; standNumber < Singleton<ProductionController>.Instance.numberOfStands; standNumber++) {
            Singleton<HumanResources>.Instance.EmployWorker(HumanResources.data.notEmployedWorkers.First(notEmployedWorker => notEmployedWorker.workInformation.standName == Singleton<ProductionController>.Instance.stands.First(stand => stand.number == standNumber + 1).standName));
        }

        Singleton<HumanResources>.Instance.EmployWorker(HumanResources.data.notEmployedWorkers.First(notEmployedWorker => notEmployedWorker.workInformation.standName == "Konserwator"));
    }

    public void MoveTopBar() {
        const int movement = 140;
        Singleton<TopBar>.Instance.gameObject.GetComponent<RectTransform>().anchoredPosition -= new Vector2(0, movement);
    }

    public void UnlockAllCars() {
        Player.SetPrestige(10);
        List<CarInformation> cars = Singleton<Production>.Instance.cars;
        foreach (var car in cars) {
            StartCoroutine(Singleton<Production>.Instance.EndDevelopmentCoroutine(car.id, 0));
        }
    }
    
}
