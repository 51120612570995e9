/*
 * Easing curves a tween can follow; each family offers In, Out and InOut variants, and Linear also
 * offers None.
 */
using UnityEngine;

namespace Source.Core.Tweens {
    
    /// <summary>
    /// Values are implicit, running from 0 for BackIn to 33 for SineInOut, so inserting a member
    /// renumbers every later one.
    /// </summary>
    public enum EasingTypes {
        BackIn,
        BackOut,
        BackInOut,
        BounceIn,
        BounceOut,
        BounceInOut,
        CircIn,
        CircOut,
        CircInOut,
        CubicIn,
        CubicOut,
        CubicInOut,
        ElasticIn,
        ElasticOut,
        ElasticInOut,
        ExpoIn,
        ExpoOut,
        ExpoInOut,
        LinearNone,
        LinearIn,
        LinearOut,
        LinearInOut,
        QuadIn,
        QuadOut,
        QuadInOut,
        QuartIn,
        QuartOut,
        QuartInOut,
        QuintIn,
        QuintOut,
        QuintInOut,
        SineIn,
        SineOut,
        SineInOut
    }
}
