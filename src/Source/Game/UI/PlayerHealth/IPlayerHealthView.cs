/*
 * Disposable health view: takes an int percentage, shows or hides all displays or one chosen by
 * int targetHud, and resets.
 */
using System;
using UnityEngine;


namespace Source.Game.UI.PlayerHealth
{
    public interface IPlayerHealthView : IDisposable
    {
        void UpdateHealthDisplay(int percentage);
        void ShowAllDisplays(bool tween);
        void HideAllDisplays(bool tween);
        void HideTargetDisplay(int targetHud, bool tween);

        void Reset();
    }
}
