using UnityEngine;

/// <summary>
/// Put this script on the powerup clickable object to make it clickable
/// </summary>
public class PowerupClickable : MonoBehaviour
{
    private DefaultPowerup _powerup;

    private void Awake()
    {
        // The clickable sits on a child of the powerup object, so it needs a DefaultPowerup on its
        // parent.
        _powerup = transform.parent.GetComponent<DefaultPowerup>();
    }

    public void Click()
    {
        // Planes from the many-planes burst handle their own click and skip the event lookup by
        // name and id.
        if (_powerup is PlanePowerup && ((PlanePowerup) _powerup).isOneOfManyPlanes) {
            ((PlanePowerup) _powerup).OnClick();
        } else {
            EventManager.TriggerEvent("powerupClicked", _powerup.powerupName, _powerup.powerupId);
        }

        // Counts every click, whatever path was taken.
        Achievements.Instance.AddAmountToAchievement(1, AchievementType.PowerUp);
    }
}
