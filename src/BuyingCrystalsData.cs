/*
 * Saved ad-reward state: earliest next free claim and ads watched.
 */
using System;

public class BuyingCrystalsData
{
    public DateTime canReceiveFreeCrystals;

    public int adWasWatched;
}
