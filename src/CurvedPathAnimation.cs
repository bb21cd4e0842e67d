using DG.Tweening;
using UnityEngine;

/// <summary>
/// Flies a UI object to a destination, e.g. a coin to the money counter.
/// </summary>
public static class CurvedPathAnimation
{
    /// <summary>
    /// The target ends at the destination's position after delay plus time seconds, then
    /// onComplete runs. The tween belongs to the target, so DOKill on it stops the flight.
    /// </summary>
    public static Tween Animate(Transform target, Transform destination, float time, TweenCallback onComplete, float delay = 0f, Ease ease = Ease.InCubic)
    {
        return target.DOMove(destination.position, time).SetDelay(delay).SetEase(ease).OnComplete(onComplete);
    }
}
