/*
 * Draws one short lightning flash with a BezierRibbon. Init spaces four control points evenly from
 * start to end, jitters the middle two, picks a segment count from the distance, draws once and
 * starts the ribbon's alpha fade. Awake destroys the object one second after creation.
 */
using UnityEngine;

public class LightningBolt : MonoBehaviour
{
    public float pulseDuration = 0.25f;
    public BezierRibbon ribbon;
    public float movementRangeMin = 0.1f;
    public float movementRangeMax = 1f;
    public float rangeFadeMin = 5f;
    public float rangeFadeMax = 10f;
    public float segmentSpread = 1f;

    private Vector3 _point1;
    private Vector3 _point2;
    private Vector3 _point3;
    private Vector3 _point4;
    private Vector3 _point2Offset;
    private Vector3 _point3Offset;
    private float _pulseStartTime;

    void Awake()
    {
        Destroy(gameObject, 1);
    }

    public void Init(Vector3 start, Vector3 end)
    {
        _point1 = start;
        _point2 = Vector3.Lerp(start, end, 0.33f);
        _point3 = Vector3.Lerp(start, end, 0.66f);
        _point4 = end;
        // Shorter bolts wiggle less: a 2.5-unit bolt with rangeFadeMin 5 gives 0.5, halving the
        // jitter. Only X and Y are offset.
        var fade = Mathf.Clamp01(Vector3.Magnitude(end - start) / rangeFadeMin);
        var movementRange = movementRangeMin * fade;
        _point2Offset = _point2 + new Vector3(Random.Range(-movementRange, movementRange), Random.Range(-movementRange, movementRange));
        _point3Offset = _point3 + new Vector3(Random.Range(-movementRange, movementRange), Random.Range(-movementRange, movementRange));
        _pulseStartTime = Time.time;

        // About one segment per segmentSpread units, so 10 units at spread 1 gives 10; the count
        // never goes below 2.
        var segments = (int)(Vector3.Magnitude(end - start) / segmentSpread);
        if (segments < 2) { segments = 2; }
        ribbon.Init(segments);
        // Passing the start time as the U offset gives each bolt different texture coordinates.
        ribbon.Draw(_point1, _point2Offset, _point3Offset, _point4, rangeFadeMin, rangeFadeMax, 1f, _pulseStartTime);
        ribbon.FadeAlpha(pulseDuration, 1f, 0.5f);
    }
}
