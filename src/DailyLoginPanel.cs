/*
 * Shows the daily login panel and keeps it current. Refresh waits a given delay, updates the
 * reward table, then refreshes the panel if it is open or opens it if a reward is collectable.
 * Show builds the panel: it binds each reward to its slot, wires the collect button and starts a
 * one-second countdown of the time to the next reward.
 */
using System.Collections;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class DailyLoginPanel : Singleton<DailyLoginPanel>
{
    public Animator menuPulseAnimator;

    private TextMeshProUGUI timeLeft;
    private Animator collectButtonPulseAnimator;
    private float updateFrequency = 1f;
    private string pulseAnimation = "Pulse";

    private void Start()
    {
        // A zero delay runs the first check as soon as the panel object starts.
        StartCoroutine(Refresh(0));
    }

    /// <summary>
    /// DailyLogin also starts this with the seconds until the next unlock, so the panel reacts when
    /// a reward becomes due.
    /// </summary>
    public IEnumerator Refresh(float delay)
    {
        yield return new WaitForSeconds(delay);

        Singleton<DailyLogin>.Instance.UpdateDataInRewardsTable();

        if (Singleton<PanelManager>.Instance.IsPanelVisible(Panel.DailyLogin))
        {
            Singleton<PanelManager>.Instance.TryToRefreshPanel(Panel.DailyLogin);
        }
        else if (Singleton<DailyLogin>.Instance.CanRewardBeCollected() && !Singleton<PanelManager>.Instance.IsPanelVisible(Panel.DailyLogin))
        {
            Show(true, true);
        }
    }

    private IEnumerator UpdateAppearance()
    {
        // Unity's null check turns false once the text object is destroyed, which ends the loop
        // when the panel goes away.
        while (timeLeft != null)
        {
            timeLeft.text = LocalizationManager.GetTextTranslation("Czas do odbioru:") + " " +
                            DisplayedLeftTime.WithoutSquareBracketsAndWithoutZeros((float)(Singleton<DailyLogin>.Instance.nearestTimeWhenPlayerCanCollectReward - Player.DateTimeUtcNow()).TotalSeconds);
            yield return new WaitForSeconds(updateFrequency);
        }
    }

    public void Show(bool showAnimation, bool onlyOnePanelCanBeVisibleAtATime = false)
    {
        Singleton<DailyLogin>.Instance.UpdateDataInRewardsTable();

        Singleton<PanelManager>.Instance.ShowPanel(gameObject,
            "Codzienne logowanie",
            Background.MediumNavyBlue,
            Panel.DailyLogin,
            showAnimation,
            Direction.Right,
            panel =>
            {
                var rewards = Singleton<DailyLogin>.Instance.rewards;

                for (int i = 0; i < rewards.Length; i++)
                {
                    var reward = rewards[i];
                    // Reward i is tied to child i of "Rewards", so the panel needs a slot per
                    // reward, in ladder order.
                    reward.frame = panel.transform.Find("Rewards").GetChild(i).Find("Frame").gameObject;
                    reward.tick = panel.transform.Find("Rewards").GetChild(i).Find("Collected").gameObject;

                    if (reward.IsRewardMoney())
                    {
                        // Only money rewards get a computed amount; crystal amounts are left as
                        // they are.
                        panel.transform.Find("Rewards").GetChild(i).Find("Reward").GetComponent<Text>().text = DisplayedAmount.GetDisplayedAmount(reward.Money());
                    }

                    reward.UpdateAppearance();
                }

                timeLeft = panel.transform.Find("Time to collection").GetComponent<TextMeshProUGUI>();
                var collectButton = panel.transform.Find("Collect").GetComponent<Button>();
                var canRewardBeCollected = Singleton<DailyLogin>.Instance.CanRewardBeCollected();

                // An opened panel with nothing to collect closes right away.
                if (!canRewardBeCollected)
                {
                    Singleton<PanelManager>.Instance.TryToClosePanel(Panel.DailyLogin);
                    return;
                }

                collectButton.interactable = canRewardBeCollected;
                // Each build is on a new copy of the panel, so the button holds one listener.
                collectButton.onClick.AddListener(Singleton<DailyLogin>.Instance.CollectReward);
                collectButtonPulseAnimator = collectButton.GetComponent<Animator>();
                StartOrStopCollectButtonPulseAnimation(canRewardBeCollected);

                // Also schedules the next Refresh at the nearest unlock time.
                Singleton<DailyLogin>.Instance.UpdateNearestTimeAfterPlayerCanAcceptReward();
                StartCoroutine(UpdateAppearance());
            },
        panel =>
        {
            // The second callback closes the panel and shows it again without animation.
            Singleton<PanelManager>.Instance.TryToClosePanel(Panel.DailyLogin);
            Show(false);
        },
        onlyOnePanelCanBeVisibleAtATime: onlyOnePanelCanBeVisibleAtATime,
        sendEvent: showAnimation);
        
        
        StartOrStopMenuPulseAnimation(false);
    }

    private void StartOrStopMenuPulseAnimation(bool start)
    {
        menuPulseAnimator.SetBool(pulseAnimation, start);
    }
    
    private void StartOrStopCollectButtonPulseAnimation(bool start)
    {
        collectButtonPulseAnimator.SetBool(pulseAnimation, start);
    }
}
