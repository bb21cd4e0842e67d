/*
 * Holds the Inspector-assigned widgets of one scientists panel, which ScientistsPanel fills and
 * wires each time it builds the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScientistsPanelUI : MonoBehaviour
{
	public TMPro.TextMeshProUGUI numberOfScientists;
	public TMPro.TextMeshProUGUI speed;
	public Slider creationOfPointsProgress;
	public TMPro.TextMeshProUGUI unlockingCar;
	public Slider unlockingCarProgress;
	public TMPro.TextMeshProUGUI pointsLeftToUnlockCar;
	public GameObject backgroundCar;
	public Image car;
	public TMPro.TextMeshProUGUI maxOfflineTime;
	public Button buyBoxes;
	/// <summary>
	/// Copied into ScientistsPanel so Scientists can play its points popup inside this panel.
	/// </summary>
	public TMPro.TextMeshProUGUI pointsAdded;
	public CanvasGroup pointsAddingAnimation;

	[Header("Buttons")]
	public Button hireScientist;
	public TMPro.TextMeshProUGUI hireScientistPrice;
	public Button reduceTime;
	public TMPro.TextMeshProUGUI reduceTimePrice;
	public Button productionPanel;
}
