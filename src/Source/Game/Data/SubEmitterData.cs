/*
 * Serializable inspector pair of a particle system and an emission count, exposed read-only
 * through properties.
 */
using UnityEngine;

namespace Source.Game.Data
{
	[System.Serializable]
	public struct SubEmitterData
	{
		[SerializeField]
		private int _emissionCount;

		[SerializeField]
		private ParticleSystem _particleSystem;

		public int EmissionCount => _emissionCount;

		public ParticleSystem ParticleSystem => _particleSystem;
	}
}
