/*
 * Holds two inspector-assigned TextMeshPro labels for a city name and required money.
 */
using UnityEngine;
using TMPro;

public class LockedCityUI : MonoBehaviour {

    public TextMeshProUGUI cityName;
    public TextMeshProUGUI moneyRequired;

}
