/*
 * Only holds an inspector-assigned reference to one TextMeshPro text field for a city name.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

public class UnlockedCityUI : MonoBehaviour
{
    public TextMeshProUGUI cityName;
}
