/*
 * A Unity asset, created from the Data menu, that pairs an editor weapon definition with its
 * visual data.
 */
using SBMUnity.WebServices;
using UnityEngine;

namespace Source.Game.Data
{
	[CreateAssetMenu(menuName = "Data/Create Weapon #&w", order = 20)]
	public class WeaponContainer : ScriptableObject
	{
		public EditorWeapon editorWeapon;

		public WeaponVisualData weaponVisualData;
	}
}
