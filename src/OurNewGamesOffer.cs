/*
 * Shuffles the Android offers at start and schedules each one for later display, then lets other
 * code show an offer by its ID.
 */
using UnityEngine;
using System;
using System.Linq;

public class OurNewGamesOffer : Singleton<OurNewGamesOffer>
{
    [SerializeField]
    private NewGameOffer[] androidOffers;
    [SerializeField]
    private NewGameOffer[] iosOffers;

    /// <summary>
    /// After the shuffle, offer i uses entry i, so the first offer waits 2 and the second waits 4
    /// days, or minutes in testing.
    /// </summary>
    private int[] daysToShowOffer = new int[] { 2, 4 }; 

    private void Start()
    {
        System.Random rnd = new System.Random();
        androidOffers = androidOffers.OrderBy(x => rnd.Next()).ToArray();

        for (int i = 0; i < androidOffers.Length; i++)
        {
            androidOffers[i].Init(Testing.ShouldShowGamesOfferFaster() ? DateTime.Now.AddMinutes(daysToShowOffer[i]) : DateTime.Now.AddDays(daysToShowOffer[i]));
        }
    }

    public static void ShowGameOffer(string offerID)
    {
        // First throws if no Android offer has this ID.
        Singleton<OurNewGamesOffer>.Instance.androidOffers.First(
            offer => offer.offerID.Equals(offerID)
        ).Show();
    }
}
