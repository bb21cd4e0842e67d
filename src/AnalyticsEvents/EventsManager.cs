/*
 * Sends each named analytics event to both Unity Analytics and Firebase Analytics through static
 * methods. The name is first cleaned by ReplaceSpaceWithUnderscoreAndRemovePolishCharacters, then
 * the same name goes to Unity's CustomEvent and Firebase's LogEvent. Event data goes to Unity as
 * the dictionary and to Firebase as a Parameter array built by ConvertDictionaryDataToParameters.
 * A disabled Unity Analytics service only produces a console warning.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using Firebase.Analytics;

namespace AnalyticsEvents
{
    [CreateAssetMenu(fileName="EventsManager")]
    public class EventsManager : ScriptableObject {
        /// <summary>
        /// Names longer than this are cut to their first 40 characters before being sent.
        /// </summary>
        private const int MAX_CHARACTERS_IN_KEY = 40;

        public bool IsTestModeEnabled;
        public bool IsUnityAnalyticsEnabled;
        public bool IsFabricAnalyticsEnabled;
        public bool IsFabricServiceEnabled;

        public static void SendAnalyticsEvent(string eventName, IDictionary<string, object> eventData)
        {
            eventName = ReplaceSpaceWithUnderscoreAndRemovePolishCharacters(eventName);

            // This only logs a warning when disabled; it does not stop the Unity or Firebase calls
            // below.
            CheckUnityAnalyticsStatus(UnityEngine.Analytics.Analytics.enabled);
            UnityEngine.Analytics.Analytics.CustomEvent(eventName, eventData);

            // sends data to Firebase
            Parameter[] eventParameters = ConvertDictionaryDataToParameters(eventData);
            FirebaseAnalytics.LogEvent(eventName, eventParameters);
        }

        /// <summary>
        /// Builds one Parameter per dictionary entry in enumeration order, so the array is exactly
        /// eventData.Count long. Only a boxed int takes the numeric path and is widened to long.
        /// Every other value, such as a float or a long, is sent as its ToString text, so values
        /// must be non-null. Example: {"level": 3, "car": "Bus"} gives Parameter("level", 3L) and
        /// Parameter("car", "Bus").
        /// </summary>
        private static Parameter[] ConvertDictionaryDataToParameters(IDictionary<string, object> eventData)
        {
            Parameter[] eventParameters = new Parameter[eventData.Count];
            
            int i = 0;
            foreach (var parameter in eventData)
            {
                if(parameter.Value is int)
                {
                    eventParameters[i] = new Parameter(parameter.Key, (long)(int)parameter.Value);
                }
                else
                {                    
                    eventParameters[i] = new Parameter(parameter.Key, parameter.Value.ToString());                    
                }

                i++;
            }

            return eventParameters;
        }
       
        public static void SendAnalyticsEvent(string eventName)
        {
            eventName = ReplaceSpaceWithUnderscoreAndRemovePolishCharacters(eventName);

            CheckUnityAnalyticsStatus(UnityEngine.Analytics.Analytics.enabled);
            UnityEngine.Analytics.Analytics.CustomEvent(eventName);

            // sends data to Firebase
            FirebaseAnalytics.LogEvent(eventName);
        }

        /// <summary>
        /// Cleans a name in three steps: spaces become underscores and hyphens are dropped, the
        /// result is cut to MAX_CHARACTERS_IN_KEY, then each character goes through NormalizeChar.
        /// Example: "Buy car - red" becomes "Buy_car_-_red", then "Buy_car__red". Normalizing after
        /// the cut cannot lengthen the name, because it swaps characters one for one.
        /// </summary>
        public static string ReplaceSpaceWithUnderscoreAndRemovePolishCharacters(string eventName)
        {
            eventName = eventName.Replace(" ", "_").Replace("-", string.Empty);

            if(eventName.Length > MAX_CHARACTERS_IN_KEY)
                eventName = eventName.Substring(0, MAX_CHARACTERS_IN_KEY);

            char[] chars = eventName.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = NormalizeChar(chars[i]);
            }
            return new string(chars);
        }

        /// <summary>
        /// Maps each listed code point to a plain lowercase ASCII letter and returns any other
        /// character unchanged.
        /// </summary>
        static char NormalizeChar(char c)
        {
            switch (c)
            {
                case '\u0104':
                case '\u0105':
                    return 'a';
                case '\u0106':
                case '\u0107':
                    return 'c';
                case '\u0118':
                case '\u0119':
                    return 'e';
                case '\u0141':
                case '\u0142':
                    return 'l';
                case '\u0143':
                case '\u0144':
                    return 'n';
                case '\u00d3':
                case '\u00f3':
                    return 'o';
                case '\u015a':
                case '\u015b':
                    return 's';
                case '\u0179':
                case '\u017a':
                case '\u017b':
                case '\u017c':
                    return 'z';
                default:
                    return c;
            }
        }

        private static void CheckUnityAnalyticsStatus(bool isAnalyticsEnabled){
            if(!isAnalyticsEnabled)
                Debug.LogWarning("Unity Analytics is disabled, go to Window > Services to activate it."); 
        }
    }
}
