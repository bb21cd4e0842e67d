/*
 * Holds inspector-set settings for one currency's flying-icon animation and turns an earned amount
 * into how many icons to spawn.
 */
using System;
using UnityEngine;

[Serializable]
public class CurrencyAnimData
{
    public CurrencyAnimType typeOfAnimation;
    public Sprite sprite;
    public Transform animationDestination;
    public int currencyPerStep;
    public bool hasConstantCurrencyPerStepAmount;
    public int maxCurrencyImages;
    private const int MAX_CURRENCY_ANIMATION_AMOUNT = 1000000;

    public int GetAnimationImagesCount(long currencyToAnimate)
    {
        // In constant mode the amount is ignored, and Unity's integer Random.Range picks a count
        // from currencyPerStep up to, but not including, maxCurrencyImages.
        if (hasConstantCurrencyPerStepAmount)
            return UnityEngine.Random.Range(currencyPerStep, maxCurrencyImages);

        currencyToAnimate = Math.Min(currencyToAnimate, MAX_CURRENCY_ANIMATION_AMOUNT);

        var animationStepsCount = 0;
        var amountToRemove = currencyPerStep;

        // Each step removes twice the previous chunk: with 10 per step, 100 earned takes 10, 20,
        // 40, 80, giving 4 icons; zero or negative amounts give none.
        while (currencyToAnimate > 0)
        {
            currencyToAnimate -= amountToRemove;
            amountToRemove *= 2;
            animationStepsCount++;

            if (animationStepsCount == maxCurrencyImages)
                return maxCurrencyImages;
        }

        return animationStepsCount;
    }
}
