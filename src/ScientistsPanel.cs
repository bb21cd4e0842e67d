/*
 * Builds the scientists panel from the Scientists state and keeps its research widgets updated
 * while it is open. ShowPanel passes PanelManager one callback that fills the ScientistsPanelUI,
 * wires its buttons and caches widgets, and a second that closes the panel and shows it again
 * without animation, rebuilding every value. Scientists writes to the cached slider and text
 * through UpdateUnlockingCarProgress, and plays its popup on the references copied from the UI;
 * unlockingCarProgress is null until the panel is first built, which UpdateUnlockingCarProgress
 * checks.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScientistsPanel : Singleton<ScientistsPanel>
{
	/// <summary>
	/// Set from the UI each time the panel is built; Scientists plays its points popup on these
	/// while the panel is visible.
	/// </summary>
	[HideInInspector]
	public TMPro.TextMeshProUGUI pointsAdded;
	[HideInInspector]
	public CanvasGroup pointsAddingAnimation;

	private Slider unlockingCarProgress;
	private TMPro.TextMeshProUGUI pointsLeft;
	
	public void ShowPanel()
	{
		ShowPanel(true);
	}
	
	public void ShowPanel(bool showAnimation)
	{
		PanelManager.Instance.ShowPanel(gameObject, "Naukowcy", Background.Large, Panel.Scientists, showAnimation, Direction.Left,
			panel =>
			{
				ScientistsPanelUI scientistsPanelUI = panel.GetComponent<ScientistsPanelUI>();
				scientistsPanelUI.numberOfScientists.text = Scientists.Instance.data.numberOfScientists.ToString();
				long hireScientistPrice = Scientists.Instance.GetHireScientistPrice();
				scientistsPanelUI.hireScientistPrice.text = DisplayedAmount.GetDisplayedAmount(hireScientistPrice) + " " + Sprites.moneySprite;
				scientistsPanelUI.hireScientist.GetComponent<PayButton>().SetTypeAndPrice(PayButtonType.Money, hireScientistPrice);
				// The price is captured when the panel is built; the refresh after hiring rebuilds
				// the panel with the next price.
				scientistsPanelUI.hireScientist.onClick.AddListener(() =>
				{
					Scientists.Instance.HireScientist();
					PanelManager.Instance.TryToRefreshPanel(Panel.Scientists);
					Player.SubtractMoney(hireScientistPrice);
				});

				// Once the cycle is at its minimum the button shows the translated MAX text and is
				// disabled.
				if (Scientists.Instance.CanReduceTime())
				{
					long reduceTimePrice = Scientists.Instance.GetReduceTimePrice();
					scientistsPanelUI.reduceTimePrice.text = DisplayedAmount.GetDisplayedAmount(reduceTimePrice)
					                                         + " " + Sprites.crystalsSprite;
					scientistsPanelUI.reduceTime.GetComponent<PayButton>().SetTypeAndPrice(PayButtonType.Crystals, reduceTimePrice);
					scientistsPanelUI.reduceTime.onClick.AddListener(() =>
					{
						Scientists.Instance.ReduceTime();
						PanelManager.Instance.TryToRefreshPanel(Panel.Scientists);
						Player.SubtractCrystals(reduceTimePrice);
					});
				}
				else
				{
					scientistsPanelUI.reduceTimePrice.text = I2.Loc.LocalizationManager.GetTextTranslation("MAX");
					scientistsPanelUI.reduceTime.interactable = false;
				}

				// Shows gain per cycle and cycle length, such as 3.8 per 7.0s; the "#.0" format
				// prints one decimal.
				scientistsPanelUI.speed.text = I2.Loc.LocalizationManager.GetTextTranslation("Szybkość") + ": <color=" + SharedData.lightGreen +
				                               ">" + Scientists.Instance.GetPointsAdded().ToString() + Sprites.navyBlueBottleSprite + "/ " +
				                               Scientists.Instance.data.time.ToString("#.0") + "s</color>";
				// Runs until the panel is hidden or research stops.
				StartCoroutine(UpdateAddingPointsProgress(scientistsPanelUI.creationOfPointsProgress));
				scientistsPanelUI.maxOfflineTime.text = I2.Loc.LocalizationManager.GetTextTranslation("Maksymalny czas offline") + " "
				                                        + RawMaterials.Instance.GetMaxOfflineTimeInHours() + "h";
				scientistsPanelUI.buyBoxes.gameObject.SetActive(!RawMaterials.Instance.AllBoxesWereBought());
				scientistsPanelUI.buyBoxes.onClick.AddListener(() =>
				{
					RawMaterials.Instance.ShowPanel(true);
				});
				scientistsPanelUI.unlockingCar.text = I2.Loc.LocalizationManager.GetTextTranslation("Odblokowywanie samochodu:")
				                                      + " " + Scientists.Instance.GetCarName();
				unlockingCarProgress = scientistsPanelUI.unlockingCarProgress;
				pointsLeft = scientistsPanelUI.pointsLeftToUnlockCar;
				Scientists.Instance.UpdateProgressInScientistsPanel();
				scientistsPanelUI.car.sprite = Scientists.Instance.GetCarSprite();

				// With no car in development the progress widgets and the car background are
				// hidden.
				if (!Scientists.Instance.data.unlockingIsInProgress)
				{
					OnCarCantBeDeveloped(scientistsPanelUI);
				}
				
				scientistsPanelUI.productionPanel.onClick.AddListener(() =>
				{
					PanelManager.Instance.TryToClosePanel(Panel.Scientists);
					ProductionPanel.Instance.ShowAllCarsPanel(true);
				});

				this.pointsAdded = scientistsPanelUI.pointsAdded;
				this.pointsAddingAnimation = scientistsPanelUI.pointsAddingAnimation;
			}, panel =>
			{
				PanelManager.Instance.TryToClosePanel(Panel.Scientists);
				ShowPanel(false);
			});
	}

	private void OnCarCantBeDeveloped(ScientistsPanelUI scientistsPanelUI)
	{
		scientistsPanelUI.creationOfPointsProgress.gameObject.SetActive(false);
		scientistsPanelUI.unlockingCar.text = string.Empty;
		scientistsPanelUI.unlockingCarProgress.gameObject.SetActive(false);
		scientistsPanelUI.backgroundCar.SetActive(false);
	}

	/// <summary>
	/// Polls every frame because the cycle bar follows wall-clock time read from Scientists.
	/// </summary>
	private System.Collections.IEnumerator UpdateAddingPointsProgress(Slider progress)
	{
		while (PanelManager.Instance.IsPanelVisible(Panel.Scientists) && Scientists.Instance.data.unlockingIsInProgress)
		{
			progress.value = Scientists.Instance.GetAddingPointsProgress();
			yield return null;
		}
	}

	/// <summary>
	/// Does nothing before the panel is first built; the text swaps the white bottle sprite from
	/// Scientists' own text for the navy one.
	/// </summary>
	public void UpdateUnlockingCarProgress(float progress, string points)
	{
		if (unlockingCarProgress != null)
		{
			unlockingCarProgress.value = progress;
			pointsLeft.text = points.Replace(Sprites.whiteBottleSprite, Sprites.navyBlueBottleSprite);
		}
	}
}
