/*
 * Holds one audio source's settings as Unity-serialized private fields. Each field is exposed
 * through a plain get/set property with no checks or clamping, so values set in the inspector or
 * in code are stored exactly as given. Defaults are set on the field declarations.
 */
using System;
using UnityEngine;

namespace Source.Core.Audio
{
    [Serializable]
    public class AudioSourceParams
    {
        /// <summary>
        /// 128 matches the Unity AudioSource default priority, where lower values take precedence
        /// within 0..256.
        /// </summary>
        [SerializeField]
        private int _priority = 128;

        [SerializeField]
        private bool _randomDelay = false;

        [SerializeField]
        private float _delay = 0f;

        [SerializeField]
        private float _minDelay = 0f;

        [SerializeField]
        private float _maxDelay = 0f;

        [SerializeField]
        private float _volume = 1f;

        /// <summary>
        /// _minVolume and _maxVolume both default to 0, unlike _volume, which defaults to 1.
        /// </summary>
        [SerializeField]
        private bool _randomVolume = false;

        [SerializeField]
        private float _minVolume = 0f;

        [SerializeField]
        private float _maxVolume = 0f;

        [SerializeField]
        private float _pitch = 1f;

        [SerializeField]
        private bool _randomPitch = false;

        /// <summary>
        /// -3..3 is the pitch range a Unity AudioSource accepts.
        /// </summary>
        [SerializeField]
        private float _minPitch = -3f;

        [SerializeField]
        private float _maxPitch = 3f;

        /// <summary>
        /// A Unity AudioSource pans from -1 (left) to 1 (right), so 0 is centred.
        /// </summary>
        [SerializeField]
        private float _stereoPan = 0f;

        /// <summary>
        /// In a Unity AudioSource, 0 is fully 2D and 1 is fully 3D.
        /// </summary>
        [SerializeField]
        private float _spatialBlend = 0f;

        [SerializeField]
        private float _reverbZoneMix = 1f;

        [SerializeField]
        private float _dopplerLevel = 1f;

        /// <summary>
        /// Has no initializer, so it starts at the enum's default value.
        /// </summary>
        [SerializeField]
        private AudioRolloffMode _volumeRolloff;

        /// <summary>
        /// 1 and 500 match the Unity AudioSource defaults for min and max distance.
        /// </summary>
        [SerializeField]
        private float _minDistance = 1f;

        [SerializeField]
        private float _maxDistance = 500f;

        public AudioSourceParams()
        {
        }

        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        public bool RandomDelay
        {
            get { return _randomDelay; }
            set { _randomDelay = value; }
        }

        public float Delay
        {
            get { return _delay; }
            set { _delay = value; }
        }

        public float MinDelay
        {
            get { return _minDelay; }
            set { _minDelay = value; }
        }

        public float MaxDelay
        {
            get { return _maxDelay; }
            set { _maxDelay = value; }
        }

        public float Volume
        {
            get { return _volume; }
            set { _volume = value; }
        }

        public bool RandomVolume
        {
            get { return _randomVolume; }
            set { _randomVolume = value; }
        }

        public float MinVolume
        {
            get { return _minVolume; }
            set { _minVolume = value; }
        }

        public float MaxVolume
        {
            get { return _maxVolume; }
            set { _maxVolume = value; }
        }

        public float Pitch
        {
            get { return _pitch; }
            set { _pitch = value; }
        }

        public bool RandomPitch
        {
            get { return _randomPitch; }
            set { _randomPitch = value; }
        }

        public float MinPitch
        {
            get { return _minPitch; }
            set { _minPitch = value; }
        }

        public float MaxPitch
        {
            get { return _maxPitch; }
            set { _maxPitch = value; }
        }

        public float StereoPan
        {
            get { return _stereoPan; }
            set { _stereoPan = value; }
        }

        public float SpatialBlend
        {
            get { return _spatialBlend; }
            set { _spatialBlend = value; }
        }

        public float ReverbZoneMix
        {
            get { return _reverbZoneMix; }
            set { _reverbZoneMix = value; }
        }

        public float DopplerLevel
        {
            get { return _dopplerLevel; }
            set { _dopplerLevel = value; }
        }

        public AudioRolloffMode VolumeRolloff
        {
            get { return _volumeRolloff; }
            set { _volumeRolloff = value; }
        }

        public float MinDistance
        {
            get { return _minDistance; }
            set { _minDistance = value; }
        }

        public float MaxDistance
        {
            get { return _maxDistance; }
            set { _maxDistance = value; }
        }
    }
}
