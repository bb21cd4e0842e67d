/*
 * Watches money changes and shows the bankruptcy panel once, when the player can neither afford
 * the first raw material nor earn from stock, subassemblies or parked cars. The shown flag lives
 * in the player's bankruptcy data, so Start must run before any money event arrives. NewGame
 * resets the player, reloads the active scene and loads the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Linq;

public class Bankruptcy : Singleton<Bankruptcy>
{
    BankruptcyData data;

    void Start()
    {
        data = Singleton<Player>.Instance.bankruptcyData;
        EventManager.AddListener("moneyAmountChanged", OnMoneyAmountChanged);
    }

    public void OnMoneyAmountChanged()
    {
        // All four conditions must hold, and the flag is saved at once so later money changes do
        // not show the panel again.
        if (!data.panelWasShown && !IsThereEnoughMoneyToBuyRawMaterialOnFirstStand() && !PlayerCanEarnMoney() && !Singleton<Player>.Instance.moneyWillBeReset)
        {
            data.panelWasShown = true;
            Singleton<Player>.Instance.SaveBankruptcy(data);
            Singleton<BankruptcyPanel>.Instance.Show();
            Singleton<Sounds>.Instance.PlaySound(SoundName.Bankrupt);
        }
    }

    private bool IsThereEnoughMoneyToBuyRawMaterialOnFirstStand()
    {
        // Negative money counts as unaffordable before the price of the first rawMaterials entry
        // is checked.
        return !Singleton<Player>.Instance.hasNegativeAmountOfMoney && Singleton<Player>.Instance.money >= Convert.ToUInt64(Singleton<Storehouse>.Instance.rawMaterials.Values.ToList()[0].GetPrice(false));
    }

    private bool PlayerCanEarnMoney()
    {
        return IsThereAnyRawMaterial() || IsThereAnySubassembly() || IsThereAnyParkingCar();
    }

    private bool IsThereAnyRawMaterial()
    {
        return Singleton<Storehouse>.Instance.rawMaterials.Values.ToList().Any(rawMaterial => rawMaterial.quantity > 0);
    }

    private bool IsThereAnySubassembly()
    {
        return Singleton<Subassemblies>.Instance.data.subassemblies.Count > 0;
    }

    private bool IsThereAnyParkingCar()
    {
        return Singleton<Parking>.Instance.parkingCars.Count > 0;
    }

    public IEnumerator NewGame()
    {
        Singleton<PanelManager>.Instance.TryToClosePanel(Panel.Settings);
        Singleton<PanelManager>.Instance.TryToClosePanel(Panel.Bankruptcy);
        Singleton<Loading>.Instance.ShowSceneLoadingPanel();

        // Waits one frame so the loading panel is drawn before the scene reload.
        yield return null;

        Singleton<Player>.Instance.OnBankruptcy();
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        Singleton<Player>.Instance.Load();
    }
}
