/*
 * Only holds inspector-assigned references to a city's name and bonus texts, a progress slider
 * with its text, a crystals text and a sell button; it has no behaviour.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnlockingCityUI : MonoBehaviour
{
    public TextMeshProUGUI cityName;
    public Slider progress;
    public TextMeshProUGUI progressText;
    public Button sellFactory;
    public TextMeshProUGUI crystals;
    public TextMeshProUGUI bonusSellingCars;
    public TextMeshProUGUI bonusDevelopingCars;
}
