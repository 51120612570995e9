/*
 * Disposable effect service: a read-only effect list, loading of one or all effects, an
 * AssetsLoaded event, and Play overloads that each return an int.
 */
using SBM;
using UnityEngine;
using System;
using System.Collections.ObjectModel;
using Source.Game.Data;

namespace Source.Game.VisualEffects
{
    public delegate void VisualEffectAssetsLoadedHandler();
    public interface IVisualEffectService : IDisposable
	{
		event VisualEffectAssetsLoadedHandler AssetsLoaded;

		ReadOnlyCollection<IVisualEffectData> Effects { get; }

		/// <summary>
		/// Plays by ID, by data, or by data with a rotation; isLocalPlayer defaults to false in all
		/// three overloads.
		/// </summary>
		int Play(int visualEffectID, Vector3 localPosition, bool isLocalPlayer = false);
		int Play(IVisualEffectData visualEffect, Vector3 localPosition, bool isLocalPlayer = false);
		int Play(IVisualEffectData visualEffect, Vector3 localPosition, Quaternion rotation, bool isLocalPlayer = false);

		void Load(IVisualEffectData visualEffect);

		void LoadVisualEffects();
    }
}
