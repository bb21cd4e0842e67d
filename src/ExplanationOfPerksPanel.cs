/*
 * Opens the perks explanation panel and rewrites each perk entry's Information text as localized
 * bullet lines. Each line becomes a translation key by swapping its first whole-number token for
 * the placeholder /1/. After translation the number is put back, and each entry is padded to at
 * least four lines.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ExplanationOfPerksPanel : Singleton<ExplanationOfPerksPanel> {

    public void ShowPanel() {

        Singleton<PanelManager>.Instance.ShowPanel(gameObject, string.Empty, Background.MediumToLarge, Panel.ExplanationOfPerks, false, null, panel => {

            StartCoroutine(Singleton<PanelManager>.Instance.SetScrollRect(Panel.ExplanationOfPerks, panel.transform.Find("Mask").GetComponent<ScrollRect>(), false, false));

            foreach (Transform child in panel.transform.Find("Mask/Content")) {
                var infoText = child.transform.Find("Information").GetComponent<TextMeshProUGUI>();
                string[] descriptions = infoText.text.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);

                string text = string.Empty;

                foreach (var description in descriptions) {
                    int number = 0;
                    bool success = false;
                    foreach (var value in description.Split(' ')) {
                        success = int.TryParse(value, out number);
                        if (success) {
                            break;
                        }
                    }

                    // For a line such as "Speed 5 faster" the key becomes "Speed /1/ faster"; if
                    // no token parses, number stays 0.
                    string keyWithoutNumber = description.Replace(number.ToString(), "/1/");
                    text += "- " + LocalizationManager.GetTextTranslation(keyWithoutNumber).Replace("/1/", number.ToString()) + "\n";
                }

                // Each description already ended with one newline, so two descriptions get two
                // more, giving four lines.
                for (int minLines = 4, lines = descriptions.Length; lines < minLines; lines++) {
                    text += "\n";
                }

                infoText.text = text;
            }
        }, null, null, null, null, false, false, false, true);
    }
}
