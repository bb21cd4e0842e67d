// Stands in for I2 Localization (I2.Loc): the terms are the game's Polish texts, so each term translates to itself.
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        // The chosen language is remembered between starts, in the player's prefs.
        private const string languageKey = "I2 Language";
        private static string currentLanguage;

        static LocalizationManager()
        {
            Simulation.WasReset += () => currentLanguage = null;
        }

        public static string CurrentLanguage
        {
            get { return currentLanguage ?? (currentLanguage = PlayerPrefs.GetString(languageKey, "Polish")); }
            set
            {
                currentLanguage = value;
                PlayerPrefs.SetString(languageKey, value);
            }
        }

        public static string GetTextTranslation(string text)
        {
            return text;
        }

        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false)
        {
            return Term;
        }

        public static string GetTerm(string term)
        {
            return term;
        }
    }

    // Shows the translation of its term in the text on the same object.
    public class Localize : MonoBehaviour
    {
        private string mTerm = string.Empty;

        public string Term
        {
            get { return mTerm; }
            set
            {
                mTerm = value;
                TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();
                if (text != null)
                {
                    text.text = LocalizationManager.GetTermTranslation(value);
                }
            }
        }
    }
}
