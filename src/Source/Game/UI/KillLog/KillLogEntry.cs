using SBM;
using SBM.DependencyInjection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.KillLog
{
    public class KillLogEntry : SBMBehaviour, IInitialize
    {
        private const float ExpiredTime = 10f;
        
        // Serialized field references
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private TextMeshProUGUI _shooterName;
        [SerializeField] private Image _weaponImage;
        [SerializeField] private TextMeshProUGUI _victimName;

        private float _expireTime;

        public delegate void EntryExpireHandler(KillLogEntry entry);

        /// <summary>
        /// Fires after the entry has expired
        /// </summary>
        public event EntryExpireHandler EntryExpire;

        /// <inheritdoc cref="IInitialize.Initialize" />
        public void Initialize()
        {
            if (_canvasGroup == null)
            {
                LogError("Canvas group reference not set! GameObject: {0}", name);
            }

            if (_shooterName == null)
            {
                LogError("Shooter name reference not set! GameObject: {0}", name);
            }

            if (_weaponImage == null)
            {
                LogError("Weapon image reference not set! GameObject: {0}", name);
            }

            if (_victimName == null)
            {
                LogError("Victim name reference not set! GameObject: {0}", name);
            }
        }

        private void Update()
        {
            // If this entry has expired and has not been reset
            if (_expireTime > 0.0f && Time.time > _expireTime)
            {
                _expireTime = 0.0f;
                
                // Call any listeners
                EntryExpireHandler entryHandler = EntryExpire;
                entryHandler?.Invoke(this);
            }
        }

        /// <summary>
        /// Change the name of the player that instigated the kill
        /// </summary>
        /// <param name="name">Name of the player</param>
        /// <param name="color">Colour to display the name</param>
        public void ChangeShooterName(string name, Color color)
        {
            if (_shooterName != null)
            {
                _shooterName.SetText(name);
                _shooterName.color = color;
                _shooterName.rectTransform.sizeDelta = _shooterName.GetPreferredValues(name);
            }
        }

        /// <summary>
        /// Change the name of the player that was killed
        /// </summary>
        /// <param name="name">Name of the player</param>
        /// <param name="color">Colour to display the name</param>
        public void ChangeVictimName(string name, Color color)
        {
            if (_victimName != null)
            {
                _victimName.SetText(name);
                _victimName.color = color;
                _victimName.rectTransform.sizeDelta = _victimName.GetPreferredValues(name);
            }
        }
        
        /// <summary>
        /// Change the weapon icon of the entry
        /// </summary>
        /// <param name="image">Sprite of the weapon outline</param>
        public void ChangeWeaponIcon(Sprite image)
        {
            if (_weaponImage != null)
            {
                _weaponImage.sprite = image;
            }
        }
        
        /// <summary>
        /// Toggle visibility of this entry
        /// </summary>
        /// <param name="visible">Visible state, if this is set to false then the entry will
        /// be hidden and reset. If set to true then the entry will expire after a fixed time</param>
        public void SetVisible(bool visible = true)
        {
            if (_canvasGroup != null)
            {
                _canvasGroup.interactable = visible;
                _canvasGroup.alpha = visible ? 1.0f : 0.0f;
            }

            _expireTime = visible ? Time.time + ExpiredTime : 0.0f;
        }
    }
}
