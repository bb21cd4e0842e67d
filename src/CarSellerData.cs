/*
 * Car-selling progress: selling flag, next car id, time left, reduction flag.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class CarSellerData
{
    public bool isCurrentlySellingCar;
    public int nextCarId;
    public float timeLeft;
    public bool sellingTimeWasReduced;
}
