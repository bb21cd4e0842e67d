/*
 * Shows a pooled floating amount text at the mouse position: red when an amount was subtracted and
 * green when it was added. DoNotShowNextAnimation suppresses exactly the next Show call and
 * nothing after it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PaymentAnimation : Singleton<PaymentAnimation>
{
	[SerializeField] PaymentAnimationPooledObject _paymentAnimationPrefab;
	Color amountSubstractedColor = Color.red;
	Color amountAddedColor = Color.green;

	bool doNotShowAnimation;

	public void DoNotShowNextAnimation()
	{
		doNotShowAnimation = true;
	}

	public void Show(long amount, string sprite, bool amountWasSubstracted, float yPosOffset = 0)
	{
		// The flag is one-shot: it is cleared as soon as it swallows a call.
		if (doNotShowAnimation)
		{
			doNotShowAnimation = false;
			return;
		}

		var pooledItem = _paymentAnimationPrefab.GetPooledInstance<PaymentAnimationPooledObject>(CanvasType.AboveUI);
            
		Vector3 mousePosition = PositionsConverter.GetMousePosition();
		mousePosition.y += yPosOffset;
		pooledItem.transform.position = mousePosition;

		var color = amountWasSubstracted ? amountSubstractedColor : amountAddedColor;
		var textString = DisplayedAmount.GetDisplayedAmount(amount) + sprite;
		pooledItem.SetText(textString, color);
	}

}
