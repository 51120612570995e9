using Source.Game.UI.PhotoStudio;

namespace Source.Game.UI
{
	/// <summary>
	/// An interface that provides data about an object that
	/// can be equipped to a pawn (weapon, perk, etc)
	/// </summary>
	public interface IEquippable
	{
		/// <summary>
		/// The ID of the object.
		/// </summary>
		int ID { get; set; }

		/// <summary>
		/// The name of the asset bundle that contains
		/// the various prefab objects.
		/// </summary>
		string AssetBundleName { get; }

		/// <summary>
		/// The prefab to display in menus.
		/// </summary>
		string MenuPrefab { get; }

		/// <summary>
		/// The prefab to display in-game.
		/// </summary>
		string InGamePrefab { get;  }

		/// <summary>
		/// The lower resolution version of the material
		/// used to display the required lighting.
		/// </summary>
		string MaterialLowRes { get; }

		/// <summary>
		/// The higher resolution version of the material
		/// used to display the required lighting.
		/// </summary>
		string MaterialHighRes { get; }

		/// <summary>
		/// High res version of material for situations where we
		/// have an image based lighting map
		/// </summary>
		string MaterialHighResIBL { get;  }

		/// <summary>
		/// Additional Metadata for crafting cards
		/// </summary>
		string CardSprite { get; set; }
		/// <summary>
		/// Settable like CardSprite, so sprite and atlas can be assigned after construction.
		/// </summary>
		string CardSpriteAtlas { get; set; }
		/// <summary>
		/// Getter only, unlike the card sprite pair above.
		/// </summary>
		PhotoSettingsData CardPhotoSettings { get; }
		/// <summary>
		/// Getter only.
		/// </summary>
		string Outline { get; }

		/// <summary>
		/// Additional Team Metadata for VSTV Games
		/// </summary>
		string MaterialTeamOne { get; }
		/// <summary>
		/// Pairs with MaterialTeamOne; implementers supply both team variants.
		/// </summary>
		string MaterialTeamTwo { get; }
		/// <summary>
		/// Getter only.
		/// </summary>
		string CardEffect { get; }
		/// <summary>
		/// Getter only, so card visuals come from the implementer.
		/// </summary>
		string CardBackground { get; }
	}
}
