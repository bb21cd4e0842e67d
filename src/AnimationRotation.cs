/*
 * Spins the object clockwise by 1.25 degrees each frame, so speed follows the frame rate.
 */
using UnityEngine;

public class AnimationRotation : MonoBehaviour
{
    void Update()
    {
        const float rotationSpeed = -1.25f;

        transform.localEulerAngles += new Vector3(0, 0, rotationSpeed);
    }
}
