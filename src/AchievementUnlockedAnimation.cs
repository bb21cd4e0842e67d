/*
 * Plays a short celebration when an achievement unlocks. The background slides up, then ten clones
 * of the Cup child are spawned 0.1 s apart and thrown upward by physics. The object destroys
 * itself after five seconds, or at once when the background is tapped, and the cups go with it
 * because they are its children. The static isPlaying flag is set by the code that creates the
 * animation and cleared here on both stop and destroy, so that code can start a new one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

public class AchievementUnlockedAnimation : MonoBehaviour
{
    RectTransform backgroundRectTransform;

    GameObject cupPrefab;

    int numberOfCups = 10;

    public static bool isPlaying;

    private void Start()
    {
        GameObject background = transform.Find("Background").gameObject;
        backgroundRectTransform = background.GetComponent<RectTransform>();
        background.GetComponent<Button>().onClick.AddListener(() =>
            StartCoroutine(Stop(0)));

        cupPrefab = transform.Find("Cup").gameObject;

        const float posY = 113;
        const float time = 0.75f;

        backgroundRectTransform.DOAnchorPosY(posY, time).OnComplete(() =>
            StartCoroutine(CupsAnimation()));

        // Runs alongside the slide, so the five seconds count from Start, not from the end of the
        // cups.
        StartCoroutine(Stop(5));
    }

    IEnumerator CupsAnimation()
    {
        float delay = 0.1f;

        for (int cup = 0; cup < numberOfCups; cup++)
        {
            yield return new WaitForSeconds(delay);

            InstantiateCup();
        }
    }

    void InstantiateCup()
    {
        GameObject cup = Instantiate(cupPrefab, transform);

        const float xMax = 600;

        AddXPosition(cup, Random.Range(0, xMax));

        // Index 0 draws each cup before its siblings, so cups appear behind the background.
        cup.transform.SetSiblingIndex(0);

        Rigidbody2D cupRigidbody = cup.GetComponent<Rigidbody2D>();

        const float forceX = 0.25f;
        // The push is 15000 upward with a sideways part of up to ±3750. The point is in world
        // space, so any distance from the centre of mass also adds spin.
        cupRigidbody.AddForceAtPosition(new Vector2(Random.Range(-forceX, forceX), 1) * 15000, new Vector2(0, Random.Range(-0.5f, 0.5f)));
    }

    void AddXPosition(GameObject gameObject, float addedXPosition)
    {
        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();

        // Equal offsets on both corners move the rect right by the given amount and keep its size.
        rectTransform.offsetMin = new Vector2(addedXPosition, 0);
        rectTransform.offsetMax = new Vector2(addedXPosition, 0);
    }

    void OnDestroy()
    {
        isPlaying = false;
    }

    IEnumerator Stop(float delay)
    {
        yield return new WaitForSeconds(delay);
        isPlaying = false;
        Destroy(this.gameObject);
    }
}
