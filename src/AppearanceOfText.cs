/*
 * Loads the Exo italic fonts from Resources in Start and gives UI text a shared highlight look:
 * orange color, bold font, an enabled shadow and extra height. The font fields stay null until
 * Start has run, so restyling before then assigns null fonts. DisableAutoSize runs as a coroutine
 * and waits one frame so auto-sizing settles before the size is frozen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;

public class AppearanceOfText : Singleton<AppearanceOfText>
{
    [HideInInspector]
    public Font exoBoldFont;
    [HideInInspector]
    public TMP_FontAsset exoBoldFontAsset;
    [HideInInspector]
    public TMP_FontAsset exoRegularFontAsset;

    private void Start()
    {
        exoBoldFont = Resources.Load("Fonts/Exo-Bold-Italic") as Font;
        exoBoldFontAsset = Resources.Load("Fonts/Exo-Bold-Italic SDF") as TMP_FontAsset;
        exoRegularFontAsset = Resources.Load("Fonts/Exo-Regular-Italic SDF") as TMP_FontAsset;
    }

    public void ResizeAndColor(List<Text> listOfText, List<TextMeshProUGUI> listOfTextMeshProUGUI)
    {
        // This is added to the current height on every call, so styling the same text twice adds
        // 15.
        float heightIncrease = 7.5f;
        foreach (Text text in listOfText)
        {
            text.color = SharedData.ORANGE;
            text.GetComponent<RectTransform>().sizeDelta += new Vector2(0f, heightIncrease);
            text.GetComponent<Shadow>().enabled = true;
            text.font = exoBoldFont;
        }
        foreach (TextMeshProUGUI text in listOfTextMeshProUGUI)
        {
            text.color = SharedData.ORANGE;
            text.GetComponent<RectTransform>().sizeDelta += new Vector2(0f, heightIncrease);
            text.font = exoBoldFontAsset;
        }
    }

    public void Color(List<Text> listOfText)
    {
        foreach (Text text in listOfText)
        {
            text.color = SharedData.ORANGE;
            text.GetComponent<Shadow>().enabled = true;
        }
    }

    public IEnumerator DisableAutoSize(TextMeshProUGUI text)
    {
        yield return null;

        text.enableAutoSizing = false;
        // Example: an auto-sized 17.6 truncates to 17 and ends at 15.
        text.fontSize = (int)Math.Truncate(text.fontSize) - 2;
        text.enableWordWrapping = false;
        text.alignment = TextAlignmentOptions.Left;
    }
}
