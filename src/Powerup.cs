/*
 * Abstract base that fixes the powerup lifecycle hooks and the shared data: name and id, display
 * time, the random wait range, the loaded animation instance, candidate positions and two
 * coroutine handles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public abstract class Powerup : MonoBehaviour
{
    [HideInInspector] public string powerupName;
    public string powerupId;
    
    /// <summary>
    /// DefaultPowerup passes these to WaitForSeconds, so they are whole seconds.
    /// </summary>
    [SerializeField] protected int displayDuration;
    [SerializeField] protected int frequencyMin;
    [SerializeField] protected int frequencyMax;

    protected GameObject powerupAnimation;
    /// <summary>
    /// The running coroutines are stored so Hide or a bonus can stop them with StopCoroutine.
    /// </summary>
    protected IEnumerator waitingToShowCoroutine;
    protected IEnumerator waitingToHideCoroutine;
    
    protected List<Transform> positions;

    #region Actions

    public abstract void Prepare();

    protected abstract void OnActivateBonus();

    protected abstract void SetRandomPosition();

    protected abstract void OnAboutToHide();

    //this is called in the derived classes to be able to implement some actions after the powerup disappears
    protected abstract void OnHidden();

    protected abstract void PrepareNext();

    protected abstract void Show();
    protected abstract void Hide();

    protected abstract void LoadAnimation();

    protected abstract void UnloadAnimation();

    #endregion


    #region Timing

    protected abstract float RandomizeTimeout();

    protected abstract System.Collections.IEnumerator WaitToShow();

    protected abstract System.Collections.IEnumerator WaitToHide();

    #endregion
}
