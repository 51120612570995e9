/*
 * A visual data asset that adds a subject prefab and the PhotoSettingsData used to photograph it;
 * only the settings are exposed.
 */
namespace Source.Game.UI.PhotoStudio
{
    using UnityEngine;

    [CreateAssetMenu(menuName = "Data/Photographable Helper")]
    public class PhotographableHelper : EquippableVisualData
    {
        [SerializeField]
        private GameObject _subjectPrefab = null;

        [SerializeField]
        private PhotoSettingsData _photoSettingsData = null;

        public PhotoSettingsData PhotoSettingsData { get => _photoSettingsData;}
    }
}
