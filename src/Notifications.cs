/*
 * Schedules the game's local notifications and grants the matching in-game rewards on the next
 * launch. Set cancels pending notifications, schedules four new ones, records each one's delay in
 * seconds and saves them. On the next start, once the offline-income panel is closed or skipped,
 * OnStart compares the seconds spent offline with each stored delay. It shows the reward or panel
 * for each notification whose delay has elapsed.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;

public class NotificationsData
{
    public int freeCrystalsReward;
    /// <summary>
    /// The delay in seconds that each notification type was scheduled with. OnStart tests elapsed
    /// offline time against these values.
    /// </summary>
    public Dictionary<NotificationType, float> timeLeftToShowNotifications = new Dictionary<NotificationType, float>() { };
}

public class Notifications : Singleton<Notifications>
{
    const string title = "Idle Motorcycle Factory";
    const string error = "Unknown notification type";

    public const int moneyReward = 500000;
    public const int crystalsReward = 200;

    public const int minFreeCrystalsReward = 10;
    public const int maxFreeCrystalsReward = 30;

    Color backgroundColor = new Color(0, .6f, 1);

    NotificationsData data = new NotificationsData();

    public int freeCrystalsReward
    {
        get
        {
            return data.freeCrystalsReward;
        }
    }

    void Start()
    {
        // Clears notifications left over from the last session as soon as the game runs.
        NotificationManager.CancelAll();
        EventManager.AddListener("offlineIncomePanelWasClosedOrNotShown", OnStart);
    }

    void OnStart()
    {
        data = Singleton<Player>.Instance.notificationsData;

        // An empty map means Set has never saved any delays, so there is nothing to grant.
        if (data.timeLeftToShowNotifications.Count == 0)
            return;

        // PlayerHasNotLoggedForDays is read without ContainsKey, unlike the two checks below.
        if (Singleton<OfflineIncomeManager>.Instance.lastSecondsOffline > data.timeLeftToShowNotifications[NotificationType.PlayerHasNotLoggedForDays])
            Singleton<Congratulations>.Instance.ShowPanel(CongratulationsType.ReceivedMoneyAndCrystals, null, AddMoneyAndCrystals);

        if (data.timeLeftToShowNotifications.ContainsKey(NotificationType.LackOfBoxes) && Singleton<OfflineIncomeManager>.Instance.lastSecondsOffline > data.timeLeftToShowNotifications[NotificationType.LackOfBoxes])
            Singleton<RawMaterials>.Instance.ShowPanel(true, true);

        if (data.timeLeftToShowNotifications.ContainsKey(NotificationType.FreeCrystals) && Singleton<OfflineIncomeManager>.Instance.lastSecondsOffline > data.timeLeftToShowNotifications[NotificationType.FreeCrystals])
            Singleton<Congratulations>.Instance.ShowPanel(CongratulationsType.ReceivedCrystals, null, AddCrystals);
    }

    void AddMoneyAndCrystals()
    {
        // The second call before AddCrystals means each of the two grants is preceded by its own
        // call.
        Singleton<PaymentAnimation>.Instance.DoNotShowNextAnimation();
        Player.AddMoney(moneyReward);

        Singleton<PaymentAnimation>.Instance.DoNotShowNextAnimation();
        Player.AddCrystals(crystalsReward, AnalyticsEvents.SourceOfCrystalEarnings.Notification);
    }

    void AddCrystals() {
        Singleton<PaymentAnimation>.Instance.DoNotShowNextAnimation();
        // Uses the amount saved by Set, so the grant matches the number shown in the notification.
        Player.AddCrystals(freeCrystalsReward, AnalyticsEvents.SourceOfCrystalEarnings.Notification);
    }

    public void Set() {
        NotificationManager.CancelAll();
        // Dictionary.Add throws on duplicate keys, so the map is cleared before the four
        // notifications add their entries again.
        data.timeLeftToShowNotifications.Clear();

        DailyLoginNotification();
        LackOfBoxesNotification();
        PlayerHasNotLoggedForDaysNotification();
        FreeCrystalsNotification();

        Singleton<Player>.Instance.SaveNotifications(data);
    }

    void DailyLoginNotification()
    {
        double seconds = Singleton<DailyLogin>.Instance.GetTimeInSecondsWhenPlayerCanCollectReward();
        data.timeLeftToShowNotifications.Add(NotificationType.DailyLogin, (float)seconds);

        NotificationManager.SendWithAppIcon(TimeSpan.FromSeconds(seconds), title, GetMessage(NotificationType.DailyLogin), backgroundColor, Assets.SimpleAndroidNotifications.Enums.NotificationIcon.Dollar);
    }

    void LackOfBoxesNotification()
    {
        float seconds = Singleton<RawMaterials>.Instance.GetMaxOfflineTime();

        if (Singleton<Testing>.Instance.shorterTime)
            seconds /= 50;

        data.timeLeftToShowNotifications.Add(NotificationType.LackOfBoxes, seconds);

        NotificationManager.SendWithAppIcon(TimeSpan.FromSeconds(seconds), title, GetMessage(NotificationType.LackOfBoxes), backgroundColor, Assets.SimpleAndroidNotifications.Enums.NotificationIcon.Return);
    }

    void PlayerHasNotLoggedForDaysNotification()
    {
        double days = 3;
        // Three days is 259200 seconds in normal play. In testing mode it becomes three minutes,
        // or 180 seconds.
        TimeSpan timeSpan = Singleton<Testing>.Instance.shorterTime ? TimeSpan.FromMinutes(days) : TimeSpan.FromDays(days);

        data.timeLeftToShowNotifications.Add(NotificationType.PlayerHasNotLoggedForDays, (float)timeSpan.TotalSeconds);

        NotificationManager.SendWithAppIcon(timeSpan, title, GetMessage(NotificationType.PlayerHasNotLoggedForDays).Replace("/1/", days.ToString()), backgroundColor, Assets.SimpleAndroidNotifications.Enums.NotificationIcon.Clock);
    }

    void FreeCrystalsNotification()
    {
        // The integer overload of Random.Range excludes its maximum, so the reward is 10 to 29.
        data.freeCrystalsReward = UnityEngine.Random.Range(minFreeCrystalsReward, maxFreeCrystalsReward);

        float hours = UnityEngine.Random.Range(1f, 12f);
        // The delay is 1 to 12 hours. In testing mode each hour becomes 10 seconds, so a roll of 6
        // gives 60 seconds.
        TimeSpan timeSpan = Singleton<Testing>.Instance.shorterTime ? TimeSpan.FromSeconds(hours * 10) : TimeSpan.FromHours(hours);

        data.timeLeftToShowNotifications.Add(NotificationType.FreeCrystals, (float)timeSpan.TotalSeconds);

        NotificationManager.SendWithAppIcon(timeSpan, title, GetMessage(NotificationType.FreeCrystals).Replace("/1/", DisplayedAmount.GetDisplayedAmount(data.freeCrystalsReward)), backgroundColor, Assets.SimpleAndroidNotifications.Enums.NotificationIcon.Dollar);
    }

    string GetMessage(NotificationType notificationType)
    {
        switch (notificationType)
        {
            case NotificationType.DailyLogin:
                return LocalizationManager.GetTextTranslation("Odbierz swoją codzienną nagrodę!");

            case NotificationType.PlayerHasNotLoggedForDays:
                return LocalizationManager.GetTextTranslation("Chłopacy, mamy wolne, nie widziałem szefa przez /1/ dni!");

            case NotificationType.LackOfRawMaterials:
                return LocalizationManager.GetTextTranslation("Szefie, nudzimy się. Dokup nam trochę surowców.");

            case NotificationType.FreeCrystals:
                return LocalizationManager.GetTextTranslation(GetFreeCrystalsMessage());

            case NotificationType.LackOfBoxes:
                return LocalizationManager.GetTextTranslation("Uwaga, skrzynki są pełne. Wejdź i odbierz swój zarobek.");

            default:
                // Any type without a case here, including values not listed above, throws instead
                // of returning a message.
                throw new Exception(error);
        }
    }

    string GetFreeCrystalsMessage() {
        List<string> messages = new List<string>() { "Odbierz premię: /1/ kryształów!" , "Czeka na Ciebie prezent: /1/ kryształów!", "Dziękujemy, że jesteś z nami: /1/ kryształów!" , "Doskonale Ci idzie, oto prezent: /1/ kryształów!" , "Czas na rozwój, odbierz: /1/ kryształów!" , "Prezent od JalriRen: /1/ kryształów!" , "Zwrot podatku, otrzymujesz: /1/ kryształów" , "Szef miesiąca, otrzymujesz: /1/ kryształów" , "Sprzedałeś złote auto, odbierz: /1/ kryształów" , "Wygrałeś plebiscyt, nagroda: /1/ kryształów" };
        // The maximum passed to the integer Random.Range is excluded, so the index stays within
        // the list.
        return messages[UnityEngine.Random.Range(0, messages.Count)];
    }
}
