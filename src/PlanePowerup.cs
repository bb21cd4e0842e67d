/*
 * A plane that flies straight across the screen instead of sitting at a fixed spot.
 * SetRandomPosition picks an entry edge, an end point on the far side, and a sprite flip and z
 * rotation that match the path. WaitToHide then moves the plane to that end point frame by frame.
 * A click pays money scaled by the current car's maximum price. When isOneOfManyPlanes is set, the
 * plane only hides itself and leaves PrepareNext to the group's controller.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;
public class PlanePowerup : DefaultPowerup
{
    public const int minBonusMultiplier = 2;
    public const int maxBonusMultiplier = 15;
    public const float chancesForNotSuperPlaneInManyPlanes = 0.75f;
    
    private const float _PLANE_SPEED = 5f;
    private const float _FAST_PLANE_SPEED = 10f;

    public bool isOneOfManyPlanes;
    
    [SerializeField] private int _bonusMultiplier;
    [SerializeField] private bool _isFastPlane;
    
    private Vector3 _targetPosition;
    private float _speed;

    private void Awake()
    {
        // Awake reads the serialized flag, so the name and speed follow the prefab setting: 10
        // units per second for the fast plane, 5 otherwise.
        powerupName = _isFastPlane ? "Fast plane" : "Plane";
        _speed = _isFastPlane ? _FAST_PLANE_SPEED : _PLANE_SPEED;
    }

    public void OnClick()
    {
        // Calls the payout directly rather than going through OnPowerupClick and its checks.
        OnActivateBonus();
    }

    
    protected override void OnActivateBonus()
    {
        long maxCarPrice = Singleton<Production>.Instance.currentlyManufacturedCar.MaxPrice();
        // Example: a maximum price of 1000, a multiplier of 5 and a combo of 1.5 give 7500.
        // Convert.ToInt64 rounds any fractional product to the nearest whole number.
        long bonus = Convert.ToInt64(maxCarPrice * _bonusMultiplier * Singleton<Combo>.Instance.GetMultiplier());
        
        if (_isFastPlane)
        {//superPlane bonus
            // Fast planes scale the payout again by the SuperPlaneMoney upgrade value.
            bonus = Convert.ToInt64(bonus * Singleton<QuickUpgrades>.Instance.GetUpgrade(QuickUpgradeType.SuperPlaneMoney, false, false));
        }
        
        Player.AddMoney(bonus, 0f);
        Singleton<EarningsAnimatorManager>.Instance.PlayCurrencyEarnAnimation(bonus, 
                                                                              PositionsConverter.GetMousePosition(), 
                                                                              CurrencyAnimType.Money, 
                                                                              CanvasType.BelowUI);

        //for a one of many planes we need to wait for all of them disappear, so will call the Prepare next from the PowerupsController
        if (!isOneOfManyPlanes)
        {
            PrepareNext();
        }
        else
        {
            Hide();
        }
        
        Singleton<Sounds>.Instance.PlaySound(SoundName.PowerUp);
    }

    protected override System.Collections.IEnumerator WaitToHide()
    {
        // MoveTowards lands exactly on the target without overshooting, so this equality test ends
        // the loop. The path is at least 22 units, so a crossing takes at least 4.4 s at speed 5
        // and 2.2 s at speed 10.
        while (transform.position != _targetPosition)
        {
            transform.position = Vector3.MoveTowards(transform.position, _targetPosition, _speed * Time.deltaTime);
            
            yield return null;
        }
        Hide();

        if (!isOneOfManyPlanes)
        {
            PrepareNext();
        }
    }

    protected override void SetRandomPosition()
    {

        // Range(1, 4) yields 1, 2 or 3, and 1 is mapped to 0, so the left, right and bottom edges
        // each come up a third of the time.
        int side = UnityEngine.Random.Range(1, 4);
        side = side == 1 ? 0 : side;
        //left = 0; up = 1; right = 2; down = 3
        float xStart = -11f;
        float xEnd = 11f;
        float yStart = -8f;
        float yEnd = 7f;

        float startPositionX, startPositionY, endPositionX, endPositionY;
        
        if (side == 0)
        {//left
            startPositionX = xStart;
            startPositionY = UnityEngine.Random.Range(yStart, yEnd);
            endPositionX = xEnd;
            
            // lerp is the start's fraction of the way down from the top. For example, y = -5 gives
            // 12 / 15 = 0.8, so a start in the lower half gets an end in the upper half and the
            // plane crosses the middle.
            float lerp = (yEnd - startPositionY) / (yEnd - yStart);
            if (lerp >= 0.5)
            {
                endPositionY = UnityEngine.Random.Range(0f, yEnd);
            }
            else
            {
                endPositionY = UnityEngine.Random.Range(yStart, 0f);
            }
            
            // The flip helpers read the SpriteRenderer of powerupAnimation, so LoadAnimation must
            // run first, as Show does.
            ResetFlip();
            RotateHorizontally(startPositionY, endPositionY);
        }
        
        else if (side == 1)
        {//up
            startPositionX = UnityEngine.Random.Range(xStart, xEnd);
            startPositionY = yEnd;
            endPositionY = yStart;
            
            float lerp = (xEnd - startPositionX) / (xEnd - xStart);
            if (lerp >= 0.5)
            {
                endPositionX = UnityEngine.Random.Range(0f, xEnd);
            }
            else
            {
                endPositionX = UnityEngine.Random.Range(xStart, 0f);
            }
            
        }
        
        else if (side == 2)
        {//right
            startPositionX = xEnd;
            startPositionY = UnityEngine.Random.Range(yStart, yEnd);
            endPositionX = xStart;
            
            float lerp = (yEnd - startPositionY) / (yEnd - yStart);
            if (lerp >= 0.5)
            {
                endPositionY = UnityEngine.Random.Range(0f, yEnd);
            }
            else
            {
                endPositionY = UnityEngine.Random.Range(yStart, 0f);
            }
            
            // From the right edge the sprite is mirrored on x and the rotation uses the
            // moving-left case.
            FlipHorizontally();
            RotateHorizontally(startPositionY, endPositionY, true); 
        }
        
        else
        {//down
            startPositionX = UnityEngine.Random.Range(xStart, xEnd);
            startPositionY = yStart;
            endPositionY = yEnd;
            
            // lerp is at least 0.5 when x is at most 0. A plane starting in the left half then
            // heads into the right half unflipped; otherwise it heads left and is flipped.
            float lerp = (xEnd - startPositionX) / (xEnd - xStart);
            if (lerp >= 0.5)
            {
                endPositionX = UnityEngine.Random.Range(0f, xEnd);
                ResetFlip();
            }
            else
            {
                endPositionX = UnityEngine.Random.Range(xStart, 0f);
                FlipHorizontally();
            }
            
            // Called with the default movingDown of false.
            RotateVertically(startPositionX, endPositionX);
        }

        transform.position = new Vector3(startPositionX, startPositionY);
        _targetPosition = new Vector3(endPositionX, endPositionY);
    }


    private void RotateHorizontally(float startY, float targetY, bool movingLeft = false)
    {
        // Adds or subtracts the path's slope, measured over the full 22-unit width, to a base of
        // -40 degrees for rightward flight or 40 for leftward flight.
        bool isMovingUp = targetY >= startY;
        
        float xStart = -11f;
        float xEnd = 11f;
        
        //default angle for moving down or up
        float defaultAngle = movingLeft ? 40 : -40;
        //can be maximum 90 something degrees; can be minimum positive 40 or so degrees and negative 40 or so degrees depending on direction 
        int angleMultiplier;
        
        //moving left, going up
        if (movingLeft && isMovingUp)
        {
            angleMultiplier = -1;
        }
        
        //moving left, going down
        else if (movingLeft)
        {
            angleMultiplier = 1;
        }
        
        //not moving left, going up
        else if (isMovingUp)
        {
            angleMultiplier = 1;
        }
        
        //not moving left, going down
        else
        {
            angleMultiplier = -1;
        }

        var euler = transform.eulerAngles;
        // Example, moving right from y -5 to 5: atan(10 / 22) is about 24.4 degrees, so z = -40 +
        // 24.4 = -15.6.
        double angle = defaultAngle + angleMultiplier * Math.Atan2(Math.Abs(targetY - startY), Math.Abs(xEnd - xStart)) * 180 / Math.PI;
        euler.z = (float)angle;
        transform.rotation = Quaternion.Euler(euler);
    }


    
    private void RotateVertically(float startX, float targetX, bool movingDown = false)
    {
        //moving to the side
        bool isMovingRight = targetX >= startX;
        
        float yStart = -8f;
        float yEnd = 7f;
        
        //default angle for moving down or up
        float defaultAngle = isMovingRight ? -46 : 46;
        //can be maximum 90 something degrees; can be minimum positive 40 or so degrees and negative 40 or so degrees
        int angleMultiplier;
        
        //moving right, going down
        if (isMovingRight && movingDown)
        {
            angleMultiplier = -1;
        }
        //moving right, going up
        else if (isMovingRight)
        {
            angleMultiplier = 1;
        }
        //not moving right, going down
        else if (movingDown)
        {
            angleMultiplier = 1;
        }
        //not moving right, going up
        else
        {
            angleMultiplier = -1;
        }

        var euler = transform.eulerAngles;
        // The rise is the full 15-unit height over the horizontal travel. From x -5 to 5, atan(15
        // / 10) is about 56.3 degrees, so z = -46 + 56.3 = 10.3.
        double angle = defaultAngle + angleMultiplier * Math.Atan2(Math.Abs(yEnd - yStart), Math.Abs(targetX - startX)) * 180 / Math.PI;
        euler.z = (float)angle;
        transform.rotation = Quaternion.Euler(euler);
    }

    #region flip

    private void ResetFlip()
    {
        SpriteRenderer sprite = powerupAnimation.GetComponent<SpriteRenderer>();
        sprite.flipX = false;
        sprite.flipY = false;
    }
    
    private void FlipHorizontally()
    {
        //looking at default image right === looking left, moving left
        SpriteRenderer sprite = powerupAnimation.GetComponent<SpriteRenderer>();
        sprite.flipX = true;
        sprite.flipY = false;
    }
    #endregion
}
