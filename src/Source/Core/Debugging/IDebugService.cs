using SBM.DependencyInjection;
using SBM.Tickers;
using Source.Game.UI;
using System;

namespace Source.Core.Debugging
{
    /// <summary>
    /// Launch access point for various debugging utilities, tools, graphical displays and popups
    /// </summary>
    public interface IDebugService : IInitialize, ITickable, IDisposable, IDisplayable
    {
        /// <summary>
        /// Evaluate current user and validate or invalidate debug menu access
        /// </summary>
        void ValidateAccess();
    }
}
