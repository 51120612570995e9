/*
 * Serializable struct pairing an AwardMedalType with two AudioEvent fields, one for the medal and
 * one for the voice.
 */
using NorviRio.Core;
using Source.Core.Audio;

using UnityEngine;

namespace Source.Game.UI.Gameplay.Awards
{
	[System.Serializable]
	public struct AwardAudio
	{
		public AwardMedalType MedalType;
		public AudioEvent MedalAudio;
		public AudioEvent VoiceAudio;

	}
}
