using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Local currency animation prefab (symbol) container object ( coin, crystal, etc. )
/// Making a separate class for the prefabs for variability ( adding ? )
/// </summary>
[RequireComponent(typeof(Image))]
public class CurrencyAnimationImage : PooledObject
{
    private Image _currencyImage;
    /// <summary>
    /// Cached on first use; RequireComponent guarantees an Image on this object, so GetComponent
    /// here finds one.
    /// </summary>
    public Image CurrencyImage
    {
        get
        {
            if (_currencyImage == null)
            {
                _currencyImage = GetComponent<Image>();
            }
            return _currencyImage;
        }
        private set { _currencyImage = value; }
    }

    public override void ResetObject()
    {
        base.ResetObject();
    }

    public void SetSprite(Sprite sprite)
    {
        CurrencyImage.sprite = sprite;
    }
}
