/*
 * StandData holds a stand's saved state, and RawMaterial tracks the stock of the material whose
 * number matches a stand's number. Each material registers with the storehouse under number-1 and
 * loads its saved quantity. Add is the single path that changes stock: it moves the matching stand
 * between Ready, NoMaterials and Production, may restart the stand before it, and writes the
 * quantity to the storehouse save. Material 1 also starts new subassemblies on the first stand.
 */
using UnityEngine;
using System.Collections;
using System;

public class StandData
{
    public StandState state;
    public int accuracy;
    public int productionTapsNeeded;
    public int level;
    public int durablityMin = Stand.startDurabilityMin;
    public float productionTaps;
    public float buildingTimePassed;
    public bool buildingInProgress;
    public bool upgradingInProgress;
    public float finalBuildingTimeInSeconds;
    public float upgradingTimePassed;
    public float upgradingTimeInSeconds;
    public int unitsProduced;
}

public class RawMaterial : MonoBehaviour
{
    public int number;
    public int price;
    [HideInInspector] public int quantity;

    void Start()
    {
        // Registered under number - 1, while the saved dictionary below is keyed by number itself.
        Storehouse.Instance.rawMaterials.Add(number - 1, this);
        quantity = Player.Instance.GetRawMaterialQuantity(number);

        if (number == 1)//first mat
        {
            StartCoroutine(TryToCreateNewSubassembly(2.5f));
        }
    }

    public int GetPrice(bool startPrice = false)
    {
        if(startPrice)
        {
            return price;
        }

        // Both factors scale the base price, then the result is rounded: 100 * 0.8 * 0.9 gives 72.
        return Convert.ToInt32(price * PowerupsController.Instance.GetCheaperRawMaterialsFactor() 
                                     * QuickUpgrades.Instance.GetUpgrade(QuickUpgradeType.RawMaterialPrices,false,false));
    }

    public int PriceSell()
    {
        // Selling returns 35% of the current price, so 72 gives 25.2, rounded to 25.
        return Mathf.RoundToInt(GetPrice() * 0.35f);
    }

    public void Add(int quantity)
    {
        Stand stand = ProductionController.Instance.stands[number - 1];

        // Stock for a stand not yet built is ignored: the quantity stays unchanged and nothing is
        // saved.
        if (stand.state == StandState.Available || stand.state == StandState.Hidden)
        {
            return;
        }

        this.quantity += quantity;
        StartCoroutine(TryToCreateNewSubassembly());

        // When stock runs short, a Ready stand switches to NoMaterials; other states only refresh
        // their look.
        if (!Storehouse.Instance.IsThereEnoughMaterials(number))
        {
            if (stand.state == StandState.Ready)
            {
                stand.ChangeState(StandState.NoMaterials);
                stand.appearance.VisualizeState(true);
            }
            else
            {
                stand.appearance.VisualizeState(false);
            }
        }
        else
        { 
            // When stock is enough again, an idle stand becomes Ready and may restart the previous
            // stand if that stand holds a finished subassembly. A stand that still holds a
            // subassembly goes back to Production.
            if (stand.state == StandState.NoMaterials)
            {
                if(stand.subassembly == null)
                {
                    stand.ChangeState(StandState.Ready);
                    Stand previousStand = ProductionController.Instance.GetPreviousStand(number);

                    if(!stand.IsFirstStand() && previousStand != null && previousStand.subassembly != null && previousStand.productionTaps >= previousStand.productionTapsNeeded)
                    {
                        previousStand.ContinueWorkOfProductionLine();
                    }
                }
                else
                {
                    stand.ChangeState(StandState.Production);
                }
            }
        }

        bool quantityIsNegative = quantity < 0;
        
        // The forklift is driven only for additions; Substract passes negative amounts.
        if (!quantityIsNegative)
        {
            Forklift.Instance.TryToDrive();
        }

        ProductionController.Instance.UpdateQuickButtonsForAllStands();

        if (Storehouse.Instance.data.rawMaterials.ContainsKey(number))
        {
            Storehouse.Instance.data.rawMaterials[number] = this.quantity;
        }
        else
        {
            Storehouse.Instance.data.rawMaterials.Add(number, this.quantity);
        }

        Player.Instance.SaveStorehouse(Storehouse.Instance.data);
    }

    private IEnumerator TryToCreateNewSubassembly(float delay = 0)
    {
        if(delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        Stand stand = ProductionController.Instance.stands[number - 1];

        if (number == 1 && Storehouse.Instance.IsThereEnoughMaterials(1))
        {
            // A subassembly is created only when stand 1 is idle or waiting for materials and
            // holds none.
            if (stand.state == StandState.Ready || stand.state == StandState.NoMaterials)
            {
                if(ProductionController.Instance.stands[0].subassembly == null)
                {
                    StartCoroutine(Subassemblies.Instance.CreateNewSubassembly());
                }
            }
        }
    }

    /// <summary>
    /// The amount is clamped so stock never goes below zero: with 3 in stock, subtracting 5 calls
    /// Add(-3). If Add ignores the change for an unbuilt stand, the sound still plays.
    /// </summary>
    public void Substract(int quantity,bool playSound = true)
    {
        if(this.quantity - quantity < 0)
        {
            Add(-this.quantity);
        }
        else
        {
            Add(-quantity);
        }

        if (playSound)
        {
            Sounds.Instance.PlaySound(SoundName.MaterialSold);
        }
    }
}
