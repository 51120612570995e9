/*
 * Draws a lightning bolt on a LineRenderer from the trail's start position along the transform's
 * right direction while firing, then fades it out when cleared. Each update advances the inherited
 * frame animation and puts the current texture into the line's property block. It then casts a ray
 * along the firing direction and rebuilds the line: a straight line when the ray hits something,
 * otherwise a cubic Bezier curve with one randomly swung control point. SetTrailState(true) starts
 * drawing and stops any running fade. ClearTrail starts FadeRoutine, which ends firing once alpha
 * reaches zero.
 */
using System.Collections;
using System.Collections.Generic;
using Source.Core.Util;
using UnityEngine;

public class LightningTrail : Source.Game.Weapons.Trails.MultiTexturedTrail
{
    /// <summary>
    /// Spacing of the control points, divided by 32 in UpdateTrailImplementation to get world
    /// units: 350 / 32 = 10.9375 between the start, each control point and the unhit destination.
    /// </summary>
    private const float ControlPointPositionOffSet = 350f;
    /// <summary>
    /// Largest swing, in degrees either way, given to the first inner control point; converted to
    /// radians before rotating.
    /// </summary>
    private const float LightningBoltSway = 30f;
    /// <summary>
    /// Seconds the fade takes to bring alpha from 1 to 0.
    /// </summary>
    private const float LightningBoltDelay = 0.4f;
    /// <summary>
    /// Number of control-point steps along the firing direction. It also sizes the hit buffer (3 -
    /// 1 = 2 entries) and sets how close a hit must be to count (3 × 10.9375 = 32.8125 units).
    /// </summary>
    private const int ControlPointCount = 3;

    /// <summary>
    /// One texture per animation frame; its count becomes _frameCount.
    /// </summary>
    [SerializeField] private List<Texture2D> _trailTextures;
    [SerializeField] private LineRenderer _lineRenderer;
    
    /// <summary>
    /// Reused buffer for the non-allocating raycast, so at most two hits are recorded.
    /// </summary>
    private RaycastHit2D[] _hits;
    /// <summary>
    /// Scratch list shared by both line builders and cleared after each build, so points never
    /// carry over between frames.
    /// </summary>
    private List<Vector3> _pathPoints;
    /// <summary>
    /// True from SetTrailState(true) until a fade finishes or the trail is disabled. It gates bolt
    /// generation and whether ClearTrail starts a fade.
    /// </summary>
    private bool _firing;
    private Coroutine _fadeRoutine;


    private Vector2 _destinationPoint;

    protected override void Awake()
    {
        base.Awake();
        _frameCount = _trailTextures.Count;
        
        _pathPoints = new List<Vector3>();
        _shaderPropertyBlock = new MaterialPropertyBlock();
        _hits = new RaycastHit2D[ControlPointCount - 1];
    }

    /// <summary>
    /// Evaluates a cubic Bezier at t as (1-t)^3·c0 + 3(1-t)^2·t·c1 + 3(1-t)·t^2·c2 + t^3·c3, where
    /// n3 = (1-t)^2 and n4 = (1-t)^3. At t = 0.5 the weights are 0.125, 0.375, 0.375 and 0.125.
    /// </summary>
    private Vector2 GenerateBezierPoint(float t, Vector2 c0, Vector2 c1, Vector2 c2, Vector2 c3)
    {
        Vector2 p = Vector2.zero;
        
        float n = 1 - t;
        float n2 = t * t;
        float n3 = n * n;
        float n4 = n3 * n;
        float n5 = n2 * t;

        p = n4 * c0;
        p += 3 * n3 * t * c1;
        p += 3 * n * n2 * c2;
        p += n5 * c3;
        
        return p;
    }
    
    private void GenerateBezierCurve(Vector2 c0, Vector2 c1, Vector2 c2, Vector2 c3)
    {
        _lineRenderer.positionCount = 0;
        // Takes one sample per whole world unit of straight-line length, truncated. A 32.8125-unit
        // span gives 32 samples at t = 0, 1/32 … 31/32, so the last point stops just short of c3.
        // A span under one unit gives no points.
        int numPoints = (int)(c3 - c0).magnitude;
            
        for (int i = 0; i < numPoints; i++)
        {
            float t = i / (float) numPoints;
            Vector2 point = GenerateBezierPoint(t, c0, c1, c2, c3);
            _pathPoints.Add(point);
        }

        if(_lineRenderer != null)
        {
            _lineRenderer.positionCount = numPoints;
            _lineRenderer.SetPositions(_pathPoints.ToArray());
        }
        
        _pathPoints.Clear();

    }

    /// <summary>
    /// Samples the same way as GenerateBezierCurve, but along the straight segment from c0 to c3.
    /// </summary>
    private void GenerateLinearMesh(Vector2 c0, Vector2 c3)
    {
        _lineRenderer.positionCount = 0;
        int numPoints = (int)(c3 - c0).magnitude;

        for (int i = 0; i < numPoints; i++)
        {
            float t = i / (float) numPoints;
            Vector2 point = Vector2.Lerp(c0, c3, t);
            _pathPoints.Add(point);
        }
        
        if(_lineRenderer != null)
        {
            _lineRenderer.positionCount = numPoints;
            _lineRenderer.SetPositions(_pathPoints.ToArray());
        }
        
        _pathPoints.Clear();
    }

    private Vector2 GetRandomControlPointFromVec(Vector2 sourcePoint)
    {
        float angle = Random.Range(-LightningBoltSway, LightningBoltSway) * Mathf.Deg2Rad;
        
        return GetRotatedControlPoint(sourcePoint, angle);
    }

    /// <summary>
    /// Rotates sourcePoint about the trail's start position by angle (radians), applying the 2D
    /// rotation formula with MathUtility.Cos and MathUtility.Sin, so only the direction from the
    /// start changes.
    /// </summary>
    private Vector2 GetRotatedControlPoint(Vector2 sourcePoint, float angle)
    {
        Vector2 p = Vector2.zero;

        Vector2 origin = new Vector2(_startPosition.x, _startPosition.y);
        Vector2 offset = sourcePoint - origin;

        p.x = origin.x + offset.x * MathUtility.Cos(angle) - offset.y * MathUtility.Sin(angle);
        p.y = origin.y + offset.x * MathUtility.Sin(angle) + offset.y * MathUtility.Cos(angle);

        return p;
    }

    /// <summary>
    /// Lerps the alpha of both line colours from 1 to 0 over LightningBoltDelay seconds. Mathf.Lerp
    /// clamps its fraction, so alpha reaches exactly 0 once fadeTime reaches 0.4 and the loop ends.
    /// _firing stays true meanwhile, so UpdateTrailImplementation keeps regenerating the bolt while
    /// it fades.
    /// </summary>
    private IEnumerator FadeRoutine()
    {
        _fading = true;
        Color startColor = _lineRenderer.startColor;
        Color endColor = _lineRenderer.endColor;

        Color currentColor = Color.white;

        float fadeTime = 0;

        while (currentColor.a != 0)
        {
            currentColor.a = Mathf.Lerp(1f, 0f, fadeTime / LightningBoltDelay);
            _lineRenderer.startColor = currentColor;
            _lineRenderer.endColor = currentColor;
            fadeTime += Time.deltaTime;
            yield return null;
        }
        
        _lineRenderer.startColor = Color.white;
        _lineRenderer.endColor = Color.white;
        // Hides the renderer and resets the colour to white, so the next shot starts fully opaque.
        _lineRenderer.enabled = false;
        
        if(_lineRenderer != null)
        {
            _lineRenderer.positionCount = 0;
        }
        
        _fading = false;
        _firing = false;
    }

    protected override void ClearTrailImplementation()
    {
        // Runs one fade at a time, and only while a bolt is being shown.
        if (!_fading && _firing)
        {
            _fadeRoutine = StartCoroutine(FadeRoutine());
        }
    }

    protected override void UpdateTrailImplementation()
    {
        // Base handles the animation logic
        base.UpdateTrailImplementation();
        
        if (_lineRenderer != null && _trailTextures != null && _trailTextures.Count > 0)
        {
            // Swaps the texture per renderer through a property block.
            _shaderPropertyBlock.SetTexture("_MainTex", _trailTextures[_currentFrame]);
            _lineRenderer.SetPropertyBlock(_shaderPropertyBlock);
        }

        if (_firing && _transform != null && _lineRenderer != null)
        {
            // Casts along the firing direction up to 10000 units against the given layer mask.
            var count = Physics2D.RaycastNonAlloc(_startPosition, _transform.right, _hits, 10000f, 256|2048|512);

            // Pins the trail to its start position every frame, because SetTrailPosition is
            // ignored here.
            _transform.position = _startPosition;
            
            _lineRenderer.enabled = true;

            float unityScale = ControlPointPositionOffSet / 32f;
            
            Vector2 controlPoint0 = new Vector2(unityScale, 0f);
            // The control points lie in a line along _transform.right: c1 at start +
            // right·10.9375, c2 at start + right·21.875, and the destination at start +
            // right·32.8125.
            Vector2 controlPoint1 = new Vector2(_transform.right.x, _transform.right.y) * controlPoint0.x + 
                                    new Vector2(_startPosition.x, _startPosition.y);

            Vector2 controlPoint2 = new Vector2(_transform.right.x, _transform.right.y) * controlPoint0.x + 
                                    controlPoint1;

            _destinationPoint =  new Vector2(_transform.right.x, _transform.right.y) * controlPoint0.x + 
                                 controlPoint2;

            bool destinationIsHit = count > 0;
            
            // A hit within 32.8125 units ends the bolt at the hit point; a farther hit, or none,
            // ends it at the destination.
            Vector2 c3 = destinationIsHit 
                ? (_hits[0].distance <= controlPoint0.x * ControlPointCount 
                    ? new Vector3(_hits[0].point.x, _hits[0].point.y) 
                    : new Vector3(_destinationPoint.x, _destinationPoint.y))
                : new Vector3(_destinationPoint.x, _destinationPoint.y);
            // The swing is applied after the end point is chosen, so it changes only the curve's
            // shape, not where it ends.
            controlPoint1 = GetRandomControlPointFromVec(controlPoint1);
            
            // Any hit, even one beyond reach, gives a straight line; only a miss gives the curved
            // bolt.
            if (destinationIsHit)
            {
                GenerateLinearMesh(_startPosition, c3);
            }
            else
            {
                GenerateBezierCurve(_startPosition, controlPoint1, controlPoint2, c3);
            }
        }
    }

    protected override void SetTrailStateImplementation(bool enable)
    {
        // Re-enabling mid-fade stops the fade, so it cannot later hide or reset the new bolt.
        if (enable && _fadeRoutine != null)
        {
            StopCoroutine(_fadeRoutine);
            _fadeRoutine = null;
            _fading = false;
        }

        if (_lineRenderer != null)
        {
            if (enable)
            {
                // Restores full opacity in case a stopped fade left the colours partly
                // transparent.
                _lineRenderer.startColor = Color.white;
                _lineRenderer.endColor = Color.white;
            }
            _lineRenderer.enabled = enable;
        }
        
        _updateTrail = enable;
        
        _firing = enable;
    }

    protected override void ResetTrailImplementation()
    {
        // Disables through the normal path, then clears _fading so a later ClearTrail can start a
        // fade.
        SetTrailStateImplementation(false);
        _fading = false;
    }

    /// <summary>
    /// Travel has no effect; the bolt's reach comes from the raycast and the control points.
    /// </summary>
    protected override void DoTravel(float distance, Transform destination, Vector2 destinationPoint)
    {
    }
    
    /// <summary>
    /// Left empty so projectile movement cannot move the bolt away from _startPosition.
    /// </summary>
    public override void SetTrailPosition(Vector3 position)
    {
        // Lightning trails shouldn't follow a given projectile's position!
    }

    public override void SetTrailRotation(Vector3 rotation)
    {
        // Turns the given z rotation by a quarter turn before applying it; _transform.right, which
        // the raycast and control points follow, turns with it.
        rotation.z += 90f;
        base.SetTrailRotation(rotation);
    }
}
