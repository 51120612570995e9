/*
 * Describes the UI camera's orthographic view as a rectangle centered on the origin, and maps
 * world positions into that rectangle. The bounds are read only once, in the constructor, so later
 * changes to the camera's size or aspect are not reflected.
 */
using Source.Game.Cameras;
using UnityEngine;

public class SBMScreenRect
{
    private ISceneCameras _sceneCameras;

    private float _xMin;
    private float _yMin;
    private float _xMax;
    private float _yMax;
    private float _currentWidth;
    private float _currentHeight;
    private float _sizeDeltaX;
    private float _sizeDeltaY;

    public SBMScreenRect(ISceneCameras sceneCameras)
    {
        _sceneCameras = sceneCameras;

        _currentHeight = _sceneCameras.UICamera.orthographicSize;
        _currentWidth = _sceneCameras.UICamera.aspect * _currentHeight;
        _xMin = -_currentWidth;
        _yMin = -_currentHeight;
        _yMax = _currentHeight;
        _xMax = _currentWidth;
        _sizeDeltaX = _currentWidth * 2f;
        _sizeDeltaY = _currentHeight * 2f;
    }

    public float xMax { get { return _xMax; } }
    public float xMin { get { return _xMin; } }
    public float yMax { get { return _yMax; } }
    public float yMin { get { return _yMin; } }

    public Vector2 GetScreenPosition(Vector3 worldPosition, Camera camera)
    {
        Vector2 pos = Vector2.zero;

        Vector2 viewPortPos = camera.WorldToViewportPoint(worldPosition);

        // Viewport 0..1 maps to minus half to plus half of the size. With orthographicSize 5 and
        // aspect 1.6, _sizeDeltaX is 16, so viewport x 0.75 gives 12 - 8 = 4.
        pos.x = (viewPortPos.x * _sizeDeltaX) - (_sizeDeltaX * 0.5f);
        pos.y = (viewPortPos.y * _sizeDeltaY) - (_sizeDeltaY * 0.5f);

        return pos;
    }
}
