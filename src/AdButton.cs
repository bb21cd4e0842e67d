/*
 * Keeps a button's interactable state matched to rewarded ad availability and rechecks it on every
 * adAvailabilityChanged event.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class AdButton : MonoBehaviour
{
	Button button;
	
	void Start ()
	{
		button = GetComponent<Button>();
		button.onClick.AddListener(() => {
            // The button is disabled on tap and comes back only when an availability event finds
            // an ad ready.
            button.interactable = false;
        });
		UpdateButton();

        EventManager.AddListener("adAvailabilityChanged", UpdateButton);
	}

	void OnDestroy()
	{
		EventManager.RemoveListener("adAvailabilityChanged", UpdateButton);
	}

	void UpdateButton()
	{
		button.interactable = Singleton<Ads>.Instance.IsAdAvailable();
	}
}
