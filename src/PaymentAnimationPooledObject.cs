using TMPro;
using UnityEngine;

/// <summary>
/// Local payment animation prefab container object ( used when purchasing something )
/// Making a separate class for the prefabs for variability ( adding ? )
/// </summary>
public class PaymentAnimationPooledObject : PooledObject
{
    private TextMeshProUGUI _text;
    public TextMeshProUGUI Text
    {
        get
        {
            if (_text == null)
            {
                // Searches this object and its children, so the label may sit on a child; the
                // first TextMeshProUGUI found gets the text and color.
                _text = GetComponentInChildren<TextMeshProUGUI>();
            }
            return _text;
        }
        private set { _text = value; }
    }

    public override void ResetObject()
    {
        base.ResetObject();
    }

    public void SetText(string text, Color color)
    {
        Text.text = text;
        Text.color = color;
    }
}
