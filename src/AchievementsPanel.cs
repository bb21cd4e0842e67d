/*
 * Draws the achievements panel and keeps it in step with progress changes. Show asks PanelManager
 * to open the panel, and its callback builds one row per unfinished achievement from a template,
 * storing each row on its achievement. When Achievements reports a change, an open panel refreshes
 * or removes that row. A closed panel instead pulses the menu button and plays the unlock
 * animation when a reward first becomes collectable. Opening the panel stops the pulse and removes
 * a running unlock animation.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class AchievementsPanel : Singleton<AchievementsPanel>
{
    public GameObject achievementUnlockedAnimationContainer;
    public Animator menuPulseAnimator;
    /// <summary>
    /// Holds the current unlock animation. Once that object has destroyed itself, Unity's
    /// overloaded null check reports it as null, so Show skips it.
    /// </summary>
    GameObject achievementUnlockedAnimation;

    string pulseAnimation = "Pulse";

    public void Show(bool showAnimation)
    {
        Singleton<PanelManager>.Instance.ShowPanel(gameObject, "Osiągnięcia", Background.Large, Panel.Achievements, showAnimation, Direction.Right, panel => {
            InformationInPanel(panel);
        });
        StartOrStopMenuPulseAnimation(false);

        if (achievementUnlockedAnimation != null)
        {
            Destroy(achievementUnlockedAnimation);
        }
    }

    void InformationInPanel(GameObject panel)
    {
        StartCoroutine(Singleton<PanelManager>.Instance.SetScrollRect(Panel.Achievements, panel.transform.Find("Scroll rect").GetComponent<ScrollRect>()));

        GameObject achievementContainerPrefab = panel.transform.Find("Scroll rect/Mask/Content/Achievement container").gameObject;

        Sprite[] sprites = Resources.LoadAll<Sprite>("Sprites/achievements");

        // The sprites follow the full default list, whose order the types keep, so each
        // achievement takes the sprite of its type, even after entries before it were removed.
        foreach (Achievement achievement in Singleton<Achievements>.Instance.data.achievements)
        {
            // Achievements with every level collected get no row.
            if (achievement.NoMoreLevels())
            {
                continue;
            }
            
            // Clones sit beside the template in the scroll content. The template is destroyed once
            // all rows are made, so only clones remain.
            GameObject achievementContainer = Instantiate(achievementContainerPrefab, achievementContainerPrefab.transform.parent);

            achievementContainer.transform.Find("Image").GetComponent<Image>().sprite = sprites[(int)achievement.type];

            // The row is stored on the achievement so that later refreshes and removals, from
            // OnAddOrSetAmountForAchievement and from the collect button, can find it.
            achievement.container = achievementContainer;
            InformationInAchievementContainer(achievement);
        }

        Destroy(achievementContainerPrefab);
    }

    void InformationInAchievementContainer(Achievement achievement)
    {
        GameObject achievementContainer = achievement.container;

        achievementContainer.transform.Find("Reward").GetComponent<TMPro.TextMeshProUGUI>().text = LocalizationManager.GetTextTranslation("Nagroda:") + "\n" + achievement.GetReward() + "x " + Sprites.crystalsSprite;
        achievementContainer.transform.Find("Target").GetComponent<TMPro.TextMeshProUGUI>().text = achievement.GetTarget();
        
        Button achievementCollect = achievementContainer.transform.Find("Collect").GetComponent<Button>();
        achievementCollect.interactable = achievement.rewardCanBeCollected;

        // The collect button pulses only while it can be pressed.
        achievementCollect.GetComponent<Animator>().SetBool(pulseAnimation, achievementCollect.interactable);

        if (achievementCollect.interactable)
        {
            // Old listeners are cleared first because every refresh runs this again on the same
            // row; otherwise one click would collect once for each stacked handler.
            achievementCollect.onClick.RemoveAllListeners();
            achievementCollect.onClick.AddListener(() =>
            {
                achievement.CollectReward();
                
                // After collecting, a row with levels left is redrawn for its next target and a
                // finished one is removed.
                if (!achievement.NoMoreLevels())
                {
                    RefreshAchievementContainer(achievement);
                }
                else
                {
                    Destroy(achievement.container);
                }

                Singleton<Sounds>.Instance.PlaySound(SoundName.CongratulationsAndAchievement);
            });
        }
        
        float progress = achievement.GetProgress();
        achievementContainer.transform.Find("Progress").GetComponent<Slider>().value = progress;

        achievementContainer.transform.Find("Progress/Right end").gameObject.SetActive(progress >= 1);

        achievementContainer.transform.Find("Progress/Fill Area/Description").GetComponent<Text>().text = achievement.GetDescriptionOfProgress();
    }

    void RefreshAchievementContainer(Achievement achievement)
    {
        InformationInAchievementContainer(achievement);
    }

    bool ShouldDestroyAchievementContainer(Achievement achievement)
    {
        return achievement.NoMoreLevels();
    }

    /// <summary>
    /// Refreshes only when the amount or level changed and levels remain. For example, setting the
    /// same amount at the same level leaves the row as it is.
    /// </summary>
    bool ShouldRefreshAchievementContainer(long previousAmount, long previousLevel, Achievement achievement)
    {
        return !achievement.NoMoreLevels() &&
            (previousAmount != achievement.amount || previousLevel != achievement.level);
    }

    void PlayPulseAnimation()
    {
        StartOrStopMenuPulseAnimation(true);
    }

    void PlayAchievementUnlockedAnimation()
    {
        // The static flag, cleared by the animation when it ends, keeps overlapping unlocks to one
        // instance, while the sound still plays for each unlock.
        if (!AchievementUnlockedAnimation.isPlaying)
        {
            AchievementUnlockedAnimation.isPlaying = true;

            achievementUnlockedAnimation = (GameObject)Instantiate(Resources.Load("Panels/Achievements/Achievement unlocked animation"), achievementUnlockedAnimationContainer.transform);
        }

        Singleton<Sounds>.Instance.PlaySound(SoundName.CongratulationsAndAchievement);
    }

    public void StartOrStopMenuPulseAnimation(bool start)
    {
        menuPulseAnimator.SetBool(pulseAnimation, start);
    }

    public void OnAddOrSetAmountForAchievement(long previousAmount, long previousLevel,
        Achievement selectedAchievement, bool rewardCanBeAlreadyCollected)
    {
        // With the panel open, the row is updated in place and no unlock animation plays. If
        // nothing changed and levels remain, neither branch runs.
        if (Singleton<PanelManager>.Instance.IsPanelVisible(Panel.Achievements))
        {
            if (ShouldRefreshAchievementContainer(previousAmount, previousLevel, selectedAchievement))
            {
                RefreshAchievementContainer(selectedAchievement);
            }
            else if (ShouldDestroyAchievementContainer(selectedAchievement))
            {
                Destroy(selectedAchievement.container);
            }
        }
        else if (!rewardCanBeAlreadyCollected && selectedAchievement.rewardCanBeCollected)
        {
            PlayPulseAnimation();
            PlayAchievementUnlockedAnimation();
        }
    }
}
