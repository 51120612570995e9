/*
 * Drives an XP bar fill animation. Populate turns a level range and total XP values into one or
 * two XPData phases. Update then reads the public value field every frame, maps it into the active
 * phase, and redraws the slider, the "current/required" text and the tick audio. When a gain
 * crosses a level, it is split at _secondPhaseT. Once value reaches that point, Update fires the
 * animator level-up trigger, empties the base slider, shows the new level and recolours the bar,
 * once per Populate. Populate must run before value is animated, because the phase data and the
 * tick sentinel are set there.
 */
using SBM;
using SBM.DependencyInjection;

using Source.Core.Audio;

using System;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class AE_AnimateSlider : SBMBehaviour, IInitialize, IDisposable
{
    [SerializeField]
    private Color defaultColor = Color.green;

    [SerializeField]
    private Color completeColor = Color.white;

    /// <summary>
    /// Normalized progress across the whole gain, where 0 maps to the start XP and 1 to the end XP.
    /// Update reads it each frame, and nothing in this class writes it.
    /// </summary>
    public float value;

    [SerializeField]
    private AudioEvent _tickAudio;

    [SerializeField]
    private Slider _baseXPSlider;

    [SerializeField]
    private Slider _xpSlider;

    [SerializeField]
    private Image barImage;

    [SerializeField]
    private Image barGlowImage;

    [SerializeField]
    private TMP_Text _levelText;

    [SerializeField]
    private TMP_Text _xpText;

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private string _levelPrefix = "LVL ";

    private IAudioService _audioService;

    /// <summary>
    /// Setter only. Initialize logs an error if no service arrived, and Update skips tick audio
    /// while it is null.
    /// </summary>
    [Inject]
    private IAudioService AudioService { set => _audioService = value; }

    private bool _isTwoPhase;
    /// <summary>
    /// Fraction of value at which the level-up happens, that is, where the first level's required
    /// XP falls between the total start and end XP.
    /// </summary>
    private float _secondPhaseT;
    private XPData _phase1;
    private XPData _phase2;
    private string _levelUpParam;
    /// <summary>
    /// Latches the level-up so Update fires the trigger and swaps to _phase2 only once per
    /// Populate.
    /// </summary>
    private bool _hasTriggeredLevelUp;
    /// <summary>
    /// Numerator seen on the last tick. SetInitialUI resets it to -1 so the first frame after
    /// Populate records a value without playing a tick.
    /// </summary>
    private float _previousNumerator;

    protected override void Awake()
    {
        base.Awake();

        if (_animator == null)
        {
            LogError($"{nameof(_animator)} is null!");
        }
    }

    public void Initialize()
    {
        if (_audioService == null)
        {
            LogError($"{nameof(_audioService)} is null!");
        }
    }

    public void Dispose()
    {
        _audioService = null;
    }

    private void Update()
    {
        // Checked before the active phase is picked, so the frame that crosses _secondPhaseT
        // already draws from _phase2.
        if (_isTwoPhase && !_hasTriggeredLevelUp && value >= _secondPhaseT)
        {
            _hasTriggeredLevelUp = true;

            if (_animator != null)
            {
                _animator.SetTrigger(_levelUpParam);
            }

            if (_baseXPSlider != null)
            {
                // The base slider shows the XP held before the gain. None of the new level was
                // held beforehand, so it drops to empty.
                _baseXPSlider.value = 0;
            }

            if(_levelText != null)
            {
                _levelText.text = _levelPrefix + _phase2.Level;
            }

            if (barImage != null)
            {
                barImage.color = completeColor;
            }

            if (barGlowImage != null)
            {
                barGlowImage.color = completeColor;
            }
        }

        XPData active = _hasTriggeredLevelUp ? _phase2 : _phase1;
        // Rescales value into 0 to 1 inside the current phase; see MapAnimationTimeToPhaseTime.
        float activeT = MapAnimationTimeToPhaseTime(value);

        float numerator = Mathf.Lerp(active.StartDisplayXP, active.EndDisplayXP, activeT);
        // Truncated for the label and the range checks, while the slider below uses the unrounded
        // value for a smooth fill.
        int numeratorInt = (int)numerator;

        int denominator = active.LevelDisplayXP;

        if (numeratorInt < 0)
        {
            LogError("Numerator below 0: {0}\n{1}", numeratorInt, active);
        }

        if (numeratorInt > denominator)
        {
            LogError("Numerator out of range: {0}\n{1}", numeratorInt, active);
        }

        if(_xpSlider != null && _xpText != null)
        {
            // At the top level LevelDisplayXP is 0, so any non-negative numerator shows "MAX" and
            // a full bar instead of dividing by zero.
            if (active.IsMax && numeratorInt >= denominator)
            {
                _xpText.text = "MAX";
                //slider is min to max, easy
                _xpSlider.value = 1f;
            }
            else
            {
                _xpText.text = $"{numeratorInt}/{denominator}";
                _xpSlider.value = numerator / denominator;
            }
        }

        // Ticks whenever the interpolated numerator changes between frames. The -1 sentinel
        // suppresses the first tick after Populate.
        if (_audioService != null && _tickAudio != null && numerator != _previousNumerator)
        {
            if(_previousNumerator != -1)
            {
                _audioService.Play(_tickAudio, null);
            }
            _previousNumerator = numerator;
        }
    }
    
    public delegate int XPToCompleteLevelHandler(int level);

    /// <summary>
    /// getXPRequired(n) is used as the cumulative total XP at which level n is complete, and the
    /// total XP arguments are on that same scale. Example: with 0, 100 and 250 for levels 0, 1 and
    /// 2, going from level 1 at 60 XP to level 2 at 180 XP gives phase 1 of 60→100 out of 100,
    /// phase 2 of 0→80 out of 150, and _secondPhaseT = InverseLerp(60, 180, 100) ≈ 0.333.
    /// </summary>
    public void Populate(string levelUpParam, int startLevel, int endLevel, int totalStartXP, int totalEndXP, XPToCompleteLevelHandler getXPRequired)
    {
        if(startLevel > endLevel)
        {
            LogError("Level has decreased, this is not currenty supported, startLevel: {0}, endLevel: {1}", startLevel, endLevel);
        }

        _hasTriggeredLevelUp = false;
        _levelUpParam = levelUpParam;

        // Only a rise in level splits the animation. Equal levels run as a single phase over the
        // whole value range.
        _isTwoPhase = endLevel > startLevel;

        _phase1 = CalculatePhase(true, startLevel, totalStartXP, totalEndXP, getXPRequired);

        if(endLevel > startLevel && _phase1.IsMax)
        {
            LogError("Level was calculated as max level but we are leveling up? startLevel: {0}, endLevel: {1}\n{2}", startLevel, endLevel, _phase1);
        }

        if (_isTwoPhase)
        {
            _phase2 = CalculatePhase(false, endLevel, totalStartXP, totalEndXP, getXPRequired);

            int requiredXP = getXPRequired(_phase1.Level);
            // Uses the first level's completion XP even when endLevel is more than one above
            // startLevel, so there is only ever one split point.
            _secondPhaseT = Mathf.InverseLerp(totalStartXP, totalEndXP, requiredXP);
        }

        if(_levelText != null)
        {
            _levelText.text = _levelPrefix + startLevel;
        }

        SetInitialUI();
    }

    private void SetInitialUI()
    {
        if (_baseXPSlider != null)
        {
            // Caps the fill at full when the start already reaches the level total. This also
            // covers the top level, where LevelDisplayXP is 0.
            if (_phase1.StartDisplayXP >= _phase1.LevelDisplayXP)
            {
                _baseXPSlider.value = 1;
            }
            else
            {
                _baseXPSlider.value = (float)_phase1.StartDisplayXP / (float)_phase1.LevelDisplayXP;
            }
        }

        if (barImage != null)
        {
            barImage.color = defaultColor;
        }

        if (_xpSlider != null)
        {
            _xpSlider.value = 0;
        }

        // Marks that no tick has been recorded yet for this run.
        _previousNumerator = -1;
    }

    /// <summary>
    /// Phase values measured from the start of the level. LevelDisplayXP is the level's XP span,
    /// and StartDisplayXP and EndDisplayXP are the XP inside it at the start and end of the phase.
    /// </summary>
    struct XPData
    {
        public int Level;

        public int LevelDisplayXP;
        public int StartDisplayXP;
        public int EndDisplayXP;

        public bool IsMax;

        public override string ToString()
        {
            return $"XPData: Level: {Level}, LevelDisplayXP: {LevelDisplayXP}, StartDisplayXP: {StartDisplayXP}, EndDisplayXP: {EndDisplayXP}, IsMax: {IsMax}";
        }
    }
    /// <summary>
    /// Builds one phase for a level from the XP thresholds of levels level-1, level and level+1.
    /// Both totals are clamped into the level's span, so in a two-phase gain phase 1 ends full and
    /// phase 2 starts empty. Out-of-range totals are only logged: the start is checked in the first
    /// phase and the end in the second.
    /// </summary>
    private XPData CalculatePhase(bool firstPhase, int level, int totalStartXP, int totalEndXP, XPToCompleteLevelHandler getXPRequired)
    {
        XPData data = new XPData();

        int previousLevelXP = getXPRequired(level - 1);
        int currentLevelXP = getXPRequired(level + 0);
        int maxLevelXP = getXPRequired(level + 1);

        // The Max keeps the upper bound no lower than the lower bound when currentLevelXP is 0 or
        // below previousLevelXP, so Clamp always gets a valid range.
        int startXPClamped = Mathf.Clamp(totalStartXP, previousLevelXP, Mathf.Max(previousLevelXP, currentLevelXP));
        int endXPClamped = Mathf.Clamp(totalEndXP, previousLevelXP, Mathf.Max(previousLevelXP, currentLevelXP));

        data.Level = level;

        // A threshold of 0 for this level or the next is treated as there being no further level.
        data.IsMax = currentLevelXP == 0 || maxLevelXP == 0;

        int subtraction = previousLevelXP;

        // At the top level the span collapses to 0, because actual then equals subtraction.
        int actual = data.IsMax ? previousLevelXP : currentLevelXP;

        data.LevelDisplayXP = actual - subtraction;
        data.StartDisplayXP = startXPClamped - previousLevelXP;
        data.EndDisplayXP = endXPClamped - previousLevelXP;

        if (data.IsMax)
        {
            if (firstPhase && totalStartXP < previousLevelXP)
            {
                LogError("MaxXP: Start xp was {0}, not in the range of level {1} [{2}, {3}]\n{4}", totalStartXP, level, previousLevelXP, currentLevelXP, data);
            }
            else if (!firstPhase && totalEndXP < previousLevelXP)
            {
                LogError("MaxXP: End xp was {0}, not in the range of level {1} [{2}, {3}], startXP: {4}\n{5}", totalEndXP, level, previousLevelXP, currentLevelXP, totalStartXP, data);
            }
        }
        else
{
            if (firstPhase && (totalStartXP < previousLevelXP || totalStartXP > currentLevelXP))
            {
                LogError("Start xp was {0}, not in the range of level {1} [{2}, {3}]\n{4}", totalStartXP, level, previousLevelXP, currentLevelXP, data);
            }
            else if (!firstPhase && (totalEndXP < previousLevelXP || totalEndXP > currentLevelXP))
            {
                LogError("End xp was {0}, not in the range of level {1} [{2}, {3}], startXP: {4}\n{5}", totalEndXP, level, previousLevelXP, currentLevelXP, totalStartXP, data);
            }
        }



        return data;
    }

    /// <summary>
    /// Example with _secondPhaseT at 0.333: before the level-up, a value of 0.2 gives
    /// InverseLerp(0, 0.333, 0.2) ≈ 0.6. After it, 0.5 gives (0.5 - 0.333) / (1 - 0.333) ≈ 0.25.
    /// Single-phase runs pass value through unchanged.
    /// </summary>
    private float MapAnimationTimeToPhaseTime(float animationT)
    {
        float phaseT;
        //if we are a two phase xp increase: 
        if (_isTwoPhase)
        {
            //and is in our second phase:
            //i.e. we have leveled up
            if (_hasTriggeredLevelUp)
            {
                phaseT = Mathf.InverseLerp(_secondPhaseT, 1, animationT);
            }
            //i.e. we are not leveled up yet
            else
            {
                phaseT = Mathf.InverseLerp(0, _secondPhaseT, animationT);
            }
        }
        else
        {
            phaseT = animationT;
        }

        return phaseT;
    }
}
