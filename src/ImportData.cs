/*
 * Migrates a legacy save kept in PlayerPrefs into the newer save format in one pass. LoadOldData
 * copies scalar values straight into SaveGame, then runs one loader per subsystem; each loader
 * reads legacy keys, builds a data object and hands it to a Player.Instance save method. The
 * static dataFromFile field is filled from a JSON blob by LoadDataFromFile and read later by
 * LoadProduction and GetWorker, so those must run after it. Dates throughout are Int64 text
 * decoded with DateTime.FromBinary, and lists are space-separated id strings. IsOldDataAvailable
 * tells callers whether there is anything to migrate.
 */
using Assets.Scripts.Production_line.OfflineIncome;
using Firebase.Crashlytics;
using I2.Loc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;

public class ImportData
{
    public static void LoadOldData(UnityAction onFinished)
    {
        // The nick is read through the "Nick" constant below, and a copy is also written back into
        // PlayerPrefs under the key "Nick was saved".
        SaveGame.SaveString("nick", PlayerPrefs.GetString(nick));
        PlayerPrefs.SetString("Nick was saved", PlayerPrefs.GetString(nick));

        if (PlayerPrefs.HasKey("kraj"))
        {
            SaveGame.SaveString("countryCode", PlayerPrefs.GetString("kraj"));
        }
        if (PlayerPrefs.HasKey("Spolka"))
        {
            SaveGame.SaveString("company", PlayerPrefs.GetString("Spolka"));
        }

        // The "subassembliesEarnings" value is folded into all three money totals below. A missing
        // or unparsable value leaves a total at 0, since TryParse writes 0 on failure. Example:
        // "Monety" = "1000" and subassembliesEarnings = "50" save money as 1050.
        ulong earningsFromSubassemblies = 0;
        if (PlayerPrefs.HasKey("subassembliesEarnings"))
        {
            ulong.TryParse(PlayerPrefs.GetString("subassembliesEarnings"), out earningsFromSubassemblies);
        }

        ulong moneyInBank = 0;
        if (PlayerPrefs.HasKey("Monety"))
        {
            ulong.TryParse(PlayerPrefs.GetString("Monety"), out moneyInBank);
            // Each total is saved only when its own key exists, so subassembly earnings alone,
            // without "Monety", never reach "money".
            SaveGame.SaveBig_Integer("money", moneyInBank + earningsFromSubassemblies);
        }
        ulong totalEarnedMoney = 0;
        if (PlayerPrefs.HasKey("TotalCoins"))
        {
            ulong.TryParse(PlayerPrefs.GetString("TotalCoins"), out totalEarnedMoney);
            SaveGame.SaveBig_Integer("earnedMoney", totalEarnedMoney + earningsFromSubassemblies);
        }
        ulong totalEarnedMoneyBetweenPrestiges = 0;
        if (PlayerPrefs.HasKey("totalCoinsCurrentPrestige"))
        {
            ulong.TryParse(PlayerPrefs.GetString("totalCoinsCurrentPrestige"), out totalEarnedMoneyBetweenPrestiges);
            SaveGame.SaveBig_Integer("earnedMoneyCurrentPrestige", totalEarnedMoneyBetweenPrestiges + earningsFromSubassemblies);
        }

        if (PlayerPrefs.HasKey("WalutaString"))
        {
            // Convert.ToInt64 throws on non-numeric text, and with no try here that aborts the
            // whole migration before onFinished runs.
            SaveGame.SaveLong("crystals", Convert.ToInt64(PlayerPrefs.GetString("WalutaString")));
        }
        if (PlayerPrefs.HasKey("FaniString"))
        {
            SaveGame.SaveLong("fans", Convert.ToInt64(PlayerPrefs.GetString("FaniString")));
        }
        if (PlayerPrefs.HasKey("PrestigeLevel"))
        {
            SaveGame.SaveInt("prestige", PlayerPrefs.GetInt("PrestigeLevel"));
        }

        if (PlayerPrefs.HasKey("wzrostWartosciPojazdow"))
        {
            // The value is a space-separated list of per-level increments that are summed into one
            // percentage; for example "2.5 2.5 5" saves 10. float.Parse throws on a malformed
            // entry, and nothing here catches it.
            string[] carValueLevels = PlayerPrefs.GetString("wzrostWartosciPojazdow").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            float percentOfIncreasePriceOfCars = 0;
            foreach (string valueLevel in carValueLevels)
            {
                percentOfIncreasePriceOfCars += float.Parse(valueLevel);
            }
            SaveGame.SaveFloat("percentOfIncreasePriceOfCars", percentOfIncreasePriceOfCars);
        }

        if (PlayerPrefs.HasKey("parking"))
        {
            Player.Instance.SaveParking(JsonConvert.DeserializeObject<ParkingData>(PlayerPrefs.GetString("parking")));
        }

        // Order matters: LoadDataFromFile fills the static dataFromFile that LoadProduction and
        // LoadHumanResources (through GetWorker) read, so it has to stay ahead of both.
        LoadBonuses();
        LoadMailbox();
        LoadDailyLogin();
        LoadTasks();
        LoadTutorial();
        LoadAchievements();
        LoadSettings();
        LoadDataFromFile();
        LoadProduction();
        LoadHumanResources();
        onFinished();
        SaveGame.Instance.ForceInstantCommit();
    }

    /// <summary>
    /// Builds BonusesData from two kinds of legacy data: leveled bonuses read as ints, and timed
    /// earnings bonuses read as end dates, whose remaining hours are also summed into
    /// timeWhenBonusToEarningsWillFinish.
    /// </summary>
    private static void LoadBonuses()
    {
        BonusesData bonusesData = new BonusesData();
        bonusesData.timeWhenBonusToEarningsWillFinish = DateTime.UtcNow;

        // Each entry maps the name stored in bonusesWithLevels (key) to the legacy PlayerPrefs key
        // it is read from (value). Only keys present in PlayerPrefs produce an entry.
        foreach (var bonus in new Dictionary<string, string>()
        {
            { "Siła kliknięć gracza - do prestiżu", "Siła tapnięć gracza" },
            { "Siła kliknięć gracza - permanentnie", "Siła tapnięć gracza permanentna" },
            { "Zwiększenie jakości stanowisk - do prestiżu", "Ulepszenie stanowisk" },
            { "Zwiększenie jakości stanowisk - permanentnie", "Ulepszenie stanowisk permanentne" },
            { "Ulepszenie magazynu - do prestiżu", "Ulepszenie magazynu" },
            { "Ulepszenie magazynu - permanentnie", "Ulepszenie magazynu permanentne" },
            { "Szybsza sprzedaż samochodów - do prestiżu", "Szybsza sprzedaż" },
            { "Szybsza sprzedaż samochodów - permanentnie", "Szybsza sprzedaż permanentnie" },
            { "Zmniejszenie ceny surowców - do prestiżu", "Zmniejszenie ceny surowców" },
            { "Zmniejszenie ceny surowców - permanentnie", "Zmniejszenie ceny surowców permanentnie" },
            { "Więcej fanów z zadań - do prestiżu", "Więcej fanów z zadań" },
            { "Więcej fanów z zadań - permanentnie", "Więcej fanów z zadań permanentnie" },
            { "Zmniejsz czas budowy - do prestiżu", "Zmniejsz czas budowy" },
            { "Zmniejsz czas budowy - permanentnie", "Zmniejsz czas budowy permanentnie" },
        })
        {
            if (PlayerPrefs.HasKey(bonus.Value))
            {
                bonusesData.bonusesWithLevels.Add(bonus.Key, PlayerPrefs.GetInt(bonus.Value));
            }
        }

        List<string> bonuses = new List<string>()
        {
            "Bonus do zarobków na 4h", "Bonus do zarobków na 8h", "Bonus do zarobków na 12h"
        };
        int bonusHours = 4;

        for (int i = 0; i < bonuses.Count; i++)
        {
            // For i = 0, 1 and 2 this builds the keys "dataZakonczeniaProfit4",
            // "dataZakonczeniaProfit8" and "dataZakonczeniaProfit12".
            string date = "dataZakonczeniaProfit" + (bonusHours * (i + 1)).ToString();
            try
            {
                if (PlayerPrefs.HasKey(date))
                {
                    // The 4h and 8h end dates get their own entries. The 12h bonus gets none: its
                    // remaining hours are added onto the 8h entry, or it is stored under the 8h
                    // name if that entry is missing. Example: if the 8h bonus ends in 3h and the
                    // 12h bonus ends in 5h, the 8h entry ends about 8h from now.
                    if (i < bonuses.Count - 1)
                    {
                        bonusesData.bonusesWithEndDate.Add(bonuses[i], StringToDateTime(PlayerPrefs.GetString(date)));
                    }
                    else if (bonusesData.bonusesWithEndDate.ContainsKey(bonuses[i - 1]))
                    {
                        double hoursToAdd = (StringToDateTime(PlayerPrefs.GetString(date)) - DateTime.UtcNow).TotalHours;
                        bonusesData.bonusesWithEndDate[bonuses[i - 1]] = bonusesData.bonusesWithEndDate[bonuses[i - 1]].AddHours(hoursToAdd);
                    }
                    else
                    {
                        bonusesData.bonusesWithEndDate.Add(bonuses[i - 1], StringToDateTime(PlayerPrefs.GetString(date)));
                    }
                }
            }
            catch (Exception e)
            {
                // A malformed date drops only that one bonus, and the loop carries on.
                Crashlytics.LogException(e);
            }
        }
        // The end time becomes now plus the remaining hours of every timed entry, with expired
        // ones counting negative. Example: 2h left on the 4h entry and 8h left on the 8h entry
        // give now + 10h.
        bonusesData.timeWhenBonusToEarningsWillFinish = DateTime.UtcNow;
        foreach (KeyValuePair<string, DateTime> bonus in bonusesData.bonusesWithEndDate)
        {
            bonusesData.timeWhenBonusToEarningsWillFinish = bonusesData.timeWhenBonusToEarningsWillFinish.AddHours((bonus.Value - DateTime.UtcNow).TotalHours);
        }
        try
        {
            // When the plain earnings bonus exists, it is added too. The summed time is then
            // replaced by the value enumerated last from the dictionary rather than added to.
            if (PlayerPrefs.HasKey("dataZakonczeniaBonusDoZarobkow"))
            {
                bonusesData.bonusesWithEndDate.Add("Bonus do zarobków", StringToDateTime(PlayerPrefs.GetString("dataZakonczeniaBonusDoZarobkow")));
                bonusesData.timeWhenBonusToEarningsWillFinish = bonusesData.bonusesWithEndDate.Values.ToList().Last();
            }
        }
        catch (Exception e)
        {
            Crashlytics.LogException(e);
        }
        Player.Instance.SaveBonuses(bonusesData);
    }

    /// <summary>
    /// Reads messages "Poczta 1 …", "Poczta 2 …" and so on, stopping at the first index with no
    /// "wiadomosc" key, so a gap hides every later message. Messages whose "przeczytana" value is
    /// "tak" are skipped, and a bad date drops only that message.
    /// </summary>
    private static void LoadMailbox()
    {
        MailboxData mailbox = new MailboxData();
        string readString = "przeczytana";
        for (int i = 1; PlayerPrefs.HasKey("Poczta " + i + " wiadomosc"); i++)
        {
            string key = "Poczta " + i + " ";
            try
            {
                if (PlayerPrefs.GetString(key + readString) != "tak")
                {
                    Mail mail = new Mail(PlayerPrefs.GetString(key + "wiadomosc"), StringToDateTime(PlayerPrefs.GetString(key + "data")));
                    mailbox.messages.Add(mail);
                }
            }
            catch (Exception e)
            {
                Crashlytics.LogException(e);
            }
        }
        // Reversing puts the highest-numbered legacy message first.
        mailbox.messages.Reverse();
        Player.Instance.SaveMailbox(mailbox);
    }

    /// <summary>
    /// Rebuilds the six-reward daily login streak from the space-separated claim dates. Nothing is
    /// saved when the key is missing, when no date parses, or when exactly six dates parse.
    /// </summary>
    private static void LoadDailyLogin()
    {
        string key = "datyOdebranNagrody";
        if (PlayerPrefs.HasKey(key))
        {
            DailyLoginData dailyLogin = new DailyLoginData();
            int amountOfRewards = 6;
            dailyLogin.rewards = new DailyLoginReward[amountOfRewards];
            for (int i = 0; i < amountOfRewards; i++)
            {
                dailyLogin.rewards[i] = new DailyLoginReward();
            }
            DailyLogin.SetPrices(dailyLogin.rewards);
            string[] datesArr = PlayerPrefs.GetString(key).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            List<DateTime> dates = new List<DateTime>();
            foreach (string date in datesArr)
            {
                try
                {
                    dates.Add(StringToDateTime(date));
                }
                catch (Exception e)
                {
                    Crashlytics.LogException(e);
                    // A bad date stops parsing, so it and every later date are dropped and those
                    // rewards count as uncollected.
                    break;
                }
            }
            if (dates.Count != amountOfRewards && dates.Count != 0)
            {
                for (int i = 0; i < amountOfRewards; i++)
                {
                    if (i == 0)
                    {
                        // Rewards are scheduled one day apart. The first one sits at the evening
                        // time PeriodOfTime returns for the first claim date, less two days.
                        dailyLogin.rewards[i].nearestTimeWhenPlayerCanCollectReward = PeriodOfTime.GetEveningDateTime(dates[i]).AddDays(-2);
                    }
                    else
                    {
                        dailyLogin.rewards[i].nearestTimeWhenPlayerCanCollectReward = dailyLogin.rewards[i - 1].nearestTimeWhenPlayerCanCollectReward.AddDays(1);
                    }

                    // The first dates.Count rewards are marked collected, and the rest take their
                    // state from CanCollect against the new schedule. Example: three dates mark
                    // rewards 0–2 collected and evaluate 3–5.
                    if (i < dates.Count)
                    {
                        dailyLogin.rewards[i].state = RewardState.Collected;
                    }
                    else if (dailyLogin.rewards[i].CanCollect())
                    {
                        dailyLogin.rewards[i].state = RewardState.CanCollect;
                    }
                    else
                    {
                        dailyLogin.rewards[i].state = RewardState.CantCollectYet;
                    }
                }
                Player.Instance.SaveDailyLogin(dailyLogin);
            }
        }
    }

    /// <summary>
    /// Rebuilds the task list only when "Zadania" exists. Everything sits inside one try, so any
    /// failing parse logs the three raw date strings and saves no tasks at all.
    /// </summary>
    private static void LoadTasks()
    {
        TasksData tasks;
        string taskList = "Zadania";
        string selectedTask = "przyjeteZadanie";
        string timeOfTaskAvailability = "czasWyswietleniaNastepnychZadan";
        string timeOfList = "ostatnieNoweZadania";
        string numberOfCars = "iloscWyprodukowanychSamochodow";
        string endTime = "dataKoncaZadania";

        try
        {
            if (PlayerPrefs.HasKey(taskList))
            {
                tasks = new TasksData();
                tasks.tasksToSelectFrom = new List<Task>();
                string listId = PlayerPrefs.GetString(taskList);
                string[] tasksIds = listId.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                bool doesSelectedTaskExist = PlayerPrefs.HasKey(selectedTask);
                // GetInt yields 0 when no task was accepted, and the waiting-state check below
                // relies on that.
                int selectedTasksId = PlayerPrefs.GetInt(selectedTask);
                foreach (string taskId in tasksIds)
                {
                    tasks.tasksToSelectFrom.Add(GetTask(taskId));
                    // The accepted id is compared as text against each listed id. Its start is the
                    // stored end time minus the task length in seconds. Example: a 2-hour task
                    // ending at T started at T − 7200 s.
                    if (doesSelectedTaskExist && selectedTasksId.ToString() == taskId)
                    {
                        tasks.selectedTask = tasks.tasksToSelectFrom.Last();
                        tasks.selectedTask.startedAt = StringToDateTime(PlayerPrefs.GetString(endTime)).AddSeconds(-tasks.selectedTask.time);
                    }
                }
                // An accepted id that is not in the list counts as no selection.
                if (tasks.selectedTask == null)
                {
                    doesSelectedTaskExist = false;
                }
                if (PlayerPrefs.HasKey(timeOfTaskAvailability))
                {
                    try
                    {
                        tasks.timeWhenNewTasksWillBeAvailable = StringToDateTime(PlayerPrefs.GetString(timeOfTaskAvailability));
                    }
                    catch
                    {
                        // Deleting the unparsable key makes the HasKey test below false, so the
                        // waiting state is never chosen from a bad date.
                        PlayerPrefs.DeleteKey(timeOfTaskAvailability);
                    }
                }
                // Waiting needs no accepted task and a parsed availability time that is still in
                // the future. Otherwise the state follows whether a listed task was accepted.
                if (selectedTasksId == 0 && PlayerPrefs.HasKey(timeOfTaskAvailability) && DateTime.UtcNow < tasks.timeWhenNewTasksWillBeAvailable)
                {
                    tasks.state = TasksState.WaitingForNewTask;
                }
                else if (doesSelectedTaskExist)
                {
                    tasks.state = TasksState.Selected;
                }
                else
                {
                    tasks.state = TasksState.NotSelected;
                }
                if (PlayerPrefs.HasKey(timeOfList))
                {
                    tasks.timeWhenTasksWereCreated = StringToDateTime(PlayerPrefs.GetString(timeOfList));
                }
                tasks.numberOfCarsBuilt = PlayerPrefs.GetInt(numberOfCars);
                Player.Instance.SaveTasks(tasks);
            }
        }
        catch (Exception e)
        {
            string message = "Could not parse: " + PlayerPrefs.GetString(endTime) + ", "
                + PlayerPrefs.GetString(timeOfTaskAvailability) + " or " + PlayerPrefs.GetString(timeOfList);
            Crashlytics.LogException(new Exception(message, e));
        }
    }

    /// <summary>
    /// Hired workers come from keys "Zatrudniony &lt;stand&gt; &lt;level&gt;" for levels 0–2 across
    /// the six stand names, each holding a worker id. Every hired worker is also marked as already
    /// having had its flash animation.
    /// </summary>
    private static void LoadHumanResources()
    {
        HumanResourcesData humanResourcesData = new HumanResourcesData();
        string standKeyPrefix = "Zatrudniony";
        for (int standLevel = 0; standLevel <= 2; standLevel++)
        {
            foreach (string standType in new List<string>()
            {
                "Stanowisko - rama", "Stanowisko - zawieszenie", "Stanowisko - silnik",
                "Stanowisko - tapicerka", "Stanowisko - karoseria", "Konserwator"
            })
            {
                string key = standKeyPrefix + " " + (standType + " " + standLevel);
                if (PlayerPrefs.HasKey(key))
                {
                    humanResourcesData.employedWorkers.Add(GetWorker(PlayerPrefs.GetInt(key)));
                    humanResourcesData.workersForWhomFlashAnimationWasShown.Add(humanResourcesData.employedWorkers.Last().id);
                }
            }
        }
        string notHiredKey = "Pracownicy";
        // A missing "Pracownicy" key reads as empty and gives no offers. A non-numeric id makes
        // Convert.ToInt32 throw, and nothing here catches it.
        string notHired = PlayerPrefs.GetString(notHiredKey);
        string[] workersIds = notHired.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string id in workersIds)
        {
            humanResourcesData.notEmployedWorkers.Add(GetWorker(Convert.ToInt32(id)));
        }
        // New offers appear at 23:00 UTC today, or tomorrow once that has passed. At 23:30, for
        // example, the time moves to 23:00 the next day.
        humanResourcesData.timeWhenNewWorkerOffersWillAppear = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 23, 00, 00);
        if (DateTime.UtcNow > humanResourcesData.timeWhenNewWorkerOffersWillAppear)
        {
            humanResourcesData.timeWhenNewWorkerOffersWillAppear = humanResourcesData.timeWhenNewWorkerOffersWillAppear.AddDays(1);
        }
        Player.Instance.SaveHumanResources(humanResourcesData);
    }

    /// <summary>
    /// Creates one CarInformation per Car.CarTable entry, with ids in enumeration order, then
    /// applies legacy per-car values by position in namesOfCars. The two sequences must line up,
    /// and CarTable needs at least sixteen entries for the indexing below.
    /// </summary>
    private static void LoadProduction()
    {
        ProductionData production = new ProductionData();
        string developedKey = "Odkryty";
        string endOfDevelopmentKey = "-KoniecBadania";
        string carValueKey = "-Wartość samochodu poziom";
        string projectDevelopmentKey = "-Dopracowanie projektu poziom";
        string carConstructionTimeKey = "-Czas budowy samochodu poziom";
        string producedKey = "Produkowany";
        List<string> namesOfCars = new List<string>()
        {
            "Mini Scooter", "Black Chopper", "Enduro Sport", "Electric Scooter",
            "Speeder", "Cross Sport", "Elite Chopper", "Town Scooter", "Majestic Cross", "Speeder Turbo",
            "Comfort Touring", "Exclusive Chopper", "Elegance Touring", "Exclusive Touring", "Prestige Speeder", "Super Chopper"
        };
        int carId = 0;
        foreach (KeyValuePair<CarType, Dictionary<CarParams, int>> pair in Car.CarTable)
        {
            // Unpriced: prices need the storehouse, which is not loaded yet; Production prices them.
            CarInformation carInformation = new CarInformation(pair.Key, CarStatus.Developed, pair.Value, carId, setCarPrice: false);
            production.cars.Add(carInformation);
            carId++;
        }
        carId = 0;
        foreach (string nameOfCar in namesOfCars)
        {
            string key = nameOfCar + endOfDevelopmentKey;
            // A car counts as developed when its own key holds "Odkryty". Otherwise a pending
            // development end, if any, is carried over.
            if (PlayerPrefs.GetString(nameOfCar) == developedKey)
            {
                production.developedCars.Add(carId);
            }
            else if (PlayerPrefs.HasKey(key))
            {
                try
                {
                    // Remaining time is measured from the saved game time, not the real clock, and
                    // divided by four before being added to now. Example: an end 8 hours after
                    // dataFromFile.gameTime becomes 2 hours from now.
                    double hoursToAdd = (StringToDateTime(PlayerPrefs.GetString(key)) - dataFromFile.gameTime).TotalHours / 4;
                    production.endOfDevelopment.Add(carId, DateTime.UtcNow.AddHours(hoursToAdd));
                }
                catch (Exception e)
                {
                    Crashlytics.LogException(new Exception("Could not parse: " + PlayerPrefs.GetString(key), e));
                }
            }
            // Legacy levels are one higher than the new ones, and missing keys read as 0 and clamp
            // to 0. Example: a stored 3 becomes 2.
            production.cars[carId].carValueLevel = Math.Max(0, PlayerPrefs.GetInt(nameOfCar + carValueKey) - 1);
            production.cars[carId].projectDevelopmentLevel = Math.Max(0, PlayerPrefs.GetInt(nameOfCar + projectDevelopmentKey) - 1);
            production.cars[carId].carConstructionTimeLevel = Math.Max(0, PlayerPrefs.GetInt(nameOfCar + carConstructionTimeKey) - 1);
            carId++;
        }
        // Defaults to the first name when no car was being produced. An unknown name gives −1 from
        // IndexOf.
        production.currentlyManufacturedCarId = namesOfCars.IndexOf(PlayerPrefs.GetString(producedKey, namesOfCars[0]));
        Player.Instance.SaveProduction(production);
    }

    /// <summary>
    /// Steps 0–14 come from "Samouczek &lt;i&gt;", steps 15–18 from "OpisZakladki 0" to
    /// "OpisZakladki 3", and the Bonuses step from "OpisZakladki 5". Each counts as shown when its
    /// value is "tak". The casts need TutorialStep values 0–18 in this order.
    /// </summary>
    private static void LoadTutorial()
    {
        TutorialData tutorial = new TutorialData();

        string tutorialDescriptions = "OpisZakladki";
        int hrAndAchievementsIndex = 15;
        int maxTutorialStep = 19;
        for (int i = 0; i < hrAndAchievementsIndex; i++)
        {
            TutorialStepShown(tutorial, i, "Samouczek", (TutorialStep)i);
        }
        for (int i = hrAndAchievementsIndex; i < maxTutorialStep; i++)
        {
            TutorialStepShown(tutorial, i - hrAndAchievementsIndex, tutorialDescriptions, (TutorialStep)i);
        }
        TutorialStepShown(tutorial, 5, tutorialDescriptions, TutorialStep.Bonuses);
        string skip = "pominSamouczek";
        tutorial.skip = PlayerPrefs.GetString(skip) == "tak";

        Player.Instance.SaveTutorial(tutorial);
    }

    /// <summary>
    /// Starts from the default achievements and overwrites level and amount from keys built from
    /// each target. Targets ending "pracowników" have every "x" turned into "15", and those ending
    /// "produkcyjną" have "linię" turned into "linie". A missing level reads as 1 and becomes 0. A
    /// non-numeric amount makes Convert.ToInt64 throw, and nothing here catches it.
    /// </summary>
    private static void LoadAchievements()
    {
        AchievementsData achievementsData = Achievements.GetAchievementsData();
        foreach (Achievement achievement in achievementsData.achievements)
        {
            string target = achievement.target;
            if (target.EndsWith("pracowników"))
            {
                target = target.Replace("x", "15");
            }
            else if (target.EndsWith("produkcyjną"))
            {
                target = target.Replace("linię", "linie");
            }
            achievement.level = PlayerPrefs.GetInt(target, 1) - 1;
            achievement.amount = Convert.ToInt64(PlayerPrefs.GetString(target + "ilosc", "0"));
        }
        Player.Instance.SaveAchievements(achievementsData);
    }

    private static void LoadSettings()
    {
        // The language is applied straight to LocalizationManager rather than saved through
        // Player.
        if (PlayerPrefs.HasKey("wybranyJezyk"))
        {
            LocalizationManager.CurrentLanguage = PlayerPrefs.GetString("wybranyJezyk");
        }

        // Sound and music are turned off only when their legacy value is "tak"; otherwise
        // SettingsData keeps its defaults.
        SettingsData settings = new SettingsData();
        if (PlayerPrefs.HasKey("wylaczonyDzwiek") && PlayerPrefs.GetString("wylaczonyDzwiek") == "tak")
        {
            settings.isSoundOn = false;
        }
        if (PlayerPrefs.HasKey("wylaczonaMuzyka") && PlayerPrefs.GetString("wylaczonaMuzyka") == "tak")
        {
            settings.isMusicOn = false;
        }
        Player.Instance.SaveSettings(settings);
    }

    /// <summary>
    /// Deserializes the JSON blob into the shared dataFromFile, then saves game time, production
    /// controller, storehouse, era and merchant from it. Without the key nothing is saved, and
    /// dataFromFile stays a fresh default instance.
    /// </summary>
    private static void LoadDataFromFile()
    {
        if (PlayerPrefs.HasKey("dataFromFile"))
        {
            dataFromFile = JsonConvert.DeserializeObject<DataFromFile>(PlayerPrefs.GetString("dataFromFile"));
            Player.Instance.SaveDateTime(dataFromFile.gameTime);
            Player.Instance.SaveProductionController(dataFromFile.productionController);
            Player.Instance.SaveStorehouse(dataFromFile.storehouse);
            EraData eraData = new EraData();
            eraData.era = GetEra(dataFromFile);
            Player.Instance.SaveEra(eraData);
            Player.Instance.SaveMerchant(dataFromFile.merchant);
        }
    }

    /// <summary>
    /// Returns era 0 when any stand is not yet built. Otherwise it counts up from 1 while the
    /// lowest stand level reaches 5×era−1 and the storehouse level reaches 10×era−1, stopping at 5.
    /// Example: with a lowest stand of 9 and a storehouse of 19, the checks pass at era 1 (4, 9)
    /// and era 2 (9, 19), then fail at era 3 (14), giving 3.
    /// </summary>
    public static int GetEra(DataFromFile dataFromFile)
    {
        int countedEra = (dataFromFile.productionController.stands.Values.Any(stand => !WasStandBuilt(stand.state))) ? 0 : 1;
        int minStandUpgradeLevel = 5, storehouseLevel = 10;
        int maxEra = 5;

        while (countedEra >= 1 && countedEra < maxEra
            && GetMinStandUpgradeLevel(dataFromFile) >= minStandUpgradeLevel * countedEra - 1
            && dataFromFile.storehouse.level >= storehouseLevel * countedEra - 1)
        {
            countedEra++;
        }

        return countedEra;
    }

    /// <summary>
    /// Hidden, Available and Building count as not built; every other state counts as built.
    /// </summary>
    private static bool WasStandBuilt(StandState state)
    {
        return state != StandState.Hidden && state != StandState.Available && state != StandState.Building;
    }

    private static int GetMinStandUpgradeLevel(DataFromFile dataFromFile)
    {
        // Fewer than five stands report 0, which fails GetEra's first test and keeps the era at 1
        // or below.
        if (dataFromFile.productionController.stands.Count < 5)
        {
            return 0;
        }

        return dataFromFile.productionController.stands.Min(stand => stand.Value.level);
    }

    private static void TutorialStepShown(TutorialData tutorial, int step, string tutorialKey, TutorialStep stepName)
    {
        if (PlayerPrefs.GetString(tutorialKey + " " + step) == "tak")
        {
            tutorial.shownTutorials.Add(stepName);
        }
    }

    /// <summary>
    /// Reads task fields under "Zadanie &lt;id&gt; ", and missing keys read as 0. The legacy type
    /// number serves both as the task's own number and, through GetCarName, to pick the car.
    /// Duration is stored in hours and converted to seconds, so 1.5 becomes 5400.
    /// </summary>
    private static Task GetTask(string id)
    {
        string taskKeyPrefix = "Zadanie " + id + " ";
        int taskType = PlayerPrefs.GetInt(taskKeyPrefix + "typ");
        string carName = GetCarName(taskType);
        string numberOfCarsKey = "iloscSamochodow";
        string timeKey = "czas";
        string reclaimMoneyKey = "iloscPieniedzyNagroda";
        string reclaimFansKey = "iloscFanowNagroda";
        string reclaimCrystalsKey = "iloscKrysztalow";
        float secondsInAnHour = 3600;
        return new Task(TaskType.ProduceCars, taskType, carName,
            PlayerPrefs.GetInt(taskKeyPrefix + numberOfCarsKey), PlayerPrefs.GetFloat(taskKeyPrefix + timeKey) * secondsInAnHour,
            PlayerPrefs.GetInt(taskKeyPrefix + reclaimMoneyKey), PlayerPrefs.GetInt(taskKeyPrefix + reclaimCrystalsKey));
    }

    /// <summary>
    /// Returns the name of the id-th Car.CarTable entry with a space inserted before each capital
    /// letter except the first, so an enum name like "AbcDef" becomes "Abc Def". An id outside the
    /// table gives null.
    /// </summary>
    private static string GetCarName(int id)
    {
        int carId = 0;
        foreach (var pair in Car.CarTable)
        {
            if (carId == id)
            {
                CarType carType = pair.Key;
                return Regex.Replace(carType.ToString(), "(?!^)([A-Z])", " $1");
            }
            carId++;
        }
        return null;
    }

    /// <summary>
    /// Parses the space-separated record at "Pracownik &lt;id&gt; danePracownika". Fields: 0 is the
    /// name with dots for spaces, 1 available training, 2 wages, 3 perk code, 7 stand name, 9 and
    /// 10 dates, 11–13 characteristics, and the last field a training flag. A missing or short
    /// record throws IndexOutOfRangeException, and nothing here catches it.
    /// </summary>
    private static Worker GetWorker(int id)
    {
        Worker worker = new Worker();
        string workerKeyPrefix = "Pracownik";
        string personDataKey = "danePracownika";
        string workerData = PlayerPrefs.GetString(workerKeyPrefix + " " + id + " " + personDataKey);
        string[] workerDataArray = workerData.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        worker.name = workerDataArray[0].Replace('.', ' ');
        worker.availableTraining = Convert.ToInt32(workerDataArray[1]);
        worker.wages = Convert.ToInt32(workerDataArray[2]);
        SetPerk(worker, workerDataArray);
        // This runs once the perk is set and before the characteristics are compared with their
        // maximums below.
        worker.SetMaxCharacteristics();
        worker.workInformation.standName = workerDataArray[7].Replace('.', ' ').Replace("Stanowisko - ", string.Empty);
        try
        {
            worker.dates.dateOfReceiptOfAvailableTraining = StringToDateTime(workerDataArray[9]);
        }
        catch (Exception e)
        {
            // Unparsable dates fall back to the saved game time, plus 24 hours for training, so
            // LoadDataFromFile must have run first.
            worker.dates.dateOfReceiptOfAvailableTraining = dataFromFile.gameTime.AddHours(24);
            Crashlytics.LogException(new Exception("Could not parse: " + workerDataArray[9], e));
        }
        try
        {
            worker.dates.dateOfReceiptOfSalary = StringToDateTime(workerDataArray[10]);
        }
        catch (Exception e)
        {
            worker.dates.dateOfReceiptOfSalary = dataFromFile.gameTime;
            Crashlytics.LogException(new Exception("Could not parse: " + workerDataArray[10], e));
        }
        int trainingAmount = 5;
        // Legacy characteristics are five times the new scale and are cut by integer division, so
        // 23 becomes 4.
        worker.characteristics.accuracy = Convert.ToInt32(workerDataArray[11]) / trainingAmount;
        worker.characteristics.speed = Convert.ToInt32(workerDataArray[12]) / trainingAmount;
        worker.characteristics.strength = Convert.ToInt32(workerDataArray[13]) / trainingAmount;

        worker.trainingInformation.trainingEffects.willAccuracyIncrease = worker.characteristics.accuracy < worker.characteristics.maxAccuracy;
        worker.trainingInformation.trainingEffects.willSpeedIncrease = worker.characteristics.speed < worker.characteristics.maxSpeed;
        worker.trainingInformation.trainingEffects.willStrengthIncrease = worker.characteristics.strength < worker.characteristics.maxStrength;
        worker.trainingInformation.trainingEffects.willWagesIncrease = worker.Perk != Perks.Loyalty;

        worker.trains = workerDataArray.Last() == "tak";
        worker.trainingInformation.amountOfTrainingCompleted = PlayerPrefs.GetInt(workerKeyPrefix + " Szkolenie " + id, 0);
        // A training in progress is completed on the spot. The completed count rises by one, each
        // characteristic still below its maximum gains one, and one available training is used up
        // without going below 0.
        if (worker.trains)
        {
            worker.trainingInformation.amountOfTrainingCompleted++;
            if (worker.trainingInformation.trainingEffects.willAccuracyIncrease)
            {
                worker.characteristics.accuracy++;
            }
            if (worker.trainingInformation.trainingEffects.willSpeedIncrease)
            {
                worker.characteristics.speed++;
            }
            if (worker.trainingInformation.trainingEffects.willStrengthIncrease)
            {
                worker.characteristics.strength++;
            }
            worker.trains = false;
            if (worker.availableTraining > 0)
            {
                worker.availableTraining--;
            }
        }
        worker.id = id;
        return worker;
    }

    /// <summary>
    /// Maps legacy codes 1–7 to perks. Codes 2 and 6 both give Outstanding, and any other code
    /// leaves the worker's existing perk.
    /// </summary>
    private static void SetPerk(Worker worker, string[] workerDataArray)
    {
        int perk = Convert.ToInt32(workerDataArray[3]);
        switch (perk)
        {
            case 1:
                worker.Perk = Perks.Speed;
                break;
            case 2:
                worker.Perk = Perks.Outstanding;
                break;
            case 3:
                worker.Perk = Perks.Strength;
                break;
            case 4:
                worker.Perk = Perks.Accuracy;
                break;
            case 5:
                worker.Perk = Perks.Loyalty;
                break;
            case 6:
                worker.Perk = Perks.Outstanding;
                break;
            case 7:
                worker.Perk = Perks.Retiree;
                break;
        }
    }

    private static bool RewardWasCollectedToday(DateTime date)
    {
        DateTime previousEvening = PeriodOfTime.GetEveningDateTime();
        return previousEvening.AddDays(-1) < date && date <= previousEvening;
    }

    /// <summary>
    /// Dates are stored as the decimal text of DateTime.ToBinary. Non-numeric text throws
    /// FormatException, which the callers catch and log.
    /// </summary>
    private static DateTime StringToDateTime(string date)
    {
        return DateTime.FromBinary(Convert.ToInt64(date));
    }

    private static string DateTimeToString(DateTime dateTime)
    {
        return dateTime.ToBinary().ToString();
    }

    /// <summary>
    /// PlayerPrefs key of the legacy nickname; a non-empty value there is what marks old data as
    /// present.
    /// </summary>
    public const string nick = "Nick";
    private const string yesKey = "tak";
    public static bool IsOldDataAvailable()
    {
        return PlayerPrefs.HasKey(nick) && !string.IsNullOrEmpty(PlayerPrefs.GetString(nick));
    }
    /// <summary>
    /// Shared between LoadDataFromFile, which replaces it, and LoadProduction and GetWorker, which
    /// read its game time.
    /// </summary>
    private static DataFromFile dataFromFile = new DataFromFile();
}
