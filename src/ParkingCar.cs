/*
 * Drives one car along waypoints with DOTween and keeps its saved state in data, which the
 * read-only properties expose. SetNextWaypoint must come before Move, because Move tweens toward
 * targetWaypoint. When the tween completes, ArrivedToWaypoint does one of three things: it removes
 * the car at the away waypoint, parks it at a spot it is heading to, or marks it Ready and hands
 * it back to ParkingDriver for the next hop. Each new target also resets the car's facing sprite
 * and its sorting order, and both are written into data.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class ParkingCar : CarPartGraphics
{
    public GameObject circleParticleSystem;
    public ParticleSystemRenderer extraParticles;

    [HideInInspector]
    public ParkingCarData data = new ParkingCarData();
    [HideInInspector]
    public int id => data.id;
    [HideInInspector]
    public int typeId => data.typeId;
    [HideInInspector]
    public bool isMovingAway => data.isMovingAway;
    [HideInInspector]
    public ParkingCarState state => data.state;
    [HideInInspector]
    public float sellingTime => data.sellingTime;
    [HideInInspector]
    public long price => data.price;
    ParkingCarRotateDirection rotateDirection => data.rotateDirection;

    [HideInInspector]
    public Waypoint sourceWaypoint;
    [HideInInspector]
    public Waypoint targetWaypoint;
    [HideInInspector]
    public Waypoint parkingSpot;
    [HideInInspector]
    public bool soldToMerchant;

    const float additionalSpeedDuration = 2.5f;
    const float maxAdditionalSpeedMultiplier = 2;
    float additionalSpeedMultiplier = 1f;

    public float speed = 1.55555f;
    const int extraParticlesSortingOrder = 10;

    /// <summary>
    /// Jumps the multiplier to 2 and tweens it back to 1 over 2.5 s. Move reads the multiplier only
    /// when it starts a tween, so a tween that is already running keeps its speed.
    /// </summary>
    public void AdditionalSpeed()
    {
        additionalSpeedMultiplier = maxAdditionalSpeedMultiplier;
        DOTween.To(() => additionalSpeedMultiplier,
                      delegate (float multiplier) { additionalSpeedMultiplier = multiplier; },
                      1,
                      additionalSpeedDuration);
    }

    public void Move()
    {
        data.state = ParkingCarState.Moving;
        var targetPosition = targetWaypoint.transform.position;
        // SetSpeedBased makes the second argument units per second rather than a duration. For
        // example, 1.55555 × timeScale 1 × multiplier 2 gives about 3.11 units/s.
        transform.DOMove(targetPosition, speed * OfflineIncomeManager.timeScale * additionalSpeedMultiplier, false).SetSpeedBased(true).SetEase(Ease.Linear).OnComplete(ArrivedToWaypoint);
    }

    void ArrivedToWaypoint()
    {
        targetWaypoint.lastDateTimeCarWasHere = System.DateTime.UtcNow;

        // A parking spot reached while the car is moving away takes the last branch, so the car
        // keeps driving instead of parking again.
        if (targetWaypoint.IsAwayWaypoint())
        {
            Parking.Instance.RemoveCar(this);
        }
        else if (targetWaypoint.isParkingSpot && !isMovingAway)
        {
            sourceWaypoint = targetWaypoint;
            targetWaypoint = null;
            data.state = ParkingCarState.Parked;
            CarWasParked();
        }
        else
        {
            sourceWaypoint = targetWaypoint;
            targetWaypoint = null;
            data.state = ParkingCarState.Ready;
            ParkingDriver.Instance.MoveParkingCar(this);
        }
    }

    /// <summary>
    /// Once a car is parked, the next car goes on sale and the whole parking data is saved.
    /// </summary>
    void CarWasParked()
    {
        Parking.Instance.appearance.UpdateParkingIsFullLabel();
        CarSeller.Instance.StartSellingNextCar();
        Player.Instance.SaveParking(Parking.Instance.data);
        Tutorial.Instance.TryToShow(TutorialStep.CarParked);
    }

    internal void SetNextWaypoint(Waypoint nextWaypoint)
    {
        targetWaypoint = nextWaypoint;
        RotateCar(nextWaypoint.transform.position);
        UpdateSortingOrder();
    }

    void UpdateSortingOrder()
    {
        // After arrival targetWaypoint is null, so the parking spot's index is used. With
        // sortingIndex 3 the car gets order 13, above the particles at 9 and 10.
        int sortingIndex = (targetWaypoint ?? parkingSpot).sortingIndex;
        int newSortingOrder = extraParticlesSortingOrder + sortingIndex;
        spriteRenderer.sortingOrder = newSortingOrder;
        SetSortingOrdersForCircleParticlesAndExtraParticles();

        data.sortingOrder = newSortingOrder;
    }

    void RotateCar(Vector3 position)
    {
        var newRotateDirection = GetRotateDirection(position);

        // Returning early avoids reloading every car sprite from Resources when the facing has not
        // changed.
        if (rotateDirection == newRotateDirection) return;

        data.rotateDirection = newRotateDirection;
        UpdateSprite();
    }

    public void SetParkingSpot(Waypoint target)
    {
        parkingSpot = target;
        data.parkingSpotId = target.id;
    }
   
    public void UpdateSprite()
    {        
        Sprite[] carsSprites = Resources.LoadAll<Sprite>("Sprites/Cars");
        // Sprites come in pairs per type: the Up sprite, then the sprite for every other
        // direction. For example, typeId 3 facing Right uses index 7, and the same type facing Up
        // uses index 6.
        int spriteIndex = typeId * 2;
        if (rotateDirection != ParkingCarRotateDirection.Up)
        {
            spriteIndex += 1;
        }
            
        ChangeSprite(carsSprites[spriteIndex]);
        // Every direction except Right is mirrored.
        spriteRenderer.flipX = rotateDirection != ParkingCarRotateDirection.Right;
    }

    ParkingCarRotateDirection GetRotateDirection(Vector3 target)
    {
        // A car waiting to leave always faces Down, whatever the target is.
        if (state == ParkingCarState.WaitingToLeave)
        {
            return ParkingCarRotateDirection.Down;
        }
        else if (transform.position.x - target.x < 0)
        {
            if(transform.position.y - target.y > 0)
            {
                return ParkingCarRotateDirection.Right;
            }
            else
            {
                return ParkingCarRotateDirection.Up;
            }
        }
        else
        {
            return ParkingCarRotateDirection.Down;
        }
    }

    public bool IsReadyToMove()
    {
        return 
            state == ParkingCarState.JustCreated ||
            state == ParkingCarState.Ready ||
            state == ParkingCarState.WaitingToLeave;
    }

    /// <summary>
    /// ParkingDriver sorts by this value in descending order, comparing the boxed ints. A car
    /// moving away only gets 4 when its state is none of the three above.
    /// </summary>
    public object MovingPriority()
    {
        // car that has to leave, then car that wait at exit
        if (state == ParkingCarState.JustCreated) return 1;
        if (state == ParkingCarState.Ready) return 2;
        if (state == ParkingCarState.WaitingToLeave) return 3;
        if (isMovingAway) return 4;
        return 0;
    }

    public int GetParkingSpotNumber()
    {
        // -1 means no spot has been assigned yet.
        return parkingSpot == null ? -1 : parkingSpot.GetParkingSpotNumber();
    }
    public void SetSortingOrdersForCircleParticlesAndExtraParticles()
    {
        // The circle particles are fixed at 9 and the extra particles at 10, so both sit under the
        // car, whose order is 10 plus its waypoint index.
        circleParticleSystem.GetComponent<ParticleSystemRenderer>().sortingOrder = 9;
        extraParticles.sortingOrder = extraParticlesSortingOrder;
    }
}
