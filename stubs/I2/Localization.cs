// Stands in for I2 Localization (I2.Loc): the terms are the game's Polish texts, so a term translates to
// itself unless the game's term table (its language source, Resources/I2Languages.json next to the game:
// language -> term -> text) gives its text in the current language.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        // The chosen language is remembered between starts, in the player's prefs.
        private const string languageKey = "I2 Language";
        private static string currentLanguage;
        private static Dictionary<string, Dictionary<string, string>> source;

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
            return GetTermTranslation(text);
        }

        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false)
        {
            if (source == null)
            {
                string path = Path.Combine(AppContext.BaseDirectory, "Resources", "I2Languages.json");
                source = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path)) : new Dictionary<string, Dictionary<string, string>>();
            }
            return Term != null && source.TryGetValue(CurrentLanguage, out Dictionary<string, string> texts) && texts.TryGetValue(Term, out string text) ? text : Term;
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
