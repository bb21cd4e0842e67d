/*
 * Plays a press sound through Sounds.Instance when the Button's onClick fires. The object named
 * "Close button" gets the close sound instead. A PointerClick on a non-interactable button plays a
 * disabled-button sound. After an accepted click, disableOnClick stays set for 0.2 s, so a
 * PointerClick handled in that window plays no disabled sound.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
[RequireComponent(typeof(EventTrigger))]
public class ButtonSound : MonoBehaviour
{
    private Button button;
    private EventTrigger eventTrigger;
    private bool disableOnClick;

    private void Start()
    {
        AddButtonOnClickListener();
        eventTrigger = GetComponent<EventTrigger>();
        EventTrigger.Entry pointerClick = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick, callback = new EventTrigger.TriggerEvent() };
        pointerClick.callback.AddListener((baseEventData)=> OnClick(baseEventData));
        eventTrigger.triggers.Add(pointerClick);
    }

    public void AddButtonOnClickListener()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(() =>
        {
            disableOnClick = true;
            Sounds.Instance.PlaySound(gameObject.name != "Close button" ? SoundName.ButtonPressed : SoundName.CloseButtonPressed);
            // StartCoroutine can't run on an inactive object. If the click hid the button, the
            // flag stays true until OnEnable clears it.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(EnableOnClick(0.2f));
            }
        });
    }

    private void OnEnable()
    {
        disableOnClick = false;
    }

    IEnumerator EnableOnClick(float delay)
    {
        yield return new WaitForSeconds(delay);
        disableOnClick = false;
    }

    void OnClick(BaseEventData baseEventData)
    {
        if(!button.interactable && !disableOnClick) Sounds.Instance.PlaySound(SoundName.DisabledButtonPressed);
    }
}
