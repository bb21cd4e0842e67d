/*
 * Puts a worker prefab under this transform and drives its Animator bool named by animationName.
 * When that name is "body", a car body animation is also spawned while the worker is working.
 * ShowWorker must run before StartWorkingAnimation, which uses workerAnimator directly. The
 * learning coroutines instead wait frame by frame until the animator exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorkerAnimation : MonoBehaviour
{
    public bool flipX;
    public string animationName;
    private bool isCarBodyAnimation;
    private GameObject workerAnimation;
    private Animator workerAnimator;
    private GameObject carBodyAnimation;
    private string learnAnimation = "learn";

    private void Start()
    {
        isCarBodyAnimation = animationName == "body";
    }

    public void ShowWorker()
    {
        // Repeated calls keep a single worker instance.
        if (workerAnimation != null)
        {
            return;
        }

        workerAnimation = (GameObject)Instantiate(Resources.Load("Animations/Worker animation"), transform);
        workerAnimation.GetComponent<SpriteRenderer>().flipX = flipX;
        workerAnimator = workerAnimation.GetComponent<Animator>();
    }

    public void HideWorker()
    {
        Destroy(workerAnimation);
        workerAnimation = null;

        if (isCarBodyAnimation)
        {
            Destroy(carBodyAnimation);
            carBodyAnimation = null;
        }
    }

    public void StartWorkingAnimation()
    {
        workerAnimator.SetBool(animationName, true);

        // Only one car body instance is created while its field is set.
        if (isCarBodyAnimation && carBodyAnimation == null)
        {
            carBodyAnimation = (GameObject)Instantiate(Resources.Load("Animations/Car body"), transform);
        }
    }

    public void StopWorkingAnimation()
    {
        if (workerAnimator != null)
        {
            workerAnimator.SetBool(animationName, false);
        }

        // Unity's bool conversion is false for a field that is unset or whose object has been
        // destroyed.
        if (carBodyAnimation)
        {
            Destroy(carBodyAnimation);
        }
    }

    public IEnumerator StartLearningAnimation()
    {
        while (workerAnimator == null)
        {
            yield return null;
        }

        // Learning replaces working: the work bool is cleared before the learn bool is set.
        StopWorkingAnimation();
        workerAnimator.SetBool(learnAnimation, true);
    }

    public IEnumerator StopLearningAnimation()
    {
        while (workerAnimator == null)
        {
            yield return null;
        }

        workerAnimator.SetBool(learnAnimation, false);
    }
}
