/*
 * Initializable, disposable player effect: Display takes show and isLocalPlayer flags, ChangeAlpha
 * takes an int amount, and Parent takes a Transform.
 */
using System;
using SBM.DependencyInjection;
using UnityEngine;

namespace Source.Game.VisualEffects.Player
{
	public interface IPlayerVisualEffect : IInitialize, IDisposable
	{
        void Display(bool show, bool isLocalPlayer);
        void ChangeAlpha(int currentAmount);
        void Parent(Transform transform);
    }
}
