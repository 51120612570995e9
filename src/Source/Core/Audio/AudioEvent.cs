/*
 * Asset, creatable from Unity's asset menu, that stores the serialized settings for one audio
 * event. It holds the event type, mode, loop flag, two output names with matching selected
 * indices, source parameters, clip list, notes and source limit. ModeType, Loop, AudioSourceParams
 * and Notes can only be read through properties. The other properties also let code overwrite the
 * stored values.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Source.Core.Audio
{
	[CreateAssetMenu]
	public sealed class AudioEvent : ScriptableObject, IAudioEvent
	{
		public AudioEventType EventType { get { return _type; } set { _type = value; }  }

		public AudioModeType ModeType
		{
			get { return _modeType; }
		}

		public bool Loop
		{
			get { return _loop; }
		}

		public int OutputSelectedIndex
		{
			get { return _outputSelectIndex; }
			set { _outputSelectIndex = value; }
		}

		public string Output
		{
			get { return _output; }
			set { _output = value; }
		}

		public int LocalOutputSelectedIndex
		{
			get { return _localSelectedIndex; }
			set { _localSelectedIndex = value; }
		}

		public string LocalOutput
		{
			get { return _localOutput; }
			set { _localOutput = value; }
		}

		public AudioSourceParams AudioSourceParams
		{
			get { return _audioSourceParams; }
		}

		/// <summary>
		/// The setter swaps the whole list reference, so code still holding the old list will not
		/// see clips assigned later.
		/// </summary>
		public List<AudioClip> Clips
		{
			get { return _clips; }
			set { _clips = value; }
		}

		public string Notes
		{
			get { return _notes; }
		}

		public int MaxSources
		{
			get { return _maxSources; }
			set { _maxSources = value; }
		}

		[SerializeField]
		private AudioModeType _modeType;
		[SerializeField]
		private bool _loop;
		[SerializeField]
		private string _output;
		[SerializeField]
		private string _localOutput;
		[SerializeField]
		private AudioSourceParams _audioSourceParams;
		[SerializeField]
		private List<AudioClip> _clips;
		[SerializeField, TextArea]
		private string _notes;
		[SerializeField]
		private AudioEventType _type;
		/// <summary>
		/// These initializers only seed new assets; values saved in an existing asset replace them
		/// on load.
		/// </summary>
		[SerializeField]
		private int _outputSelectIndex = 0;
		[SerializeField]
		private int _localSelectedIndex = 0;
		[SerializeField]
		private int _maxSources = 1;
	}
}
