/*
 * Holds the sound and music switches and the chosen interface language, applied through other
 * singletons. Start reads saved settings from Player and matches the I2 current language against
 * the supported SystemLanguage names, falling back to English. Each toggle flips its flag, updates
 * Sounds and saves.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SettingsData
{
    [HideInInspector] public bool isSoundOn = true;
    [HideInInspector] public bool isMusicOn = true;
}

public class Settings : Singleton<Settings>
{
    [HideInInspector] public SettingsData data;
    /// <summary>
    /// Keys match I2 language names through ToString, so SystemLanguage.Polish is compared as
    /// "Polish".
    /// </summary>
    [HideInInspector] public readonly Dictionary<SystemLanguage, Language> languages =
        new Dictionary<SystemLanguage, Language>() { { SystemLanguage.Polish, new Language("PL", "Język polski") },
        { SystemLanguage.English, new Language("GB", "English language") } };
    private readonly SystemLanguage defaultLanguage = SystemLanguage.English;
    [HideInInspector] public SystemLanguage selectedLanguage;

    private void Start()
    {
        data = Player.Instance.settingsData;

        if (languages.Any(language => language.Key.ToString() == I2.Loc.LocalizationManager.CurrentLanguage)) 
        {
            selectedLanguage = languages.First(language => language.Key.ToString() == I2.Loc.LocalizationManager.CurrentLanguage).Key;
        }
        else
        {
            selectedLanguage = defaultLanguage; 
            I2.Loc.LocalizationManager.CurrentLanguage = defaultLanguage.ToString();
        }
    }

    public void SetSelectedLanguage(SystemLanguage language)
    {
        I2.Loc.LocalizationManager.CurrentLanguage = language.ToString();
        selectedLanguage = language;
        TopBar.Instance.UpdatePrestige();
    }

    public bool IsSelectedLanguagePolish()
    {
        // Compares with the same name SystemLanguage.Polish gives through ToString.
        return I2.Loc.LocalizationManager.CurrentLanguage == "Polish";
    }

    public void ToggleSound()
    {
        data.isSoundOn = !data.isSoundOn;
        // Only turning sound off acts at once, by stopping sounds; turning it on just sets the
        // flag.
        if (!data.isSoundOn)
        {
            Sounds.Instance.StopSounds();
        }
        Player.Instance.SaveSettings(data);
    }

    public void ToggleMusic()
    {
        data.isMusicOn = !data.isMusicOn;
        if (data.isMusicOn)
        {
            Sounds.Instance.PlayMusic();
        }
        else
        {
            Sounds.Instance.StopMusic();
        }
        Player.Instance.SaveSettings(data);
    }
}
