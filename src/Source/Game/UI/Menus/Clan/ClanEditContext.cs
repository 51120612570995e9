/*
 * Holds the clan being edited: InputClan is set once in the constructor and defaults to null, and
 * WorkingClan is freely settable.
 */
#nullable enable
using Source.Core.WebServices.Data;

namespace Source.Game.UI.Menus.Clan
{
    public sealed class ClanEditContext
    {
        public ClanEditContext(ClanData? inputClan = null)
        {
            InputClan = inputClan;
        }

        public ClanData? InputClan { get; private set; }
        public ClanData? WorkingClan { get; set; }
    }
}
