/*
 * Plain records holding a bankrupt player's nick and dates, plus a container listing them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class BankruptPlayer
{
    public string nick;
    public string date;
    public string bankrupted_at;
}

public class BankruptcyContainer
{
    public List<BankruptPlayer> bankrupt_players;
}
