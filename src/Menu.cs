/*
 * Manages the left and right side menus and the country flag, and forwards menu button clicks to
 * the matching panels. Both menus start visible. Each Move call shifts a menu by
 * menuMovingDistance and flips its visibility flag and button interactability, and on low screen
 * aspect ratios Start collapses both menus. The flag sprite is set a frame after Start and shifted
 * horizontally to compensate for its aspect ratio.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Menu : Singleton<Menu>
{
    public GameObject leftMenu;
    public GameObject rightMenu;
    public GameObject leftMenuHiddenButton;
    public GameObject leftMenuVisibleButton;
    public GameObject rightMenuButton;
    public List<Button> leftMenuButtons;
    public List<Button> rightMenuButtons;
    public GameObject flag;

    [Tooltip("When to change sprite in left menu button after clicking.")]
    public float leftMenuSpriteChangeDelay = 0.15f;

    bool leftMenuIsVisible = true;
    bool rightMenulIsVisible = true;
    /// <summary>
    /// The left menu adds this when hiding and the right menu subtracts it, so hiding moves the
    /// left menu 74.5 units left and the right menu 74.5 units right.
    /// </summary>
    Vector3 menuMovingDistance = new Vector3(-74.5f, 0);

    void Start()
    {
        HideButtons();
        UpdateMenuBasedOnScreenAspect();
        StartCoroutine(UpdateFlagInNextFrame());
    }

    void HideButtons()
    {
        var buttonsThatAreAlwaysToBeTurnedOff = GetButtonsThatAreAlwaysToBeTurnedOff();
        for(int i = 0; i < buttonsThatAreAlwaysToBeTurnedOff.Count; i++)
            buttonsThatAreAlwaysToBeTurnedOff[i].SetActive(false);
    }

    void UpdateMenuBasedOnScreenAspect()
    {
        // Both menus start visible, so one Move call each collapses them here.
        if(CameraSettings.Instance.IsScreenAspectLow())
        {
            rightMenuButton.SetActive(true);
            MoveLeftPanel();
            MoveRightPanel();
        }
    }

    public IEnumerator UpdateFlagInNextFrame()
    {
        yield return null; // Fix - Flags.cs Awake method must be called first
        UpdateFlag();
    }

    public void UpdateFlag()
    {
        Sprite countryFlag = Flags.Instance.GetCountryFlag(Player.Instance.countryCode);
        if(countryFlag != null)
        {
            flag.GetComponent<Image>().sprite = countryFlag;

            float flagWidth = countryFlag.bounds.size.x;
            float flagHeight = countryFlag.bounds.size.y;

            // Flags are aligned as if they were 2:1, and the x offset is (2 - width/height) * 9.3.
            // A 3:2 flag gives (2 - 1.5) * 9.3 = 4.65 and moves 4.65 units left; a 2:1 flag does
            // not move.
            float flagAspectRatio = 2f;
            float ratioOfDesiredAspectRatioToActual = flagAspectRatio - ( flagWidth / flagHeight );
            float positionHasToBeChangedByUnitsOnEverySingleUnit = 9.3f;

            RectTransform rectTransform = flag.GetComponent<RectTransform>();
            rectTransform.localPosition -= new Vector3(ratioOfDesiredAspectRatioToActual * positionHasToBeChangedByUnitsOnEverySingleUnit, 0, 0);

            flag.SetActive(true);
        }
        else
        {
            // If there is no sprite for the player's country code, the flag is hidden.
            flag.SetActive(false);
        }
    }

    public void MoveLeftPanel()
    {
        leftMenu.transform.localPosition += menuMovingDistance * (leftMenuIsVisible ? 1 : -1);
        leftMenuIsVisible = !leftMenuIsVisible;    
        
        // The toggle buttons swap after the delay and read the visibility flag at that time, while
        // the menu buttons' interactability changes at once.
        StartCoroutine(TurnOnAndOffLeftMenuButtons(leftMenuSpriteChangeDelay));

        foreach (var button in leftMenuButtons)
            button.interactable = leftMenuIsVisible;
    }

    IEnumerator TurnOnAndOffLeftMenuButtons(float delay)
    {
        yield return new WaitForSeconds(delay);

        leftMenuHiddenButton.SetActive(!leftMenuIsVisible);
        leftMenuVisibleButton.SetActive(leftMenuIsVisible);
    }

    /// <summary>
    /// Unlike the left menu, the right menu has no delayed swap of toggle buttons.
    /// </summary>
    public void MoveRightPanel()
    {
        rightMenu.transform.localPosition += menuMovingDistance * (rightMenulIsVisible ? -1 : 1);
        rightMenulIsVisible = !rightMenulIsVisible;

        foreach (var button in rightMenuButtons)
            button.interactable = rightMenulIsVisible;
    }

    /// <summary>
    /// Does nothing when the left menu is already visible, unlike MoveLeftPanel, which always
    /// toggles.
    /// </summary>
    public void ShowLeftPanel()
    {
        if(!leftMenuIsVisible)
            MoveLeftPanel();
    }

    public void HumanResourcesButton()
    {
        HumanResources.Instance.Show();
    }

    public void ProductionButton()
    {
        ProductionPanel.Instance.ShowAllCarsPanel(true);
    }

    public void TasksButton()
    {
        TasksPanel.Instance.Show(true);
    }

    public void MapButton()
    {
        // The map panel object is looked up by path under this object's parent, and its Close
        // button closes it.
        PanelManager.Instance.ShowPanel(transform.parent.Find("Panels/Map").gameObject, "Uwaga!", Background.MediumOrange, Panel.Map, true, Direction.Left, panel => {
            panel.transform.Find("Close").GetComponent<Button>().onClick.AddListener(() => {
                PanelManager.Instance.TryToClosePanel(Panel.Map);
            });
        });
    }

    public void DailyLoginButton()
    {
        DailyLoginPanel.Instance.Show(true, false);
    }

    public void RawMaterialsButton()
    {
        RawMaterials.Instance.ShowPanel(true, false);
    }

    public void BonusesButton()
    {
        BonusesPanel.Instance.Show(true);
    }

    public void MailboxButton()
    {
        MailboxPanel.Instance.Show(true);
    }

    public void AchievementsButton()
    {
        AchievementsPanel.Instance.Show(true);
    }

    /// <summary>
    /// Builds a new list on each call. Every path must exist, because .gameObject is read from each
    /// Find result.
    /// </summary>
    public List<GameObject> GetButtonsToHide()
    {
        return new List<GameObject>
        {
            transform.Find("Right menu/Daily login button").gameObject,
            TopBar.Instance.transform.Find("Crystals container/Buy button image").gameObject
        };
    }

    public List<GameObject> GetButtonsThatAreAlwaysToBeTurnedOff()
    {
        return new List<GameObject>
        {
            transform.Find("Left menu/Company button").gameObject,
            transform.Find("Right menu/Ranking button").gameObject,
            transform.Find("Right menu/Fans duel button").gameObject
        };
    }
}
