/*
 * Poolable effect contract: Configure sets its effect data, Play at a position and rotation
 * returns an int, and Stop takes an int hash.
 */
using Source.Game.Data;
using SBM.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.VisualEffects
{
	public interface IVisualEffect : IPoolable
	{
		IVisualEffectData Effect { get; }
		Transform Transform { get; }
		bool IsFinished { get; }
		void Configure(IVisualEffectData effect);
		int Play(Vector3 position, Quaternion rotation);
		void Stop(int hash);
	}
}
