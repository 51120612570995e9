/*
 * Maps each supported currency type to the sprite and colour assigned to it in a Unity asset,
 * which is created through the Data/Currencies asset menu. ToSprite and ToColor switch over the
 * same two cases, Gold and Paragon. Adding a currency type therefore means adding a serialized
 * field and a case to both methods. CurrencyInstaller registers one instance of the asset as a
 * shared singleton.
 */
using Source.Core.WebServices.Data;
using UnityEngine;

namespace Source.Core.Util
{
    [CreateAssetMenu(menuName = "Data/Currencies")]
    public sealed class Currencies : ScriptableObject
    {
        [SerializeField]
        private Sprite _goldSprite;
        [SerializeField]
        private Color _goldColor;

        [SerializeField]
        private Sprite _paragonSprite;
        [SerializeField]
        private Color _paragonColor;

        public Sprite ToSprite(CurrencyType type)
        {
            // Stays null for an unknown type, so the caller gets null after the error is logged.
            Sprite sprite = null;
            switch (type)
            {
                case CurrencyType.Gold:
                    {
                        sprite = _goldSprite;
                        break;
                    }
                case CurrencyType.Paragon:
                    {
                        sprite = _paragonSprite;
                        break;
                    }
                default:
                    {
                        Debug.LogError($"Unknown currency type: {type}");
                        break;
                    }
            }

            return sprite;
        }

        public Color ToColor(CurrencyType type)
        {
            // For an unknown type, the default Color is returned after logging, with all four
            // channels zero.
            Color color = default;
            switch (type)
            {
                case CurrencyType.Gold:
                    {
                        color = _goldColor;
                        break;
                    }
                case CurrencyType.Paragon:
                    {
                        color = _paragonColor;
                        break;
                    }
                default:
                    {
                        Debug.LogError($"Unknown currency type: {type}");
                        break;
                    }
            }

            return color;
        }
    }
}
