using SYBEVAN.Bezier;
using SYBEVAN.Tweening;
using UnityEngine;

namespace Source.Game.VisualEffects
{
    public delegate void SpawnAnimationCompleteHandler();
}
