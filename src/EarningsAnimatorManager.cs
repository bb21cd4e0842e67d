/*
 * Credits per-tap income and shows it as currency icons that fly from the tap point to a
 * destination set per currency type. A coroutine asks the matching CurrencyAnimData how many icons
 * to spawn, then releases one every 0.1 seconds. Each icon comes from a pool, follows a 1.5 second
 * curved path, and goes back to the pool when the path ends.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EarningsAnimatorManager : Singleton<EarningsAnimatorManager>
{
    [SerializeField]
    private CurrencyAnimationImage _currencyAnimationImagePrefab;

    [SerializeField]
    private List<CurrencyAnimData> _currencyAnimDataList;

    private float incomePerTapModifier = 0.01f;
    private float _spawnCurrencyAnimationTime = 1.5f;
    private WaitForSeconds _delayBetweenAnimations = new WaitForSeconds(0.1f);
    private float _tapAnimYOffset = 75f;

    public void AddTapBonusIncome(long income)
    {
        // Tap income is 1% of the price CarSeller returns for the given value, and Convert.ToInt64
        // rounds it to the nearest whole number, so a price of 1234 pays 12.
        long convertedIncome = System.Convert.ToInt64((Singleton<CarSeller>.Instance.GetCarOrSubassemblyPrice(income) * incomePerTapModifier));
        Player.AddMoney(convertedIncome, _tapAnimYOffset);
        PlayCurrencyEarnAnimation(convertedIncome, PositionsConverter.GetMousePosition(),
            CurrencyAnimType.Money, CanvasType.BelowUI);
    }

    public long GetDefaultIncome() {
        return System.Convert.ToInt64((Singleton<Production>.Instance.currentlyManufacturedCar.MinPrice() * incomePerTapModifier));
    }


    public void PlayCurrencyEarnAnimation(long addedCurrency, Vector2 clickPosition,
        CurrencyAnimType currencyType, CanvasType canvasType)
    {
        StartCoroutine(AnimateCurrency(addedCurrency, clickPosition, currencyType, canvasType));
    }

    private IEnumerator AnimateCurrency(long addedCurrency, Vector2 clickPosition,
        CurrencyAnimType currencyType, CanvasType canvasType)
    {
        var currencyAnimData = GetCurrencyData(currencyType);

        int animationSteps = currencyAnimData.GetAnimationImagesCount(addedCurrency);

        for (int i = 0; i < animationSteps; i++)
        {
            SpawnCurrencyIcon(clickPosition, currencyAnimData, canvasType);
            yield return _delayBetweenAnimations;
        }
    }

    private void SpawnCurrencyIcon(Vector2 clickPosition, CurrencyAnimData currencyAnimData, CanvasType canvasType)
    {
        var spawnedImage = GetCurrencyAnimationImageFromPool(clickPosition, currencyAnimData.sprite, canvasType);

        CurvedPathAnimation.Animate(spawnedImage.transform,
            currencyAnimData.animationDestination, _spawnCurrencyAnimationTime, spawnedImage.ReturnToPool);
    }

    private CurrencyAnimationImage GetCurrencyAnimationImageFromPool(Vector2 clickPosition, Sprite currencySprite,
        CanvasType canvasType)
    {
        var currencyAnimationImage = _currencyAnimationImagePrefab.GetPooledInstance<CurrencyAnimationImage>(canvasType);
        currencyAnimationImage.transform.position = clickPosition;
        currencyAnimationImage.SetSprite(currencySprite);
        // Stops any tween still running on a reused pooled transform so it cannot compete with the
        // new path animation.
        currencyAnimationImage.transform.DOKill();
        return currencyAnimationImage;
    }

    private CurrencyAnimData GetCurrencyData(CurrencyAnimType currencyType)
    {
        // Takes the first entry whose type matches; later duplicates are ignored, and an unmatched
        // type yields null.
        return _currencyAnimDataList.Where(s => s.typeOfAnimation == currencyType)
            .FirstOrDefault();
    }
}
