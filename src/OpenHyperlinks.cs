/*
 * When the text is clicked, opens the ID of the TextMeshPro link tag under the pointer as a URL.
 * GetLink builds such a tag, colours the text and stores the URL as the link ID.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class OpenHyperlinks : MonoBehaviour, IPointerClickHandler
{
    public static string termsAndConditionsUrl = "http://publisher.example/terms";
    public static string privacyPolicyUrl = "http://publisher.example/privacy_policy";

    public void OnPointerClick(PointerEventData eventData)
    {
        // A null camera suits a Screen Space Overlay canvas; -1 means no link is under the
        // pointer.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(GetComponent<TextMeshProUGUI>(), Input.mousePosition, null);
        if (linkIndex != -1)
        { // was a link clicked?
            TMP_LinkInfo linkInfo = GetComponent<TMP_Text>().textInfo.linkInfo[linkIndex];
            Application.OpenURL(linkInfo.GetLinkID());
        }
    }
    public static string GetLink(string url, string text)
    {
        string blue = "#0000EE";
        return "<color=" + blue + "><link=\"" + url + "\">" + text + "</link></color>";
    }
}
