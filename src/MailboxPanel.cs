/*
 * Displays the inbox panel and handles deleting messages with animations. Show builds one row per
 * Mail by cloning a template row, resets the unseen count and hides the mailbox button. A delete
 * removes the Mail from Mailbox's live list, plays that row's hide animation, slides later rows up
 * after half a second, refreshes the panel after a second and saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MailboxPanel : Singleton<MailboxPanel>
{
    public TextMeshProUGUI numberOfUnseenMessagesText;
    public GameObject showPanelButton;
    public Animator pulseButton;

    private GameObject messagesContainer;
    /// <summary>
    /// Blocks a second delete until the panel is rebuilt, which sets it back to true.
    /// </summary>
    private bool canRemoveMessage;
    private string hideAnimation = "Hide";
    private string moveUpAnimation = "Move up";

    void Start()
    {
        pulseButton.SetBool("Pulse", true);
    }

    public void Show(bool showAnimation)
    {
        var messages = Mailbox.Instance.messages;

        PanelManager.Instance.ShowPanel(gameObject, "Poczta", Background.Large, Panel.Mailbox, showAnimation, Direction.Right, panel => {
            StartCoroutine(PanelManager.Instance.SetScrollRect(Panel.Mailbox, panel.transform.Find("Scroll rect").GetComponent<ScrollRect>(), true, false));
            panel.transform.Find("No messages").gameObject.SetActive(messages.Count == 0);
            messagesContainer = panel.transform.Find("Scroll rect/Mask/Content").gameObject;
            var sampleMessageContainer = messagesContainer.transform.Find("Message container").gameObject;
            for(int i = 0; i < messages.Count; i++)
            {
                // Storing the row's Animator on the Mail lets later delete handlers animate the
                // right row for each message.
                var messageContainer = Instantiate(sampleMessageContainer, messagesContainer.transform);
                    Mail message = messages[i];
                    message.SetAnimator(messageContainer.GetComponent<Animator>());
                    messageContainer.transform.Find("Message").GetComponent<TextMeshProUGUI>().text = message.text;
                    messageContainer.transform.Find("Date").GetComponent<Text>().text = message.dateTime.ToShortDateString() + " " + message.dateTime.ToLongTimeString();
                    messageContainer.transform.Find("Delete").GetComponent<Button>().onClick.AddListener(() => {
                        if(canRemoveMessage)
                        {
                            canRemoveMessage = false;
                            // The index is taken before removal, so afterwards it points at the
                            // message that was just below the deleted one.
                            var index = messages.IndexOf(message);
                            messages.Remove(message);
                            StartHideAnimation(message);
                            StartCoroutine(MoveUpMessages(messages, .5f, index));
                            StartCoroutine(PanelManager.Instance.TryToRefreshPanel(Panel.Mailbox, 1f));
                            Mailbox.Instance.Save();
                        }
                    });
            }
            // The template is destroyed only after all clones have been made from it.
            Destroy(sampleMessageContainer);
            canRemoveMessage = true;        
        }, panel => {
            PanelManager.Instance.TryToClosePanel(Panel.Mailbox);
            Show(false);
        }, null, null, null, false, false, false, showAnimation);
        Mailbox.Instance.ResetNumberOfUnseenMessages();
        UpdateShowPanelButton();
    }

    IEnumerator MoveUpMessages(List<Mail> messages, float delay, int messageIndex)
    {
        yield return new WaitForSeconds(delay);

        // The loop stops early if the container has gone, for example after the panel closed
        // during the delay. If the content holds one row per message, deleting index 0 of three
        // leaves two messages and three rows, so i runs from 0 to 1 and both remaining rows move
        // up.
        for(int i = messageIndex; messagesContainer != null && i < messagesContainer.transform.childCount-1; i++)
        {
            StartMoveUpAnimation(messages[i]);
        }
    }

    void StartHideAnimation(Mail message)
    {
        message.animator.SetBool(hideAnimation, true);
    }

    void StartMoveUpAnimation(Mail message)
    {
        message.animator.SetBool(moveUpAnimation, true);
    }

    public void UpdateShowPanelButton()
    {
        showPanelButton.SetActive(Mailbox.Instance.numberOfUnseenMessages > 0);
    }
}
