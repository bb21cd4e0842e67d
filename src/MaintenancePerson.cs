/*
 * Moves a single on-screen worker along waypoint paths between the office and numbered stands,
 * repairs stands, and walks a looping office route when nothing needs repair. TryToReplaceWorker
 * or AssignWorker shows the figure, then asks ProductionController for a stand needing repair or
 * starts the office walk. Move picks a waypoint list from pathContainers, and Walk tweens one
 * point per call, chaining itself through the tween's completion callback. At the end of a path
 * the figure loops the office walk, starts a repair coroutine at a stand, or looks for the next
 * stand. The flags isPresent, isWalkingToOrFromStand, isWalkingInOffice and isRepairing decide
 * which requests are accepted, and Show must run first because it creates the animator that Move
 * and Walk use.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class MaintenancePerson : Singleton<MaintenancePerson>
{
    /// <summary>
    /// Each child transform of a container is a waypoint, and a container is chosen when its name
    /// contains both location strings, such as "Office" and "Stand 2".
    /// </summary>
    public List<GameObject> pathContainers;
    /// <summary>
    /// Points looped during the office walk; the figure appears at the last one when shown.
    /// </summary>
    public List<GameObject> officePath;
    public float walkSpeed = 0.75f;
    /// <summary>
    /// Seconds between Repair calls at normal speed, divided by the time scale.
    /// </summary>
    public float repairFrequency = 2;

    Animator maintenancePersonAnimator;
    bool isPresent;
    bool isWalkingToOrFromStand;
    bool isWalkingInOffice;
    bool isRepairing;
    /// <summary>
    /// Index of the next waypoint in selectedPath.
    /// </summary>
    int pathStep;
    string directionBackFront;
    string directionLeftRight;
    const string walkAnimation = "walk";
    const string workAnimation = "work";
    const string office = "Office";
    /// <summary>
    /// Holds "Office" or "Stand N"; GetStandNumber parses the number from the stand form.
    /// </summary>
    string currentLocation;
    string target;

    List<Vector3> selectedPath;

    void Start() {
        currentLocation = office;
    }

    /// <summary>
    /// Ignored while a trip to or from a stand is under way, so that trip is not cut short.
    /// </summary>
    public void Return() {
        if (isWalkingToOrFromStand == false) {
            Move(office);
        }
    }

    public void MoveToStand(int standNumber) {
        Move($"Stand {standNumber}");
    }

    void Move(string location) {
        target = location;
        isWalkingToOrFromStand = true;
        maintenancePersonAnimator.SetBool(workAnimation, false);
        SelectPath();
        Walk();
    }

    void SelectPath() {
        ClearSelectedPath();

        foreach (var pathContainer in pathContainers) {
            // If no container matches, selectedPath stays empty and Walk treats the trip as
            // already finished, setting currentLocation to the target at once.
            if (pathContainer.name.Contains(currentLocation) && pathContainer.name.Contains(target)) {
                foreach (Transform pathPoint in pathContainer.transform) {
                    selectedPath.Add(pathPoint.transform.position);
                }
                // Paths run from the office to a stand or from the higher-numbered stand to the
                // lower, so they are reversed when heading to the office or from a lower stand to a
                // higher one.
                bool reverse = target == office || (currentLocation.Equals(office) == false && GoesToStandWithHigherNumber());
                if (reverse) { selectedPath.Reverse(); }
                break;
            }
        }
    }

    /// <summary>
    /// For example, going from "Stand 1" to "Stand 3" compares 1 &lt; 3 and returns true, so the
    /// stored path is reversed.
    /// </summary>
    bool GoesToStandWithHigherNumber() {
        int currentStandNumber = GetStandNumber(currentLocation);
        int destinationStandNumber = GetStandNumber(target);
        if (currentStandNumber < destinationStandNumber) {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Takes the second space-separated token, so "Stand 3" gives 3; "Office" has no second token
    /// and must not be passed.
    /// </summary>
    int GetStandNumber(string stand) {
        return System.Convert.ToInt32(stand.Split(new char[] {' '}, System.StringSplitOptions.RemoveEmptyEntries)[1]);
    }

    /// <summary>
    /// Resets the step and kills tweens on this transform so the completion callback of an
    /// unfinished move does not continue the old path.
    /// </summary>
    void ClearSelectedPath() {
        if (selectedPath == null) {
            selectedPath = new List<Vector3>();
        } else {
            selectedPath.Clear();
        }
        pathStep = 0;
        transform.DOKill();
    }

    /// <summary>
    /// An unhired worker is hidden; a hired one is shown and started only if not already present;
    /// otherwise nothing changes.
    /// </summary>
    public void TryToReplaceWorker() {
        if (Singleton<HumanResources>.Instance.MaintenancePersonIsHired() == false) {
            NoWorker();
        } else if (isPresent == false) {
            AssignWorker();
        }
    }

    public void AssignWorker() {
        Show();
        TryToStartWorkOfMaintenancePerson();        
    }

    public void TryToStartWorkOfMaintenancePerson() {
        Stand standWhichRequiresMaintenance = Singleton<ProductionController>.Instance.GetStandWhichRequiresRepair();
        if (standWhichRequiresMaintenance != null) {
            MoveToStand(standWhichRequiresMaintenance.number);
        } else {
            WalkInOffice();
        }
    }

    void Show() {
        if (isPresent == false) {
            isPresent = true;
            isRepairing = false;
            currentLocation = office;
            // The loaded prefab is parented to this object, and its Animator drives the walk and
            // work states; Hide destroys this instance.
            var maintenancePersonAnimation = Instantiate(Resources.Load("Animations/Maintenance person animation"), transform);
            gameObject.transform.position = officePath.Last().transform.position;
            maintenancePersonAnimator = ((GameObject)maintenancePersonAnimation).GetComponent<Animator>();
        }
    }

    /// <summary>
    /// Clearing isPresent makes Walk return at once and ends the repair loop without calling
    /// RepairCompleted; Show resets isRepairing later.
    /// </summary>
    public void NoWorker() {
        if (isPresent) { Hide(); }
        isPresent = false;
        isWalkingToOrFromStand = false;
        isWalkingInOffice = false;
    }

    void Hide() {
        Destroy(maintenancePersonAnimator.gameObject);
    }

    public void WalkInOffice() {
        ClearSelectedPath();
        foreach (var point in officePath) {
            selectedPath.Add(point.transform.position);
        }
        isWalkingInOffice = true;
        Walk();
    }

    /// <summary>
    /// Each call moves to one waypoint: it turns off the previous direction bool, starts a
    /// speed-based tween at walkSpeed times the time scale, and picks the new direction. For
    /// example, at (0,0) heading to (-1,2), y is lower so "back" and x is greater so "left", giving
    /// "walk back left".
    /// </summary>
    public void Walk() {
        if (isPresent == false) { return; }

        maintenancePersonAnimator.SetBool(walkAnimation + " " + directionBackFront + " " + directionLeftRight, false);

        if (pathStep < selectedPath.Count) {
            transform.DOMove(selectedPath[pathStep], walkSpeed * OfflineIncomeManager.timeScale).SetSpeedBased(true).SetEase(Ease.Linear).OnComplete(Walk);

            directionBackFront = gameObject.transform.position.y < selectedPath[pathStep].y ? "back" : "front";
            directionLeftRight = gameObject.transform.position.x > selectedPath[pathStep].x ? "left" : "right";
            maintenancePersonAnimator.SetBool(walkAnimation + " " + directionBackFront + " " + directionLeftRight, true);

            pathStep += 1;
        } else {
            isWalkingToOrFromStand = false;
            if (isWalkingInOffice) {
                // The office walk loops forever by resetting the step. TryToMoveToStand, or the
                // worker leaving, clears isWalkingInOffice to break out.
                pathStep = 0;
                Walk();
            } else {
                // Reached only at the end of a stand or office trip, so the location is updated
                // before deciding what to do next.
                currentLocation = target;
                if (target != office) {
                    StartRepair();
                } else {
                    CheckWhetherOtherStandShouldBeRepaired();
                }
            }
        }
    }

    void StartRepair() {
        maintenancePersonAnimator.SetBool(workAnimation, true);
        int standNumber = GetStandNumber(target);
        Stand standToRepair = Singleton<ProductionController>.Instance.GetStand(standNumber);
        StartCoroutine(RepairStand(standToRepair));
    }

    /// <summary>
    /// Repairs once per interval for as long as the stand reports it will soon need maintenance;
    /// with repairFrequency 2 and time scale 4 it repairs every 0.5 seconds.
    /// </summary>
    IEnumerator RepairStand(Stand stand) {
        isRepairing = true;
        while (isPresent && stand.StandWillSoonRequireMaintenance()) {
            yield return new WaitForSeconds(repairFrequency / OfflineIncomeManager.timeScale);
            stand.Repair();
        }
        if (isPresent) {
            RepairCompleted();
        }
    }

    void RepairCompleted() {
        isRepairing = false;
        CheckWhetherOtherStandShouldBeRepaired();
    }

    /// <summary>
    /// After a repair, or on arriving at the office, the figure goes to the next stand needing
    /// repair, otherwise back to or around the office.
    /// </summary>
    void CheckWhetherOtherStandShouldBeRepaired() {
        Stand standWhichRequiresRepair = Singleton<ProductionController>.Instance.GetStandWhichRequiresRepair();

        if (standWhichRequiresRepair == null) {
            if (currentLocation == office) {
                WalkInOffice();
            } else {
                Return();
            }
        } else {
            MoveToStand(standWhichRequiresRepair.number);
        }
    }

    /// <summary>
    /// Accepted only while present, not on a stand trip and not repairing; an office walk is
    /// interrupted.
    /// </summary>
    public void TryToMoveToStand(Stand stand) {
        if (isPresent && isWalkingToOrFromStand == false && isRepairing == false) {
            isWalkingInOffice = false;
            MoveToStand(stand.number);
        }
    }

}
