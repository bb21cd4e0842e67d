using UnityEngine;

public class TransformWorldPositionToRectTransformPosition : Singleton<TransformWorldPositionToRectTransformPosition> {
    [HideInInspector] public float aspectDiffrence;
    
    float minY;
    float RangeY;
    
    float minX;
    float RangeX;
    
    float canvasMinX;
    float canvasRangeX;
    
    float canvasMinY;
    float canvasRangeY;

    void Start() {
        // taken from CameraSettings
        var aspect = (float) Screen.width / Screen.height;
        var xMin = -6.7f;
        var xMax = -8.9f;
        var xDiff = xMax - xMin;
        var aspectDiff = CameraSettings.maxScreenAspect - CameraSettings.minScreenAspect;
        // 0 at the minimum screen aspect, 1 at the maximum; outside that range the bounds
        // extrapolate.
        aspectDiffrence = (aspect - CameraSettings.minScreenAspect) / aspectDiff;

        // values of visible area in the game
        minX = xMin + aspectDiffrence * xDiff;
        // The visible area is symmetric: minX -6.7 gives a range of 13.4, -8.9 gives 17.8.
        RangeX = Mathf.Abs(minX) * 2;
        
        minY = -5.0f; // the height/y is the same for all resolutions, because the camera size is always the same
        RangeY = Mathf.Abs(minY) * 2;
        
        // pairs of points between the bottom left (minX, minY) and the top right (-minX, -minY) in the visible area of the game
        // and bottom left (canvasMinX, canvasMinY) and top right (-canvasMinX, -canvasMinY) of the canvas
        
        var canvasXMin = -332;
        var canvasXMax = -465;
        var canvasXDiff = canvasXMax - canvasXMin;
        // Scaled by the same aspect factor as minX: -332 (range 664) at minimum aspect, -465
        // (range 930) at maximum.
        canvasMinX = canvasXMin + aspectDiffrence * (canvasXDiff);
        canvasRangeX = Mathf.Abs(canvasMinX) * 2;

        canvasMinY = -281; // the height/y is the same for all resolutions, because the camera size is always the same
        canvasRangeY = Mathf.Abs(canvasMinY) * 2;
    }

    public Vector3 GetRectTransformPosition(Vector3 worldPosition) {
        // The world point is turned into a 0..1 fraction of the visible area, then scaled to the
        // canvas; world x 0 gives 0.5, so canvas x 0.
        var x = canvasMinX + GetX(worldPosition) * canvasRangeX;
        // World y -5 gives fraction 0, so canvas y -281.
        var y = canvasMinY + GetY(worldPosition) * canvasRangeY;
        return new Vector3(x, y, 0);
    }

    float GetX(Vector3 worldPosition) {
        return (worldPosition.x - minX) / RangeX;
    }

    float GetY(Vector3 worldPosition) {
        return (worldPosition.y - minY) / RangeY;
    }

}
