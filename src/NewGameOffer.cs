/*
 * Shows a cross-promotion offer and grants a one-time crystal reward when it is clicked. Init
 * reads the claimed flag and the unlock date from PlayerPrefs. It hides the offer if it was
 * claimed, and if the unlock date has passed it asks OurNewGamesOffer to show it after a
 * two-minute delay. ClickOnOffer opens the link, pays the reward and stores the claimed flag.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class NewGameOffer : MonoBehaviour {
    const int OFFER_CRYSTAL_REWARD = 50 ;

    public string offerID;
    public string offerHyperLink;
    bool offerClaimed;
    /// <summary>
    /// Both keys are built from offerID in Init, so each offer keeps its own PlayerPrefs entries.
    /// Init has to run before ClickOnOffer uses the claimed key.
    /// </summary>
    String offerPPrefsClaimedKey;
    String offerPPrefsShowDateTimeKey;
    private float showOfferDelay = 120f;

    public void Init(DateTime unlockDateTime){
        offerPPrefsClaimedKey = offerID + "claimed";
        offerPPrefsShowDateTimeKey = offerID + "showDateTime";
        if(PlayerPrefs.HasKey(offerPPrefsClaimedKey)){
            offerClaimed = PlayerPrefs.GetInt(offerPPrefsClaimedKey) == 1;
            if(offerClaimed){
                Hide();
                return;
            }
        }
        // The first unlock date ever stored wins. Later Init calls ignore the argument and use the
        // saved one.
        if(PlayerPrefs.HasKey(offerPPrefsShowDateTimeKey)){
            unlockDateTime = DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString(offerPPrefsShowDateTimeKey)));
        } else {
            // Stored as the long from ToBinary written as a string, which FromBinary restores on a
            // later run.
            PlayerPrefs.SetString(offerPPrefsShowDateTimeKey, unlockDateTime.ToBinary().ToString());
        }
        // If the unlock date is still in the future, nothing is scheduled during this Init call.
        if (unlockDateTime <= DateTime.Now){
            Singleton<Invoker>.Instance.ShowMethodAfterDelay(() => OurNewGamesOffer.ShowGameOffer(offerID), showOfferDelay);
        }
    }

    public void ClickOnOffer(){
        // Guards against a second payout in the same session. Across sessions, Init hides a
        // claimed offer.
        if(!offerClaimed){
            Application.OpenURL(offerHyperLink);
            Singleton<PaymentAnimation>.Instance.DoNotShowNextAnimation();
            Player.AddCrystals(OFFER_CRYSTAL_REWARD, AnalyticsEvents.SourceOfCrystalEarnings.DownloadOurGame);	
            Singleton<EarningsAnimatorManager>.Instance.PlayCurrencyEarnAnimation(OFFER_CRYSTAL_REWARD, PositionsConverter.GetMousePosition(), CurrencyAnimType.Crystals, CanvasType.AboveUI);
            offerClaimed = true;
            PlayerPrefs.SetInt(offerPPrefsClaimedKey, 1);
            Hide();
        }
    }
    
    public void Hide(){
        this.gameObject.SetActive(false);
    }
    public void Show(){
        this.gameObject.SetActive(true);
    }
}
