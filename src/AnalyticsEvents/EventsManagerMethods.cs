/*
 * Wraps each tracked game action in a static call that builds an event name and, for some actions,
 * a parameter dictionary, then hands them to EventsManager.SendAnalyticsEvent. The
 * underscore-named events from TutorialCompleted onward also pass the same name and dictionary to
 * FacebookManager.SendFacebookCustomEvent. Two of them, ResearchCompleted and CarUpgraded, go to
 * Facebook alone. No method keeps state, and each one sends at the moment it is called.
 */
using System.Collections.Generic;

namespace AnalyticsEvents
{
    public class EventsManagerMethods
    {
        public static void OnBuyingCrystalsPanelWasShown(bool panelWasOpenedByPlusButton)
        {
            // The event name itself records the opening source, not a parameter, within the 40
            // characters a name keeps.
            EventsManager.SendAnalyticsEvent("Crystals panel opened by " +
                (panelWasOpenedByPlusButton ? "top bar button" : "bonuses panel"));
        }

        /// <summary>
        /// The panel name leads the event text, so each panel becomes its own event: "Shop" gives
        /// "Shop panel was shown".
        /// </summary>
        public static void OnPanelWasShown(string panelName)
        {
            EventsManager.SendAnalyticsEvent(panelName + " panel was shown");
        }

        /// <summary>
        /// The bonus name is appended to the event text rather than sent as a parameter, so every
        /// bonus yields a separate event name.
        /// </summary>
        public static void OnBonusWasBought(string bonusName)
        {
            EventsManager.SendAnalyticsEvent("On bonus was bought " + bonusName);
        }

        public static void OnQuickUpgradeWasBought(string quickUpgradeName)
        {
            EventsManager.SendAnalyticsEvent("On quick upgrade was bought " + quickUpgradeName);
        }

        public static void OnPiggyBankCrystalsWereBought(int crystals)
        {
            // Unlike the text-built events, the crystal count travels as a "crystals" parameter
            // under one fixed name.
            EventsManager.SendAnalyticsEvent("Piggy bank", new Dictionary<string, object>
            {
                { "crystals", crystals }
            });
        }

        /// <summary>
        /// The placement ends the event text; ExpressLinePanel passes its own fixed placement
        /// string here.
        /// </summary>
        public static void OnAdWasWatched(string placement)
        {
            EventsManager.SendAnalyticsEvent("On ad was watched in " + placement);
        }

        public static void OnTrainingPointsBought()
        {
            EventsManager.SendAnalyticsEvent("On training points bought");
        }

        public static void OnFreeCrystalsButtonWasPressed()
        {
            EventsManager.SendAnalyticsEvent("Free crystals button was pressed");
        }

        public static void OnSecondBoxWasBought()
        {
            EventsManager.SendAnalyticsEvent("Second box was bought");
        }

        /// <summary>
        /// The sent text says "car upgrade", not the method's wording, with the title appended
        /// after it.
        /// </summary>
        public static void OnUpgradeOfCarWasBought(string title)
        {
            EventsManager.SendAnalyticsEvent("On car upgrade was bought " + title);
        }

        public static void OnScientistWasHired()
        {
            EventsManager.SendAnalyticsEvent("Scientist was hired");
        }

        public static void OnScientistWorkTimeWasReduced()
        {
            EventsManager.SendAnalyticsEvent("Scientist work time was reduced");
        }

        public static void BuildingOrUpgradingTimeWasSkippedByPayingCrystals()
        {
            EventsManager.SendAnalyticsEvent("Building or upgrading time was skipped by paying crystals");
        }

        public static void TutorialCompleted(TutorialStep tutorialStep)
        {
            // Enum ToString sends the member name, so renaming a TutorialStep member changes the
            // reported value.
            var dictionary = new Dictionary<string, object> { { "Name", tutorialStep.ToString() } };
            EventsManager.SendAnalyticsEvent("Tutorial_Complete", dictionary);
            FacebookManager.SendFacebookCustomEvent("Tutorial_Complete", dictionary);
        }

        /// <summary>
        /// Like most methods after it, this sends one "Name" parameter under a fixed event name to
        /// both services, giving them the same dictionary object.
        /// </summary>
        public static void BuildingConstructed(string name)
        {
            var dictionary = new Dictionary<string, object> { { "Name", name } };
            EventsManager.SendAnalyticsEvent("Building_Constructed", dictionary);
            FacebookManager.SendFacebookCustomEvent("Building_Constructed", dictionary);
        }

        public static void BuildingUpgraded(string name)
        {
            var dictionary = new Dictionary<string, object> { { "Name", name } };
            EventsManager.SendAnalyticsEvent("Building_Upgraded", dictionary);
            FacebookManager.SendFacebookCustomEvent("Building_Upgraded", dictionary);
        }

        public static void EmployeeHired(string name)
        {
            var dictionary = new Dictionary<string, object> { { "Name", name } };
            EventsManager.SendAnalyticsEvent("Employee_Hired", dictionary);
            FacebookManager.SendFacebookCustomEvent("Employee_Hired", dictionary);
        }

        public static void EmployeeUpgraded(string name)
        {
            var dictionary = new Dictionary<string, object> { { "Name", name } };
            EventsManager.SendAnalyticsEvent("Employee_Upgraded", dictionary);
            FacebookManager.SendFacebookCustomEvent("Employee_Upgraded", dictionary);
        }

        public static void ResearchCompleted(string name)
        {
            var dictionary = new Dictionary<string, object> { { "Name", name } };
            // Research completion goes only to Facebook; no SendAnalyticsEvent call is made.
            FacebookManager.SendFacebookCustomEvent("Research_Completed", dictionary);
        }

        public static void CarUnlocked(string name)
        {
            var dictionary = new Dictionary<string, object> { { "Name", name } };
            // The car argument is reported under the Motorbike_Unlocked event name.
            EventsManager.SendAnalyticsEvent("Motorbike_Unlocked", dictionary);
            FacebookManager.SendFacebookCustomEvent("Motorbike_Unlocked", dictionary);
        }

        public static void CarUpgraded(string name)
        {
            var dictionary = new Dictionary<string, object> { { "Name", name } };
            // Facebook only, like ResearchCompleted, and named Motorbike_Upgraded.
            FacebookManager.SendFacebookCustomEvent("Motorbike_Upgraded", dictionary);
        }

        public static void TaskCompleted(string name)
        {
            var dictionary = new Dictionary<string, object> { { "Name", name } };
            EventsManager.SendAnalyticsEvent("Task_Completed", dictionary);
            FacebookManager.SendFacebookCustomEvent("Task_Completed", dictionary);
        }

        public static void AchievementUnlocked(string name)
        {
            var dictionary = new Dictionary<string, object> { { "Name", name } };
            EventsManager.SendAnalyticsEvent("Achievement_Unlocked", dictionary);
            FacebookManager.SendFacebookCustomEvent("Achievement_Unlocked", dictionary);
        }

        public static void LocationUnlocked(string name)
        {
            var dictionary = new Dictionary<string, object> { { "Name", name } };
            EventsManager.SendAnalyticsEvent("Location_Unlocked", dictionary);
            FacebookManager.SendFacebookCustomEvent("Location_Unlocked", dictionary);
        }
    }
}
