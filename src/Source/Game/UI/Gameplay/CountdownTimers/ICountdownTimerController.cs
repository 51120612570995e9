/*
 * Adds no members of its own, only joining IInitialize and IDisposable under one type.
 */
using System;
using SBM.DependencyInjection;

namespace Source.Game.UI.Gameplay.CountdownTimers
{
    public interface ICountdownTimerController : IInitialize, IDisposable
    {
    }
}
