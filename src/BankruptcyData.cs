/*
 * Saved bankruptcy state: whether the panel was shown, and stored bankrupt players.
 */
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using UnityEngine;

public class BankruptcyData
{
    public bool panelWasShown;
    public List<BankruptPlayer> savedBankruptPlayers = new List<BankruptPlayer>();
}
