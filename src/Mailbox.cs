/*
 * Stores the player's inbox. Each Mail keeps its text and timestamp, with its row Animator
 * excluded from JSON, and MailboxData holds the list plus an unseen count. Mailbox takes Player's
 * mailboxData in Start and persists it through Player.SaveMailbox after each change.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class Mail
{
    public string text;
    public DateTime dateTime;
    [JsonIgnore] public Animator animator;

    public Mail(string text, DateTime dateTime)
    {
        this.text = text;
        this.dateTime = dateTime;
    }

    public void SetAnimator(Animator animator){
        this.animator = animator;
    }
}

public class MailboxData
{
    public int numberOfUnseenMessages;
    public List<Mail> messages = new List<Mail>();
}

public class Mailbox : Singleton<Mailbox>
{
    private MailboxData data;
    private bool canRemoveMessage;

    [HideInInspector]
    public int numberOfUnseenMessages
    {
        get
        {
            return data.numberOfUnseenMessages;
        }
    }

    /// <summary>
    /// Returns the stored list itself, so changes made through it, such as deletions in
    /// MailboxPanel, alter the saved data.
    /// </summary>
    [HideInInspector]
    public List<Mail> messages
    {
        get
        {
            return data.messages;
        }
    }

    void Start()
    {
        data = Player.Instance.mailboxData;
        MailboxPanel.Instance.UpdateShowPanelButton();
    }

    public void AddMessage(string message)
    {
        // Inserting at index 0 keeps the newest message first.
        messages.Insert(0, new Mail(message, DateTime.Now));
        data.numberOfUnseenMessages++;
        MailboxPanel.Instance.UpdateShowPanelButton();
        Player.Instance.SaveMailbox(data);
        Sounds.Instance.PlaySound(SoundName.NewMail);
    }

    public void Save()
    {
        Player.Instance.SaveMailbox(data);
    }
    
    public void ResetNumberOfUnseenMessages()
    {
        data.numberOfUnseenMessages = 0;
        Save();
    }
}
