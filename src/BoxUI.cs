/*
 * Reveals a box image filled to a given fraction, together with its time background and hour text.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoxUI : MonoBehaviour
{

	public Image box;
	public GameObject timeBackground;
	public GameObject hourText;

	public void Show(float percent = 1)
	{
		box.gameObject.SetActive(true);
		// percent is a fill fraction from 0 to 1; the default of 1 shows the box full.
		box.fillAmount = percent;
		timeBackground.SetActive(true);
		hourText.SetActive(true);
	}
}
