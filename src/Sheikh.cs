using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Walks a path of points back and forth forever, sometimes stopping near the start to wave or
/// idle.
/// </summary>
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(SpriteRenderer))]
public class Sheikh : Singleton<Sheikh>
{
    /// <summary>
    /// Points where should sheikh go
    /// </summary>
    public Transform[] path;

    /// <summary>
    /// Animator bool names are built as "walk &lt;back|front&gt; &lt;left|right&gt;", for example
    /// "walk back left".
    /// </summary>
    private string walkAnimation = "walk";
    /// <summary>
    /// Walk speed of sheikh (distance/time)
    /// </summary>
    private float walkSpeed = .45f;

    /// <summary>
    /// The higher the value, the more likely a sheikh will pause by making an animation.
    /// </summary>
    private float chanceOfWaveAnimation = .7f;

    /// <summary>
    /// The higher the value, the more likely the sheikh will pause making an animation.
    /// </summary>
    private float chanceOfWaveOrIdleAnimation = .9f;

    /// <summary>
    /// When the sheikh pauses, this determines the delay for making the animation.
    /// </summary>
    private float minDelayForWaveOrStopAnimation = 2f;
    /// <summary>
    /// Delays are picked at random between min and max, in seconds.
    /// </summary>
    private float maxDelayForWaveOrStopAnimation = 5.5f;

    /// <summary>
    /// How long does the wave animation last.
    /// </summary>
    private float waveAnimationTime = 2.8f;

    /// <summary>
    /// How long does the idle animation last.
    /// </summary>
    private float minIdleAnimationTime = 2.8f;
    /// <summary>
    /// An idle lasts minIdle plus a random value up to maxIdle, so 2.8 to 7.0 seconds, not 2.8 to
    /// 4.2.
    /// </summary>
    private float maxIdleAnimationTime = 4.2f;


    /// <summary>
    /// Animation backreference
    /// </summary>
    private Animator sheikhAnimator;


    private int pathStep;

    private string directionBackFront;
    private string directionLeftRight;

    private bool walkingBackwards;


    /// <summary>
    /// Animate sheikh walking a set path
    /// </summary>
    public void Walk()
    {
        // The animation prefab is created lazily on the first walk; IsVisible relies on this.
        if (sheikhAnimator == null)
        {
            GameObject sheikh = Instantiate(Resources.Load("Animations/Sheikh animation"), transform) as GameObject;
            sheikhAnimator = sheikh.GetComponent<Animator>();
        }
        // Clears the previous walk state before a new direction is set; on the first call the
        // directions are still null.
        sheikhAnimator.SetBool(walkAnimation + " " + directionBackFront + " " + directionLeftRight, false);


        if (pathStep < path.Length)
        {
            // The move is started first, but direction is read from the current position before
            // the tween advances, so it matches this leg.
            transform.DOMove(path[pathStep].position, walkSpeed).SetSpeedBased().SetEase(Ease.Linear).OnComplete(Walk);

            directionBackFront = (gameObject.transform.position.y < path[pathStep].position.y) ? "back" : "front";
            directionLeftRight = (gameObject.transform.position.x > path[pathStep].position.x) ? "left" : "right";
            sheikhAnimator.SetBool(walkAnimation + " " + directionBackFront + " " + directionLeftRight, true);

            pathStep++;

            // A pause is considered only on the first leg of a forward pass: 90% chance to pause,
            // then 70% of those are waves.
            if (pathStep == 1 && !walkingBackwards && Random.Range(0f, 1f) < chanceOfWaveOrIdleAnimation)
            {
                StartCoroutine(WaveOrStop(Random.Range(minDelayForWaveOrStopAnimation, maxDelayForWaveOrStopAnimation), Random.Range(0f, 1f) < chanceOfWaveAnimation));
            }
        }
        else
        {
            // At the end the path is reversed and walked again, so the last point becomes the
            // first target.
            path = path.Reverse().ToArray();

            pathStep = 0;
            walkingBackwards = !walkingBackwards;

            Walk();
        }
    }


    /// <summary>
    /// DOPause freezes the tween mid-leg; ResumeWalking continues it and restores the saved walk
    /// bool.
    /// </summary>
    private IEnumerator WaveOrStop(float delay, bool wave)
    {
        yield return new WaitForSeconds(delay);

        string lastAnimation = walkAnimation + " " + directionBackFront + " " + directionLeftRight;
        sheikhAnimator.SetBool(lastAnimation, false);
        transform.DOPause();
        string currentAnimation = wave ? "hey" : "idle";
        sheikhAnimator.SetBool(currentAnimation, true);

        // The ternary binds first: a wave lasts 2.8 s, otherwise 2.8 plus a random 0 to 4.2 s.
        StartCoroutine(ResumeWalking(wave ? waveAnimationTime : minIdleAnimationTime + Random.Range(0f, maxIdleAnimationTime), currentAnimation, lastAnimation));
    }


    private IEnumerator ResumeWalking(float delay, string currentAnimation, string lastAnimation)
    {
        yield return new WaitForSeconds(delay);

        sheikhAnimator.SetBool(currentAnimation, false);
        sheikhAnimator.SetBool(lastAnimation, true);
        transform.DOPlay();
    }


    public bool IsVisible()
    {
        return sheikhAnimator != null;
    }
}
