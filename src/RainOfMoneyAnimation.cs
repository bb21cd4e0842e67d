/*
 * Spawns a timed shower of money sprites that fall across a UI rect. Play loads the prefab on
 * first use, then starts the spawning loop and a timer that clears isOn. Each spawned sprite runs
 * its own Move coroutine until it passes below the bottom edge. Only the first instance keeps its
 * parent alive across scenes; later copies destroy their parent in Start. The horizontal spawn
 * span is worked out once from the aspect difference.
 */
using System;
using System.Collections;
using UnityEngine;

public class RainOfMoneyAnimation : Singleton<RainOfMoneyAnimation>
{
    private GameObject moneyPrefab;

    private float minScale = 2f,
                  maxScale = 3f;

    private float minSpeed = 75,
                  maxSpeed = 85;

    private float delay = 0.05f;

    private float y = 375,
                  x = -500,
                  maxX;

    private float xApsectRange = 150;

    private float width = 100;

    private float acceleration = 1.25f;

    private bool isOn;

    private static bool instanceWasCreated;

    #region Unity Methods
    private void Start()
    {
        if (!instanceWasCreated)
        {
            DontDestroyOnLoad(transform.parent.gameObject);

            // Moves the left edge in by up to xApsectRange. With aspectDiffrence 0, x = -500 + 150
            // = -350 and maxX = 350 + 100 = 450, so columns spawn at -350, -250 … 350, which is 8
            // columns. With aspectDiffrence 1, x stays -500 and maxX is 600, giving 11 columns.
            x += xApsectRange * (1 - TransformWorldPositionToRectTransformPosition.Instance.aspectDiffrence);
            maxX = -x + width;

            instanceWasCreated = true;
        }
        else
        {
            Destroy(transform.parent.gameObject);
        }
    }
    #endregion

    #region Public Methods
    public void Play(float animationTime)
    {
        if (moneyPrefab == null)
        {
            moneyPrefab = (GameObject)Resources.Load("Money");
        }

        StartCoroutine(StartRain());
        // Stop only clears isOn after animationTime. The rain loop checks that flag between rows,
        // and each sprite's Move checks it every frame.
        StartCoroutine(Stop(animationTime));
    }

    public IEnumerator Stop(float delay)
    {
        yield return new WaitForSeconds(delay);

        isOn = false;
    }
    #endregion

    #region Private Methods
    private IEnumerator StartRain()
    {
        isOn = true;

        while (isOn)
        {
            // isOn is tested only after a full row, so a row already in progress still completes
            // after Stop.
            for (float x = this.x; x < maxX; x += width)
            {
                GameObject money = Instantiate(moneyPrefab, transform);
                // The new child is counted in childCount, so the random index falls below the last
                // slot. With a single child the range is empty, and Unity returns 0.
                money.transform.SetSiblingIndex(UnityEngine.Random.Range(0, transform.childCount - 1));

                var rectTransform = money.GetComponent<RectTransform>();
                rectTransform.anchoredPosition = new Vector2(x, y);

                float scale = UnityEngine.Random.Range(minScale, maxScale);
                rectTransform.localScale = new Vector3(scale, scale, 1);

                StartCoroutine(Move(rectTransform, UnityEngine.Random.Range(minSpeed, maxSpeed)));

                yield return new WaitForSeconds(delay);
            }
        }
    }

    private IEnumerator Move(RectTransform rectTransform, float speed)
    {
        // The sprite falls from y down to -y. Once isOn is false, each frame adds acceleration to
        // its speed, so the remaining sprites speed up as they leave the screen.
        while (rectTransform.anchoredPosition.y > -y)
        {
            rectTransform.anchoredPosition -= new Vector2(0, Time.deltaTime * speed);

            if (!isOn)
            {
                speed += acceleration;
            }

            yield return null;
        }

        Destroy(rectTransform.gameObject);
    }
    #endregion
}
