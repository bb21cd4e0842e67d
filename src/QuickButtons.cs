/*
 * Shows three buy buttons for one stand's raw materials: the shortfall up to what one subassembly
 * needs, five times that need, and fifteen times it. UpdateButtons recomputes them and hides the
 * panel once the stand has enough. Each button's price is fixed when it is updated, and a click
 * buys only while the storehouse allows quick buying.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuickButtons : MonoBehaviour
{
    public Button buttonLow;
    public Button buttonMedium;
    public Button buttonHigh;

    public Text buttonLowText;
    public Text buttonMediumText;
    public Text buttonHighText;
     
    public Stand stand;

    public void Show()
    {
        gameObject.SetActive(true);
        UpdateButtons(true);
    }
    
    public void UpdateButtons(bool addPayButton)
    {
        if (gameObject.activeInHierarchy)
        {
            int materialsOnStand = Storehouse.Instance.GetMaterialsOnStand(stand.number);
            // For example, if 4 are required and 1 is on the stand, the buttons offer 3, 20 and
            // 60.
            int numberOfMaterialsToAdd = stand.materialsRequiredToBuildSubassembly - materialsOnStand;

            if (numberOfMaterialsToAdd <= 0)
            {
                Hide();
                return;
            }

            int midMaterialsToAdd = 5 * stand.materialsRequiredToBuildSubassembly;
            int highMaterialsToAdd = midMaterialsToAdd * 3;

            UpdateButton(numberOfMaterialsToAdd, buttonLow, buttonLowText, addPayButton);
            UpdateButton(midMaterialsToAdd, buttonMedium, buttonMediumText, addPayButton);
            UpdateButton(highMaterialsToAdd, buttonHigh, buttonHighText, addPayButton);
        }
    }

    private void UpdateButton(int numberOfMaterials, Button button, Text buttonText, bool addPayButton)
    {
        buttonText.text = numberOfMaterials.ToString();

        // Old listeners are removed so that repeated updates don't stack several purchases on one
        // click.
        button.onClick.RemoveAllListeners();
        int price = Storehouse.Instance.GetPriceForBuyingMaterials(stand.number, numberOfMaterials);

        if (addPayButton)
        {
            // The PayButton is reused if present, so each button gets at most one added.
            var payButton = button.gameObject.GetComponent<PayButton>();
            if (payButton == null)
            {
                payButton = button.gameObject.AddComponent<PayButton>();
            }
            payButton.SetTypeAndPrice(PayButtonType.Money, price);
        }

        button.onClick.AddListener(() =>
            {
                if (Storehouse.canAddMaterialsWithQuickButton)
                {
                    Storehouse.Instance.StartUpdateCanAddMaterialsWitQuickButton();
                    Storehouse.Instance.AddRawMaterialsToStand(stand.number, numberOfMaterials, price);
                    Tutorial.Instance.TryToHide(TutorialStep.BuildingOfStand1);
                }
            });
    }

    public void Hide()
    { 
        gameObject.SetActive(false);
    }
}
