using System;
using SBM.DependencyInjection;

namespace Source.Game.Home.Play
{
	/// <summary>
	/// Fills the play view with a button for each visible playlist and starts a quick match for the one selected
	/// </summary>
	public interface IPlayController : IInitialize, IDisposable
	{
	}
}
