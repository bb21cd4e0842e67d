/*
 * Turns the object to a random Z angle between 0 and 360 degrees when it starts.
 */
using UnityEngine;

public class StartingRotation : MonoBehaviour
{
    void Start()
    {
        transform.localEulerAngles = new Vector3(0, 0, Random.Range(0f, 360f));
    }
}
