/*
 * Inspector-authored effect description, created from the Data/Visual Effect Data asset menu,
 * exposing its loop flag, light, sub-emitters and audio event read-only.
 */
using Source.Core.Audio;
using Source.Game.Graphics;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.Data
{
	[CreateAssetMenu(menuName = "Data/Visual Effect Data")]
	public sealed class VisualEffectData : VisualInfo, IVisualEffectData
	{
		[SerializeField]
		private bool _looping;

		[SerializeField]
		private AnimatedPointLight _explosionLight;

		[SerializeField]
		private List<SubEmitterData> _emitters;

		[SerializeField]
		private AudioEvent _audioEvent;

		public bool Looping => _looping;

		/// <summary>
		/// Reports the Unity asset's object name rather than a serialized field.
		/// </summary>
		public string Name => base.name;

		public List<SubEmitterData> Emitters => _emitters;

		public AudioEvent AudioEvent => _audioEvent;

		public AnimatedPointLight ExplosionLight => _explosionLight;
	}
}
