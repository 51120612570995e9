/*
 * Builds a flat ribbon mesh along a cubic Bezier curve and can fade its vertex alpha over time.
 * Init sizes the point array and attaches the mesh to the MeshFilter, so it must run before Draw.
 * Draw samples segments+1 curve points, fills a MeshBuffer with two vertices per point and uploads
 * the mesh. FadeAlpha snapshots the mesh colors, then Update scales them toward a target alpha
 * each frame and hides the renderer when the fade completes.
 */
using Source.Game.Graphics;
using UnityEngine;

public class BezierRibbon : BaseRibbon
{
    private struct point
    {
        public Vector3 position;
        public Vector2 uv;
    }

    public Vector3 pnt1;
    public Vector3 pnt2;
    public Vector3 pnt3;
    public Vector3 pnt4;
    public int segments = 20;
    public float width;
    public float uScale;
    public MeshFilter filter;
    public Renderer renderer;
    public AnimationCurve profile;

    private float _segmentMultiplier;
    private Mesh _newMesh;
    private point[] _points;
    private float _fadeStart;
    private float _fadeBlendMultiplier;
    private bool _fade;
    private Color[] _fadeColorsStart;
    private float _fadeStartAlpha;
    private float _fadeEndAlpha;

    public void Init(int segmentCount)
    {
        segments = segmentCount;
        // Step in t between samples; with 20 segments each sample advances t by 0.05.
        _segmentMultiplier = 1.0f / segments;

        // Repeated Init calls reuse the existing mesh instead of allocating another.
        if (_newMesh == null)
        {
            _newMesh = new Mesh();
        }
        else
        {
            _newMesh.Clear();
        }

        _newMesh.MarkDynamic();
        filter.sharedMesh = _newMesh;
        // One point per segment boundary, giving segments + 1 samples from t=0 to t=1.
        _points = new point[segments + 1];
        renderer.enabled = true;
        // Cancels any fade still running from an earlier use.
        _fade = false;
    }

    public void Draw(Vector3 pos1, Vector3 pos2, Vector3 pos3, Vector3 pos4, float rangeMin, float rangeMax, float alpha = 1f, float uOffset = 0)
    {
        var range = rangeMax - rangeMin;
        pnt1 = pos1;
        pnt2 = pos2;
        pnt3 = pos3;
        pnt4 = pos4;

        for (var i = 0; i <= segments; i++)
        {
            var t = i * _segmentMultiplier;
            var pnt = calcBezierPoint(pnt1, pnt2, pnt3, pnt4, t);
            point p;
            p = new point();
            p.position = pnt;
            _points[i] = p;
            
        }

        // Two vertices per sample, one on each side of the curve. Buffers are looked up by this
        // size, so a later Draw with the same segment count reuses the arrays.
        var bufferSize = (segments + 1) * 2;
        Source.Game.Graphics.MeshBuffer? buffer = null;
        if (_bufferMap.ContainsKey(bufferSize)) { buffer = _bufferMap[bufferSize]; }
        else
        {
            var vertArr = new Vector3[bufferSize];
            var normalArr = new Vector3[bufferSize];
            var uvArr = new Vector2[bufferSize];
            var colorArr = new Color[bufferSize];
            buffer = new Source.Game.Graphics.MeshBuffer(vertArr, normalArr, uvArr, colorArr);
            _bufferMap.Add(bufferSize, buffer);
        }



        // Each segment is a quad made of two triangles with three indices each, so 20 segments
        // need 120 indices.
        var trisArr = new int[segments * 3 * 2];
        for (var i = 0; i <= segments; i++)
        {
            // Alpha falls off with straight distance from the first point. With rangeMin 5 and
            // rangeMax 10, a point 7.5 away gets 1 - 0.5 = 0.5; points nearer than 5 stay at 1 and
            // points beyond 10 drop to 0.
            var rangeFade = 1.0f - Mathf.Clamp01((Vector3.Magnitude(_points[i].position - _points[0].position) - rangeMin) / range);
            Vector3 forward;
            // Uses a forward difference to the next sample, switching to a backward difference for
            // the last two samples so the index never runs past the array.
            forward = i < segments - 1 ? _points[i+1].position - _points[i].position : _points[i].position - _points[i-1].position;
            // Side direction perpendicular to the tangent in the XY plane, since the cross product
            // is taken with world Z.
            var right = Vector3.Cross(forward, new Vector3(0f, 0f, 1f)).normalized;

            var verticesIndex = i * 2;
            // Negative when i is 0, but only read inside the i > 0 branch.
            var trisIndex = (i-1) * 3 * 2;
            //build verts
            buffer._verts[verticesIndex] = _points[i].position + right * width * profile.Evaluate((float)i /segments);
            buffer._verts[verticesIndex + 1] = _points[i].position + right * -width * profile.Evaluate((float)i / segments);
            //build normals
            buffer._normals[verticesIndex] = Vector3.forward;
            buffer._normals[verticesIndex + 1] = Vector3.forward;
            //build uvs
            buffer._uvs[verticesIndex] = new Vector2(i * uScale + uOffset, 0);
            buffer._uvs[verticesIndex + 1] = new Vector2(i * uScale + uOffset, 1);
            //build colors
            buffer._colors[verticesIndex] = new Color(1, 1, 1, alpha * rangeFade);
            buffer._colors[verticesIndex + 1] = new Color(1, 1, 1, alpha * rangeFade);

            //build triangles
            if (i > 0)
            {
                // Joins the previous vertex pair to the current pair as two triangles forming one
                // quad.
                trisArr[trisIndex] = verticesIndex - 2;
                trisArr[trisIndex + 1] = verticesIndex + 1;
                trisArr[trisIndex + 2] = verticesIndex;
                trisArr[trisIndex + 3] = verticesIndex - 2;
                trisArr[trisIndex + 4] = verticesIndex - 1;
                trisArr[trisIndex + 5] = verticesIndex + 1;
            }
        }

        // Clearing first lets the vertex count change without old triangles indexing past the new
        // vertex array.
        _newMesh.Clear();
        _newMesh.vertices = buffer._verts;
        _newMesh.triangles = trisArr;
        _newMesh.normals = buffer._normals;
        _newMesh.uv = buffer._uvs;
        _newMesh.colors = buffer._colors;
        _newMesh.RecalculateBounds();
    }

    /// <summary>
    /// Cubic Bezier in Bernstein form: t=0 returns p1 and t=1 returns p4, while p2 and p3 pull the
    /// curve toward themselves.
    /// </summary>
    private Vector3 calcBezierPoint(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float t)
    {
        var u = 1f - t;
        Vector3 p = u * u * u * p1 +
            3 * t * u * u * p2 +
            3 * t * t * u * p3 +
            t * t * t * p4;
        return p;
    }

    public void Clear()
    {
        renderer.enabled = false;
    }

    /// <summary>
    /// The fade multiplies the colors present now, so it must follow a Draw; each Update reads this
    /// snapshot by index.
    /// </summary>
    public void FadeAlpha(float fadeDuratin, float startValue, float endValue)
    {
        _fadeColorsStart = _newMesh.colors;
        _fadeStart = Time.time;
        _fadeBlendMultiplier = 1f / fadeDuratin;
        _fadeStartAlpha = startValue;
        _fadeEndAlpha = endValue;
        _fade = true;
    }

    private void Update()
    {
        if(_fade)
        {
            // Elapsed fraction of the fade. With a duration of 0.25, blend is 0.5 after 0.125 s,
            // and Color.Lerp clamps values above 1.
            var blend = (Time.time - _fadeStart) * _fadeBlendMultiplier;
            var colors = _newMesh.colors;
            for (var i = 0; i < colors.Length; i++)
            {
                colors[i] = _fadeColorsStart[i] * Color.Lerp(new Color(1,1,1,_fadeStartAlpha), new Color(1, 1, 1, _fadeEndAlpha), blend);
            }
            _newMesh.colors = colors;
            // When finished, the fade stops and the ribbon is hidden rather than left at the end
            // alpha.
            if(blend >= 1)
            {
                _fade = false;
                Clear();
            }
        }
    }
}
