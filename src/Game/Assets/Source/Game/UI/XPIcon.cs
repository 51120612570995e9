/*
 * Briefly tints an Image from its starting color toward a fixed yellow, then snaps it back. Start
 * records the base color, PlayAnimation arms the effect, and Update moves it forward each frame
 * until the time window ends.
 */
using SBM;
using UnityEngine;
using UnityEngine.UI;

public class XPIcon : SBMBehaviour
{
    private const float AnimationDuration = 0.1f;

    [SerializeField] private Image _image;

    private bool _playAnimation;
    private float _elapsedTime;

    private Color _startColor;
    private Color _endColor;

    void Start()
    {
        _startColor = _image.color;
        _endColor = new Color(1f, 0.96f, 0.16f);
    }

    public void PlayAnimation()
    {
        // A call made while the flash is already running is ignored, so repeated triggers do not
        // restart it.
        if (!_playAnimation)
        {
            _playAnimation = true;
            _elapsedTime = 0;
            _image.color = _startColor;
        }
    }

    private void Update()
    {
        if (_playAnimation)
        {
            if (_elapsedTime < AnimationDuration)
            {
                _image.color = Color.Lerp(_startColor, _endColor, _elapsedTime / AnimationDuration);
                // The timer advances 1.5 times faster than real time, so the 0.1 window lasts
                // about 0.067 seconds. The lerp uses the value from before this increment, so the
                // first frame shows the start color.
                _elapsedTime += Time.deltaTime * 1.5f;
            }
            else
            {
                _playAnimation = false;
                _elapsedTime = 0;
                _image.color = _startColor;
            }
        }
    }
}
