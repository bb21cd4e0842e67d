/*
 * Holds one subassembly at the quality control stand until the parking has room, then sends it on
 * and lets the last production stand continue. StartWork stores the car and starts FinishWork,
 * which checks CarCantDriveAway once per second.
 */
using UnityEngine;
using System.Collections;

public class QualityControlStand : Singleton<QualityControlStand>
{
    private Subassembly subassembly;
    private float frequencyOfCheckingWhetherCarCanDriveAway = 1f;


    public void StartWork(Subassembly car)
    {
        subassembly = car;

        StartCoroutine(FinishWork());
    }

    public IEnumerator FinishWork()
    {
        // When no car is held, the wait is skipped and only the last stand is checked.
        if (subassembly != null)
        {
            while (CarCantDriveAway())
            {
                yield return new WaitForSeconds(frequencyOfCheckingWhetherCarCanDriveAway);
            }

            subassembly.MoveToNextWaypoint(false);

            subassembly = null;
        }

        // The last entry in the stands list; this stand is empty by this point, so the last stand
        // may hand over its subassembly.
        Stand fifthStand = ProductionController.Instance.stands[ProductionController.Instance.stands.Count - 1];
        if (fifthStand.SubassemblyCanBeMoved())
        {
            fifthStand.ContinueWorkOfProductionLine();
        }
    }

    public bool IsEmpty()
    {
        return subassembly == null;
    }

    public bool CarCantDriveAway()
    {
        return Parking.Instance.upgradingInProgress || !Parking.Instance.HasFreeParkingSpots();
    }
}
