/*
 * Drives the orthographic main camera over a scrollable scene. One-finger drags pan it, ZoomIn and
 * ZoomOut step its orthographic size, and StopCamera snaps the position back inside bounds that
 * depend on zoom and screen aspect. Start must run SetMaxPositionX first, since it fills
 * maxPositionX and the extra offset for screens wider than 16:9. Start then shifts the camera
 * parent on wide screens and plays an intro pan. Every frame while canScroll is set, the camera
 * also creeps away from the left and bottom bounds when the screen isn't touched.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class CameraSettings : Singleton<CameraSettings>
{
    public static bool canScroll;

    public float screenAspect { get; private set; }

    // Zmienne odnoszące się do przesuwania ekranu
    float defaultCameraOrthographicSize;
    Vector3 previousTouchPosition;
    /// <summary>
    /// An axis isn't panned when its per-frame touch movement is 2.5 px or less. Movement is scaled
    /// by scrollSpeed, so 100 px pans 1 unit.
    /// </summary>
    float minScrollDistance = 2.5f;
    float scrollSpeed = 0.01f;
    float marginYTop = 0.7f;
    float marginYBottom = 1.4f;

    // Zmienne odnoszące się do zoom
    float zPosition;
    /// <summary>
    /// Zoom step from 0 to maxZoom. Each step changes the orthographic size by cameraZoom (0.5) and
    /// selects an entry of maxPositionX.
    /// </summary>
    int zoom;
    float cameraZoom = 0.5f;
    int maxZoom = 5;
    float[] maxPositionX;

    //Zmienne odnoszące się do pozycji kamery dla nowego najszerszego ekranu
    float newMaxScreenExtraOffest;
    public static float newMaxScreenAspect = 2.203704f;
    public static float maxScreenAspect = 1.7778f;
    public static float minScreenAspect = 1.3333f;
    const float newMaxScreenMaxExtraOffest = 4.3f;

    //Stałe zmienne
    const float leftOffset = -7.45f;
    const float leftOffsetForNoZoom = 0.07f;
    const float minXForNoZoom = 0.1f;
    const float maxXForNoZoom = 2.345f;
    float cameraParentOffset;

    // Zmienne odnoszące się do odsuwania kamery od lewej i dolnej granicy
    const float yTooCloseDistance = 1;
    readonly Vector3 verticalTooCloseDistanceStep = new Vector3(0, 0.0375f);
    const float xTooCloseDistance = 1;
    readonly Vector3 horizontalTooCloseDistanceStep = new Vector3(0.0375f, 0);
    const float tooCloseDistanceSpeed = 0.0375f;

    /// <summary>
    /// Przypisanie kamery
    /// </summary>
    Camera gameCamera { get => Camera.main; }

    void Start()
    {
        defaultCameraOrthographicSize = gameCamera.orthographicSize;
        zPosition = gameCamera.transform.localPosition.z;
        canScroll = true;

        SetMaxPositionX();
        TryToMoveCamera();
        StartCoroutine(Animation());
    }

    private void SetMaxPositionX()
    {
        float defaultMaxX = 4.5f;
        float defaultDeltaX = 0.9f;

        float newMaxX = 5.6f;
        float newDeltaX = 0.675f;

        screenAspect = (float)Screen.width / Screen.height;
        float deltaScreenAspect = maxScreenAspect - minScreenAspect;
        float screenAspectDelta = screenAspect - minScreenAspect;
        // deltaInverse is 1 at 4:3 (1.3333) and 0 at 16:9 (1.7778). At 2.2037 it is 1 -
        // 0.8704/0.4445, about -0.958, so the extra offset becomes about 4.12 and deltaInverse is
        // clamped to 0.
        float deltaInverse = (1 - (screenAspectDelta / deltaScreenAspect));

        if (deltaInverse < 0)
        {
            newMaxScreenExtraOffest = Mathf.Lerp(0f, newMaxScreenMaxExtraOffest, Mathf.Abs(deltaInverse));
            deltaInverse = 0;
        }

        // At 16:9 this gives max X 4.5 with step 0.9; at 4:3, max X 5.6 with step 0.675.
        float interpolatedMaxX = defaultMaxX + (deltaInverse * (newMaxX - defaultMaxX));
        float interpolatedDeltaX = defaultDeltaX - (deltaInverse * (defaultDeltaX - newDeltaX));

        maxPositionX = new float[maxZoom + 1];
        // Zoom 0 has its own bound: 0.1 at 16:9 or wider, 2.345 at 4:3.
        maxPositionX[0] = Mathf.Lerp(minXForNoZoom, maxXForNoZoom, deltaInverse);

        //Sety pozycji kamery w lini zan pomniejszeniem obrazu
        for (int i = 0; i < maxZoom; i++)
        {
            // Fills indexes maxZoom down to 1. At 16:9, zoom 5 to 1 get 4.5, 3.6, 2.7, 1.8 and
            // 0.9, so deeper zoom allows wider panning.
            maxPositionX[maxZoom - i] = interpolatedMaxX - (interpolatedDeltaX * i);
        }
    }

    private void TryToMoveCamera()
    {
        // Screens wider than 16:9 shift the camera parent left linearly, by -2.01 at
        // newMaxScreenAspect. The offset is kept for the intro pan.
        if(screenAspect > maxScreenAspect)
        {
            float maxCameraOffset = -2.01f;
            float screenAspectDelta = (screenAspect - maxScreenAspect) / (newMaxScreenAspect - maxScreenAspect);
            cameraParentOffset = maxCameraOffset * screenAspectDelta;
            gameCamera.transform.parent.position += new Vector3(cameraParentOffset, 0, 0);
        }
    }

    public static float GetAspectAbsoluteRange()
    {
        return (float)Screen.width / Screen.height / CameraSettings.maxScreenAspect;
    }

    /// <summary>
    /// Zwraca wartość od 0 (minScreenAspect) do 1 (newMaxScreenAspect)
    /// </summary>
    public static float GetAspectRange()
    {
        // Not clamped: narrower than 4:3 gives a negative value, and wider than newMaxScreenAspect
        // gives more than 1.
        return (((float)Screen.width / Screen.height) - CameraSettings.minScreenAspect) / (CameraSettings.newMaxScreenAspect - CameraSettings.minScreenAspect);
    }

    public void ZoomIn()
    {
        if (zoom < maxZoom)
        {
            // StopCamera re-clamps the position because both the X and Y bounds change with zoom.
            gameCamera.orthographicSize -= cameraZoom;
            zoom++;
            StopCamera();
        }
    }

    public void ZoomOut()
    {
        if (zoom > 0)
        {
            gameCamera.orthographicSize += cameraZoom;
            zoom--;
            StopCamera();
        }
    }

    public Vector3 mousePosition { get; private set; }

    /// <summary>
    /// Sprawdzenie czy gracz trzyma myszkę i ustawienia kamery ze scrollowaniem
    /// </summary>
    void Update()
    {
        ScrollScreen();

        if (Input.touches.Length > 0)
        {
            // Any touch kills a running camera tween, such as the intro pan, so the player takes
            // over.
            if (DOTween.IsTweening(gameCamera.transform)) gameCamera.transform.DOKill();
            mousePosition = Input.GetTouch(0).position;
        }
    }

    private void ScrollScreen()
    {
        if (canScroll)
        {
            if (Input.touchCount > 0 && !ProductionController.Instance.IsPlayerTapping())
            {
                Touch currentTouch = Input.touches[0];
                if (currentTouch.phase == TouchPhase.Moved)
                {
                    // Axes are handled separately, and the camera moves opposite to the finger. A
                    // 100 px upward drag moves it 1 unit down.
                    var distance = (new Vector3(0, currentTouch.position.y, 0) - new Vector3(0, previousTouchPosition.y, 0)).magnitude;
                    if (distance > minScrollDistance)
                    {
                        var touchDirection = Mathf.Sign(currentTouch.position.y - previousTouchPosition.y);
                        if (touchDirection != 0)
                        {
                            gameCamera.transform.localPosition += new Vector3(0, distance * scrollSpeed, 0) * (touchDirection > 0 ? -1 : 1);
                        }
                    }

                    var distanceX = (new Vector3(currentTouch.position.x, 0, 0) - new Vector3(previousTouchPosition.x, 0, 0)).magnitude;

                    if (distanceX > minScrollDistance)
                    {
                        var touchDirectionX = Mathf.Sign(currentTouch.position.x - previousTouchPosition.x);
                        if (touchDirectionX != 0)
                        {
                            gameCamera.transform.localPosition += new Vector3(distanceX * scrollSpeed, 0, 0) * (touchDirectionX > 0 ? -1 : 1);
                        }
                    }

                    StopCamera();
                }
                // Stored for every touch phase, including Began, so the first Moved frame compares
                // against this touch rather than an older one.
                previousTouchPosition = currentTouch.position;
            }
            CheckIfCameraIsTooCloseTooLeftOrBottomBorder();
        }
    }

    /// <summary>
    /// Funkcja wykonywana cały czas - odsuwa kamerę od lewej i dolnej granicy, gdy ta jest za blisko, a gracz nie dotyka ekranu
    /// </summary>
    private void CheckIfCameraIsTooCloseTooLeftOrBottomBorder()
    {
        // Within 1 unit of the left or bottom bound, the camera moves 0.0375 units per frame away
        // from it. This happens only with no touch, or in the Windows editor with no key held.
        bool cameraIsTooCloseToBottomBorder = Mathf.Abs(GetMinYPosition() - gameCamera.transform.localPosition.y) < yTooCloseDistance;
        bool cameraIsTooCloseToLeftBorder = Mathf.Abs(GetMinXPosition() - gameCamera.transform.localPosition.x) < xTooCloseDistance;

        // Sprawdza czy gracz dotyka ekranu (w edytorze dowolny klawisz)
        bool playerTouchedScreen = Application.platform == RuntimePlatform.WindowsEditor ? Input.anyKey : Input.touchCount > 0; 

        if (!playerTouchedScreen && cameraIsTooCloseToBottomBorder)
        {
            gameCamera.transform.localPosition += verticalTooCloseDistanceStep;
        }

        if (!playerTouchedScreen && cameraIsTooCloseToLeftBorder)
        {
            gameCamera.transform.localPosition += horizontalTooCloseDistanceStep;
        }
    }

    /// <summary>
    /// Zoom 0 applies the full extra offset, and each zoom step removes 5.1%, leaving 74.5% at zoom
    /// 5.
    /// </summary>
    private float GetLeftOffsetForNewMaxScreenAspect()
    {
        // 74,5% przy zoom 5
        return  newMaxScreenExtraOffest * ((100 - (zoom * 5.1f)) / 100);
    }

    /// <summary>
    /// Zoom 0 pulls the right bound in by 2.5% of the extra offset; zoom 1 to 5 add 4.1% up to
    /// 24.5%.
    /// </summary>
    private float GetRightOffsetForNewMaxScreenAspect()
    {
        // 24,5% przy zoom 5
        return newMaxScreenExtraOffest * ((zoom == 0) ? -0.025f : ((zoom * 5.1f) - 1) / 100);
    }

    private void StopCamera()
    {
        // Only the bound on the current side of 0 is checked: min X at or below 0, max X above it,
        // and Y likewise.
        if (gameCamera.transform.localPosition.x <= 0)
        {
            float minX = GetMinXPosition();
            if (gameCamera.transform.localPosition.x < minX)
            {
                ReturnCamera(minX, gameCamera.transform.localPosition.y);
            }
        }

        if (gameCamera.transform.localPosition.x > 0)
        {
            float maxX = GetMaxXPosition();
            if (gameCamera.transform.localPosition.x > maxX)
            {
                ReturnCamera(maxX, gameCamera.transform.localPosition.y);
            }
        }

        if (gameCamera.transform.localPosition.y < 0)
        {
            float minY = GetMinYPosition();
            if (gameCamera.transform.localPosition.y < minY)
            {
                ReturnCamera(gameCamera.transform.localPosition.x, minY);
            }
        }

        if (gameCamera.transform.localPosition.y > 0)
        {
            float maxY = GetMaxYPosition();
            if (gameCamera.transform.localPosition.y > maxY)
            {
                ReturnCamera(gameCamera.transform.localPosition.x, maxY);
            }
        }
    }

    private float GetMinXPosition()
    {
        // At 16:9 and zoom 0: -0.1 - 7.45 + 0 + 0.07 = -7.48.
        return (maxPositionX[zoom] * -1) + leftOffset + GetLeftOffsetForNewMaxScreenAspect() + (zoom == 0 ? leftOffsetForNoZoom : 0f);
    }

    private float GetMaxXPosition()
    {
        return maxPositionX[zoom] + GetRightOffsetForNewMaxScreenAspect();
    }

    private float GetMinYPosition()
    {
        // The vertical range grows as the view shrinks. At zoom 2 the size is 1 smaller, so Y runs
        // from -2.4 to 1.7.
        return ((defaultCameraOrthographicSize - gameCamera.orthographicSize) * -1) - marginYBottom;
    }

    private float GetMaxYPosition()
    {
        return (defaultCameraOrthographicSize - gameCamera.orthographicSize) + marginYTop;
    }

    IEnumerator Animation()
    {
        //Wyznaczamy wstępne pozycje X, Y od końcowych są niezmienne
        float startX = GetMaxXPosition();
        float endX = Mathf.Lerp(startX, GetMinXPosition(), 0.25f);

        // Pan time is inverse to aspect: 4 s at 16:9, about 3.2 s at 2.2037 and 5.3 s at 4:3.
        float animationTime = maxScreenAspect / screenAspect * 4;

        gameCamera.transform.localPosition = new Vector3(startX, gameCamera.transform.localPosition.y, gameCamera.transform.localPosition.z);

        yield return new WaitForSeconds(0.1f);
        while (PanelManager.Instance.IsAnyPanelVisible())
        {
            yield return null;
        }
        yield return new WaitForSeconds(0.25f);

        // DOMoveX works in world space, so the parent shift from TryToMoveCamera is added to the
        // local bounds. The camera pans to min X, then returns to the point a quarter of the way
        // from max X toward min X.
        gameCamera.transform.DOMoveX(GetMinXPosition() + cameraParentOffset, animationTime).SetEase(Ease.OutQuad).OnComplete(() =>
              gameCamera.transform.DOMoveX(endX + cameraParentOffset, animationTime / 2).SetEase(Ease.InOutQuad));
    }

    private void ReturnCamera(float x, float y)
    {
        //Kamera wraca do zdefiniowanego pola
        gameCamera.transform.localPosition = new Vector3(x, y, zPosition);
    }

    public bool IsScreenAspectLow() // Jeżeli wyświetlacz ma stosunek 4:3 to trzeba dostosować pozycje przycisków
    {
        // True for 4:3 (1.333) and 3:2 (1.5), false for 16:9.
        return screenAspect <= 1.5f;
    }
}
