/*
 * Selection state for the armory. WeaponID returns the loadout's primary or secondary weapon
 * according to IsPrimary, or -1 when there is no loadout.
 */
using Source.Core.WebServices.Data;

namespace Source.Game.UI.Menus.Armory
{
	public sealed class ArmoryContext
	{
		public LoadoutData Loadout;
		public bool IsPrimary;
		public int ModID;
		public int PerkID;
		public int FlightSuitID;

		public int WeaponID
		{
			get
			{
				if (Loadout == null)
				{
					return -1;
				}

				return IsPrimary ? Loadout.PrimaryID : Loadout.SecondaryID;
			}
		}
	}
}
