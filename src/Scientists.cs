/*
 * Runs the scientists' research, which collects points over repeated timed cycles until the next
 * car is developed, then hands that car to Production and moves on. Start loads the saved
 * ScientistsData from Player, and TryToAddPoints either picks the next car and starts the
 * AddPoints coroutine or clears the display when none is left; when a car completes, AddPoints
 * calls TryToAddPoints again. Each cycle's gain is animated by a second coroutine, which shares
 * pointsAddedToProgressbar with UpdateProgressbars so the bar moves before the points are
 * credited. Hiring scientists and shortening the cycle raise the gain, priced by recursive 1.3x
 * formulas, and state changes are saved through Player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AnalyticsEvents;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class Scientists : Singleton<Scientists>
{
	public ScientistsData data { get; private set; }

	private readonly int learnAnimation = Animator.StringToHash("learn");
	private readonly Vector3 addingPointsAnimationMoveDistance = new Vector3(0, 0.5f);
	private readonly Vector3 addingPointsAnimationMoveDistanceInPanel = new Vector3(0, 40f);
	/// <summary>
	/// Points each car costs, indexed by car id minus one, so car 1 costs 180; the fifteen entries
	/// cover ids 1 to 15.
	/// </summary>
	private readonly List<int> pointsRequired = new List<int>() { 180, 771, 1543, 3086, 6171, 12343, 24686, 49371, 98743,
		197486, 394971, 789943, 1579886, 3159771, 6319543 };
	private readonly WaitForSeconds carWasDevelopedAnimationDelay = new WaitForSeconds(1);
	public const float startTime = 7f;
	public const int startNumberOfScientists = 1;

	[SerializeField] private List<GameObject> cars;
	[SerializeField] private Slider progress;
	[SerializeField] private TMPro.TextMeshProUGUI points;
	[SerializeField] private Animator scientist;
	[SerializeField] private List<GameObject> developedCar;
	[SerializeField] private CanvasGroup pointsAddingAnimation;
	[SerializeField] private TMPro.TextMeshProUGUI pointsAdded;
	private int currentlyDevelopedCarId;
	private int pointsRequiredToDevelopCar;

	private const int startPercentOfIncreaseOfPoints = 20;
	private const int addendForPercentOfIncreaseOfPoints = 10;
	private const float addingPointsAnimationTime = 1;
	private const float priceMultiplier = 1.3f;
	private const float minTime = 1f;
	private const float timeSubtrahend = 0.2f;
	private const float updateProgressbarTotalAnimationTime = 1f;
	private DateTime addingPointsStart;
	private DateTime addingPointsEnd;
	private bool skipCurrentAddingPoints;
	private GameObject carInDevelopment;
	/// <summary>
	/// Part of the current cycle's gain already shown on the bar while AddPointsAnimation runs but
	/// not yet in data.points; reset to 0 when the points are credited.
	/// </summary>
	private float pointsAddedToProgressbar;
	
	private void Start()
	{
		// data is assigned before UpdateCars and TryToAddPoints, both of which read it.
		scientist.SetBool(learnAnimation, true);
		data = Player.Instance.scientistsData;
		UpdateCars();
		TryToAddPoints();
	}
	
	/// <summary>
	/// Stores whether research continues in data.unlockingIsInProgress, which AddPoints, the panels
	/// and offline earnings all read, then either starts a new AddPoints coroutine or clears the
	/// research display.
	/// </summary>
	private void TryToAddPoints()
	{
		data.unlockingIsInProgress = CanDevelopNextCar();
		PanelManager.Instance.TryToRefreshPanel(Panel.Scientists);

		if (data.unlockingIsInProgress)
		{
			SetCurrentlyDevelopedCar();
			StartCoroutine(AddPoints());
		}
		else
		{
			OnNoCarToDevelop();
			PanelManager.Instance.TryToRefreshPanel(Panel.AllCars);
		}
	}

	/// <summary>
	/// Points per cycle: one per scientist, raised by the prestige bonus; 2 scientists at prestige
	/// 3 (bonus 90) give 2 + 2 * 0.9 = 3.8.
	/// </summary>
	public float GetPointsAdded()
	{
		return data.numberOfScientists + data.numberOfScientists * (GetTotalPercentIncreaseOfPoints() / 100f);
	}
	
	/// <summary>
	/// Sums the bonus of every prestige level below the current one: prestige 3 gives 20 + 30 + 40
	/// = 90, prestige 0 gives 0.
	/// </summary>
	public int GetTotalPercentIncreaseOfPoints()
	{
		int totalPercentIncrease = 0;
		for (int i = 0; i < Player.Instance.prestige; i++)
		{
			totalPercentIncrease += GetPercentIncreaseOfPoints(i);
		}
		
		return totalPercentIncrease;
	}

	public int GetPercentIncreaseOfPoints(int prestigeLevel)
	{
		return startPercentOfIncreaseOfPoints + prestigeLevel * addendForPercentOfIncreaseOfPoints;
	}
	
	/// <summary>
	/// Requires a car with CanBeDeveloped status, since First throws otherwise; TryToAddPoints
	/// calls this only after CanDevelopAnyCar returns true.
	/// </summary>
	private void SetCurrentlyDevelopedCar()
	{
		if (carInDevelopment != null)
		{
			carInDevelopment.gameObject.SetActive(false);
		}
		
		currentlyDevelopedCarId = Production.Instance.cars.First(car => car.carStatus == CarStatus.CanBeDeveloped).id;
	    // The second search finds the same car, which still has CanBeDeveloped status here, and
	    // marks it in progress.
	    Production.Instance.cars.First(car => car.carStatus == CarStatus.CanBeDeveloped).carStatus = CarStatus.DevelopmentInProgress;
		pointsRequiredToDevelopCar = GetPointsRequired(currentlyDevelopedCarId);
		// Car ids are 1-based, so id 1 uses developedCar[0].
		carInDevelopment = developedCar[currentlyDevelopedCarId - 1];
		carInDevelopment.gameObject.SetActive(true);
		PanelManager.Instance.TryToRefreshPanel(Panel.AllCars);
		PanelManager.Instance.TryToRefreshPanel(Panel.Scientists);
	}

	private bool CanDevelopNextCar()
	{
		return Production.Instance.CanDevelopAnyCar();
	}
	
	/// <summary>
	/// Model i is active while i &lt; numberOfScientists, so 3 scientists show models 0 to 2.
	/// </summary>
	private void UpdateCars()
	{
		for (int i = 0; i < cars.Count; i++)
		{
			cars[i].SetActive(i < data.numberOfScientists);
		}
	}

	/// <summary>
	/// Each outer pass is one cycle of data.time seconds counted in frame time; offline earnings
	/// end a cycle early through skipCurrentAddingPoints, and then no gain is animated and the bar
	/// is just redrawn with the points already added.
	/// </summary>
	private IEnumerator AddPoints()
	{
		UpdateProgressbars();
		while (data.unlockingIsInProgress)
		{
			// Wall-clock bounds read by GetAddingPointsProgress for the panel's cycle bar.
			addingPointsStart = Player.DateTimeUtcNow();
			addingPointsEnd = Player.DateTimeUtcNow().AddSeconds(data.time);
			float timeLeft = data.time;

			while (timeLeft >= 0 && !skipCurrentAddingPoints)
			{
				timeLeft -= Time.deltaTime;
				yield return null;
			}

			bool pointsAreAdded = !skipCurrentAddingPoints;
			if (skipCurrentAddingPoints)
			{
				skipCurrentAddingPoints = false;
				UpdateProgressbars();
			}
			else
			{
				StartCoroutine(AddPointsAnimation());
			}
			
			// Tests the points the animation is still about to add (none after a skip), so
			// completion is decided at the start of that one-second animation rather than after it.
			if (data.points + (pointsAreAdded ? GetPointsAdded() : 0) >= pointsRequiredToDevelopCar)
			{
				data.unlockingIsInProgress = false;
				// The outer loop ends because the flag is now false; the delay equals the progress
				// animation's length, and points beyond the cost carry over to the next car.
				yield return carWasDevelopedAnimationDelay;
				data.points -= pointsRequiredToDevelopCar;
			    Production.Instance.EndDevelopment(currentlyDevelopedCarId);
			}

			Save();
		}

		TryToAddPoints();
	}

	private IEnumerator AddPointsAnimation()
	{
		float updateProgressbarAnimationTime = updateProgressbarTotalAnimationTime;
		while (updateProgressbarAnimationTime >= 0)
		{
			// Elapsed fraction of the one-second animation times the gain: after 0.25 s with a
			// gain of 3.8 the bar runs 0.95 ahead of data.points.
			pointsAddedToProgressbar = (1 - updateProgressbarAnimationTime / updateProgressbarTotalAnimationTime) * GetPointsAdded();
			updateProgressbarAnimationTime -= Time.deltaTime;
			UpdateProgressbars();
			yield return null;
		}

		// Clearing the preview and crediting data.points in the same frame leaves the displayed
		// total unchanged at the hand-over.
		pointsAddedToProgressbar = 0;
		data.points += GetPointsAdded();
		AddPointsAnimation(GetPointsAdded());
	}

	public void UpdateProgressInProductionPanel()
	{
		ProductionPanel.Instance.UpdateDevelopment(progress.value, points.text);
	}

	public void UpdateProgressInScientistsPanel()
	{
		ScientistsPanel.Instance.UpdateUnlockingCarProgress(progress.value, points.text);
	}
	
	private void OnNoCarToDevelop()
	{
		if (carInDevelopment != null)
		{
			carInDevelopment.gameObject.SetActive(false);
		}

		scientist.gameObject.SetActive(false);
		points.text = string.Empty;
		progress.value = 0;
	}
	
	private void UpdateProgressbars()
	{
		// Text and bar both subtract the preview: with 180 required, 100 held and 2 previewed the
		// text shows 78 and the bar 1 - 78/180 ≈ 0.57; negative counts display as 0.
		float pointsLeft = pointsRequiredToDevelopCar - data.points;
		int displayedCurrentPoints = Convert.ToInt32(pointsLeft - pointsAddedToProgressbar);
		points.text = DisplayedAmount.GetDisplayedAmountWithSpaces(displayedCurrentPoints >= 0 ? displayedCurrentPoints : 0)
		              + " " + Sprites.whiteBottleSprite;
		progress.value = 1 - (pointsLeft - pointsAddedToProgressbar) / pointsRequiredToDevelopCar;
		UpdateProgressInProductionPanel();
		UpdateProgressInScientistsPanel();
	}

	private void AddPointsAnimation(float points)
	{
		// The counter shows points still needed, so the gain carries a minus sign; the popup also
		// plays in each panel that is visible.
		string pointsText = "-" + points.ToString();
		AddPointsAnimation(this.pointsAdded, pointsAddingAnimation, pointsText, addingPointsAnimationMoveDistance);

		if (PanelManager.Instance.IsPanelVisible(Panel.AllCars))
		{
			AddPointsAnimation(ProductionPanel.Instance.pointsAdded, ProductionPanel.Instance.pointsAddingAnimation,
				pointsText, addingPointsAnimationMoveDistanceInPanel);
		}
		
		if (PanelManager.Instance.IsPanelVisible(Panel.Scientists))
		{
			AddPointsAnimation(ScientistsPanel.Instance.pointsAdded, ScientistsPanel.Instance.pointsAddingAnimation,
				pointsText, addingPointsAnimationMoveDistanceInPanel);
		}
	}

	private void AddPointsAnimation(TMPro.TextMeshProUGUI pointsAdded, CanvasGroup pointsAddingAnimation, string pointsText,
		Vector3 addingPointsAnimationMoveDistance)
	{
		// Moves the popup down by the distance, then tweens it back up over one second and fades
		// it during the second half; alpha is reset so a replay is visible.
		pointsAddingAnimation.transform.position -= addingPointsAnimationMoveDistance;
		pointsAddingAnimation.alpha = 1;
		pointsAdded.text = pointsText;

		pointsAddingAnimation.transform.DOBlendableMoveBy(addingPointsAnimationMoveDistance, addingPointsAnimationTime)
			.SetEase(Ease.Linear);
		pointsAddingAnimation.DOFade(0, 0.5f).SetDelay(0.5f).SetEase(Ease.Linear);
	}
	
	private int GetPointsRequired(int carIndex)
	{
		return pointsRequired[carIndex - 1];
	}
	
	private void Save()
	{
		Player.Instance.SaveScientists(data);
	}

	public long GetHireScientistPrice()
	{
		return GetHireScientistPrice(data.numberOfScientists);
	}

	/// <summary>
	/// 3000 for the first hire, then 1.3 times the previous price rounded to the nearest integer:
	/// 3900 at 2 scientists, 5070 at 3.
	/// </summary>
	private long GetHireScientistPrice(int numberOfScientists)
	{
		if (numberOfScientists == startNumberOfScientists)
		{
			return 3000;
		}

		return Convert.ToInt64(GetHireScientistPrice(numberOfScientists - 1) * priceMultiplier);
	}

	public void HireScientist()
	{
		data.numberOfScientists += 1;
		UpdateCars();
		Save();
		EventsManagerMethods.OnScientistWasHired();
	}

	public long GetReduceTimePrice()
	{
		// Level counts the 0.2 s reductions made from the 7 s start; Convert.ToInt32 rounds, so a
		// float result just below a whole number still maps to it. Prices run 7, 9, 12 for levels
		// 0, 1, 2.
		return GetReduceTimePrice(Convert.ToInt32((startTime - data.time) / timeSubtrahend));
	}
	
	private long GetReduceTimePrice(int level)
	{
		if (level == 0)
		{
			return 7;
		}

		return Convert.ToInt64(GetReduceTimePrice(level - 1) * priceMultiplier);
	}

	public void ReduceTime()
	{
		data.time -= timeSubtrahend;
		Save();
		EventsManagerMethods.OnScientistWorkTimeWasReduced();
	}

	/// <summary>
	/// Allows a step only while it keeps the cycle at or above the 1 s minimum.
	/// </summary>
	public bool CanReduceTime()
	{
		return data.time - minTime >= timeSubtrahend;
	}

	public float GetAddingPointsProgress()
	{
		if (!data.unlockingIsInProgress)
		{
			return 1f;
		}

		// Elapsed wall-clock fraction of the current cycle.
		return (float)((Player.DateTimeUtcNow() - addingPointsStart).TotalSeconds /
		               (addingPointsEnd - addingPointsStart).TotalSeconds);
	}

	public string GetCarName()
	{
		return Production.Instance.GetHumanizedCarType(Production.Instance.cars.First(car => car.id == currentlyDevelopedCarId));
	}
	
	public Sprite GetCarSprite()
	{
		return Production.Instance.GetCarSprite(currentlyDevelopedCarId);
	}

	/// <summary>
	/// Credits research done while away, prorated by cycle length: 70 s offline at 7 s per cycle
	/// with a gain of 3.8 adds 10 * 3.8 = 38. The skip flag ends the running cycle so AddPoints
	/// redraws the bar.
	/// </summary>
	public int GetAndAddPointsInOfflineTime(int secondsOffline)
	{
		if (!data.unlockingIsInProgress)
		{
			return 0;
		}
		
		int pointsAdded = Convert.ToInt32(secondsOffline / data.time * GetPointsAdded());
		data.points += pointsAdded;
		skipCurrentAddingPoints = true;
		
		return pointsAdded;
	}

	/// <summary>
	/// data.time and the unlocking flag keep their values.
	/// </summary>
	public void OnResetFactory()
	{
		data.numberOfScientists = startNumberOfScientists;
		data.points = 0;
		Save();
	}
}
