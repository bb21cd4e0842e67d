/*
 * Animates a forklift delivering a box to the storehouse with DOTween. TryToDrive starts a single
 * trip and is ignored while one is running. On arrival the carried box is swapped for a separate
 * left box, which sinks slightly while the forklift reverses. The trip ends by restoring the
 * carried box and clearing isDriving. The trip's end point moves with the storehouse level, and
 * the left box keeps its original offset from that end point.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class Forklift : Singleton<Forklift>
{
    public GameObject boxcarriedByForklift, leftBox;
    public GameObject routeEnd;
    public GameObject routeEndStorehouseLevelLowerThan20;
    public GameObject routeEndStorehouseLevelLowerThan40;
    public GameObject routeEndStorehouseGreaterEqual40;
    private Vector3 routeStart;
    private Vector3 leftBoxStartPosition;
    private Vector3 leftBoxEndPosition;
    /// <summary>
    /// Offset captured once in Start from the scene layout, so the left box can be placed relative
    /// to whichever route end is chosen.
    /// </summary>
    private Vector3 distanceBetweenLeftBoxAndRouteEnd;
    private bool isDriving;

    /// <summary>
    /// Used with SetSpeedBased, so this is units per second, not a duration.
    /// </summary>
    private float speed = 0.85f;
    private Vector3 leftBoxLowerVector = new Vector3(0f, 0.03125f, 0f);
    private float lowerBoxSpeed = 0.05f; 

    private void Start()
    {
        routeStart = transform.position;
        leftBoxStartPosition = leftBox.transform.position;
        leftBoxEndPosition = leftBoxStartPosition - leftBoxLowerVector;
        // Must be measured before UpdateRouteEndAndLeftBoxPosition moves routeEnd, because that
        // method rebuilds the box positions from this offset.
        distanceBetweenLeftBoxAndRouteEnd = leftBoxStartPosition - routeEnd.transform.position;
        UpdateRouteEndAndLeftBoxPosition();
    }

    private void DriveForward()
    {
        isDriving = true;
        transform.DOMove(routeEnd.transform.position, speed).SetSpeedBased().SetEase(Ease.OutCubic).OnComplete(ReachedStorehouse);
    }

    private void ReachedStorehouse()
    {
        LeaveBox();
        LowerBox();
    }

    /// <summary>
    /// Lowering takes 0.03125 / 0.05 = 0.625 s, but reversing starts after 0.4 s, so the box is
    /// still sinking as the forklift pulls away.
    /// </summary>
    private void LowerBox()
    {
        // Resetting to the start position first means every trip lowers the box from the same
        // height.
        leftBox.transform.position = leftBoxStartPosition;
        leftBox.transform.DOMove(leftBoxEndPosition, lowerBoxSpeed).SetSpeedBased().SetEase(Ease.Linear);

        float delay = 0.4f;
        StartCoroutine(DriveBackward(delay));
    }

    private IEnumerator DriveBackward(float delay)
    {
        yield return new WaitForSeconds(delay);
        transform.DOMove(routeStart, speed).SetSpeedBased().SetEase(Ease.InCubic).OnComplete(HideCarriedBox);
    }

    private void LeaveBox()
    {
        boxcarriedByForklift.SetActive(false);
        leftBox.SetActive(true);
    }

    private void HideCarriedBox()
    {
        // Clearing the flag here, at the very end of the return trip, is what lets TryToDrive
        // start the next trip.
        isDriving = false;
        leftBox.SetActive(false);
        boxcarriedByForklift.SetActive(true);
    }

    public void TryToDrive()
    {
        if (!isDriving)
        {
            DriveForward();
        }
    }

    /// <summary>
    /// Chooses the route end from the storehouse level plus one. Level 18 gives 19 &lt; 20, so the
    /// first end point is used; level 19 gives 20, so the second is used; level 39 and above use
    /// the third. The left box positions are then recomputed from the stored offset.
    /// </summary>
    public void UpdateRouteEndAndLeftBoxPosition()
    {
        if (Singleton<Storehouse>.Instance.level + 1 < 20)
        {
            routeEnd.transform.position = routeEndStorehouseLevelLowerThan20.transform.position;
        }
        else if (Singleton<Storehouse>.Instance.level + 1 < 40)
        {
            routeEnd.transform.position = routeEndStorehouseLevelLowerThan40.transform.position;
        }
        else
        {
            routeEnd.transform.position = routeEndStorehouseGreaterEqual40.transform.position;
        }
        leftBoxStartPosition = routeEnd.transform.position + distanceBetweenLeftBoxAndRouteEnd;
        leftBoxEndPosition = leftBoxStartPosition - leftBoxLowerVector;
    }
}
