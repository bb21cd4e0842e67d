/*
 * Scales a grid layout once at Start by the camera's aspect factor: cell width always, spacing and
 * cell height only when their flags are set. For example, a factor of 1.2 turns a 100×80 cell into
 * 120×80 when changeCellYSize is off.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GridLayoutGroup))]
public class ChangeCellSizeInGridLayout : MonoBehaviour
{
    public bool changeSpacing;
    public bool changeCellYSize;
    
    private void Start()
    {
        var gridLayoutGroup = GetComponent<GridLayoutGroup>();

        var aspectAbsoluteRange = CameraSettings.GetAspectAbsoluteRange();

        if (changeSpacing)
        {
            gridLayoutGroup.spacing *= aspectAbsoluteRange;
        }

        var cellSizeX = gridLayoutGroup.cellSize.x * aspectAbsoluteRange;
        var cellSizeY = gridLayoutGroup.cellSize.y * (changeCellYSize ? aspectAbsoluteRange : 1);

        GetComponent<GridLayoutGroup>().cellSize = new Vector2(cellSizeX, cellSizeY);
    }
}
