/*
 * Tracks the saved era number and swaps turn and road sprites to match it. Start reads the era
 * data from Player and redraws one frame later. TryToAddEra advances the era when every stand and
 * the storehouse reach levels that scale with the current era, saving through Player before
 * redrawing.
 */
using UnityEngine;

public class Era : Singleton<Era>
{
    public SpriteRenderer upperTurn;
    public SpriteRenderer lowerTurn;
    public SpriteRenderer storehouseRoad;
    public SpriteRenderer departureRoad;
    private EraData data;

    [HideInInspector]
    public int maxEra = 5;

    private int era
    {
        get
        {
            return data.era;
        }
    }

    private void Start()
    {
        data = Singleton<Player>.Instance.eraData;
        StartCoroutine(UpdateEraAppearanceInNextFrame());
    }

    private System.Collections.IEnumerator UpdateEraAppearanceInNextFrame()
    {
        yield return null;
        UpdateEraAppearance();
    }

    public void TryToAddEra()
    {
        int standMinimalLevel = 5, storehouseMinimalLevel = 10;

        // Thresholds grow with the era: at era 2, every stand needs level 9 and the storehouse
        // needs level 19. Era 0 never advances here.
        if (era >= 1 && era < maxEra
            && GetMinStandUpgradeLevel() >= standMinimalLevel * era - 1
            && Singleton<Storehouse>.Instance.level >= storehouseMinimalLevel * era - 1)
        {
            AddEra();
        }
    }

    private int GetMinStandUpgradeLevel()
    {
        Stand[] stands = Singleton<ProductionController>.Instance.stands.ToArray();
        // Starts from the first stand's maxLevel and lowers it to the weakest stand's level; the
        // list must hold at least one stand.
        int min = stands[0].maxLevel;

        for (int i = 0; i < stands.Length; i++)
        {
            if (stands[i].level < min)
            {
                min = stands[i].level;
            }
        }

        return min;
    }

    public void AddEra()
    {
        data.era++;
        Singleton<Player>.Instance.SaveEra(data);
        UpdateEraAppearance();
    }

    private void UpdateEraAppearance()
    {
        int index = era > 1 ? era - 1 : 0;

        upperTurn.sprite = Resources.LoadAll<Sprite>("Sprites/Turns/upper/upper turn-0")[index];
        lowerTurn.sprite = Resources.LoadAll<Sprite>("Sprites/Turns/lower/lower turn-0")[index];

        if (era < maxEra)
        {
            storehouseRoad.sprite = Resources.LoadAll<Sprite>("Sprites/Roads/road storehouse-0")[era];
            departureRoad.sprite = Resources.LoadAll<Sprite>("Sprites/Roads/road departure-0")[era];
        }
    }

    public int GetEra()
    {
        return era;
    }

}
