/*
 * Each frame, shows prefix followed by an integer interpolated between startValue and endValue by
 * the fraction in value. On frames where value has changed since the previous one, it plays the
 * tick sound. The audio service is injected, and Dispose drops it, which stops further ticks.
 */
using SBM;
using SBM.DependencyInjection;

using Source.Core.Audio;

using System;

using TMPro;

using UnityEngine;

public class AE_AnimateNumber : SBMBehaviour, IDisposable
{
    public int startValue;
    public int endValue;
    public float value;
    public string prefix = string.Empty;
    public TextMeshProUGUI text;
    public AudioEvent _tickAudio;

    private IAudioService _audioService;

    [Inject]
    private IAudioService AudioService { set => _audioService = value; }

    private float _oldValue = 0;

    protected override void Awake()
    {
        base.Awake();
        _oldValue = value;
    }

    public void Dispose()
    {
        _audioService = null;
    }

    void Update()
    {
        // Mathf.Lerp clamps value to 0–1 and the cast truncates, so start 0, end 10 and value 0.55
        // give 5.5, which is shown as 5.
        text.text = prefix + ((int)Mathf.Lerp(startValue, endValue, value)).ToString();
        if (value != _oldValue)
        {
            _oldValue = value;
            if (_audioService != null && _tickAudio != null)
            {
                _audioService.Play(_tickAudio, null);
            }
        }
    }
}
