/*
 * Holds the game's fixed colour palette as one ScriptableObject asset. Its values are set in the
 * Unity inspector and read through read-only properties. Three small serializable classes group
 * related colours: colours for each button state, colours for each weapon rarity card and colours
 * for each store entry. These are nested as fields inside CustomColors. CustomColorInstaller binds
 * one such asset as a shared instance, so every consumer reads the same values. Plain Color
 * properties return copies because Color is a struct, while the nested palettes and the clan array
 * are returned by reference.
 */
using System;
using UnityEngine;

namespace Source.Core.Util
{
    /// <summary>
    /// Holds four colours for one visual button state. Each colour starts as white, so a state left
    /// unset in the inspector still draws visibly. The fields are private, so consumers can only
    /// read them through the getters.
    /// </summary>
    [Serializable]
    public sealed class ButtonState
    {
        [SerializeField]
        private Color _background = Color.white;
        [SerializeField]
        private Color _glow = Color.white;
        [SerializeField]
        private Color _stroke = Color.white;
        [SerializeField]
        private Color _text = Color.white;

        public Color Background { get => _background; }
        public Color Glow { get => _glow; }
        public Color Text { get => _text; }
        public Color Stroke { get => _stroke; }
    }

    /// <summary>
    /// Holds the colours for one weapon rarity card. Unlike ButtonState, its fields are public and
    /// writable. Any code holding the instance returned by CustomColors can therefore change the
    /// colours that every other reader sees. Fields left untouched in the inspector keep Color's
    /// default of all zeros, which is fully transparent.
    /// </summary>
    [Serializable]
    public sealed class WeaponCardPalette
    {
        [SerializeField]
        public Color WeaponName;
        [SerializeField]
        public Color NameBar;
        [SerializeField]
        public Color Stroke;
        [SerializeField]
        public Color TriHexBackground;
        [SerializeField]
        public Color TriHexStroke;
        [SerializeField]
        public Color TriHexGlow;
        [SerializeField]
        public Color CounterTriHexBackground;
        [SerializeField]
        public Color ModName;
    }

    /// <summary>
    /// Holds the text and backing colour pair for one kind of store entry. CustomColors keeps seven
    /// of these: one per rarity, plus blueprint, gold and paragon entries. Its fields are public
    /// and writable, like those of WeaponCardPalette.
    /// </summary>
    [Serializable]
    public class StoreEntryPalette
    {
        [SerializeField]
        public Color TextColor;
        [SerializeField]
        public Color BackingColor;
    }

    /// <summary>
    /// The serialized fields are private and only the getters are public, so runtime code cannot
    /// reassign a palette entry; only the inspector edits them. Unity stores each value under its
    /// field's name. Renaming a field such as _darkGray or _leaderbaordExpandedColor drops the
    /// saved value until it is set again in the inspector.
    /// </summary>
    public sealed class CustomColors : ScriptableObject
    {
        [SerializeField]
        private Color _invalid;
        [SerializeField]
        private Color _disabled;
        [SerializeField]
        private Color _black;
        [SerializeField]
        private Color _white;
        [SerializeField]
        private Color _yellow;
        [SerializeField]
        private Color _lightGrey;
        [SerializeField]
        private Color _grey;
        [SerializeField]
        private Color _darkGray;
        [SerializeField]
        private Color _red;
        [SerializeField]
        private Color _blue;
        [SerializeField]
        private Color _green;
        [SerializeField]
        private Color _teal;
        [SerializeField]
        private Color _gold;
        [SerializeField]
        private Color _purple;
        [SerializeField]
        private Color _yellowName;
        [SerializeField]
        private Color _redNames;
        [SerializeField]
        private Color _blueNames;
        [SerializeField]
        private Color _damageRecieved;
        [SerializeField]
        private Color _damageDealt;
        [SerializeField]
        private Color _categoryBar;
        [SerializeField]
        private Color _categoryTrim;
        [SerializeField]
        private Color _ammoCircleFill;
        [SerializeField]
        private Color _ammoCircleOverHeat;
        /// <summary>
        /// Read through InvisibilityTint, not a property matching its own name.
        /// </summary>
        [SerializeField]
        private Color _playerInvisibleColor;

        /// <summary>
        /// Header attributes only group fields in the inspector and have no effect at runtime.
        /// Shield, double damage, invisibility and health each have one colour here and a separate
        /// text colour under Pickup Notification.
        /// </summary>
        [Header("Screen Flash")]
        [SerializeField]
        private Color _killed;
        [SerializeField]
        private Color _died;
        [SerializeField]
        private Color _activatePerk;
        [SerializeField]
        private Color _pickedUpShield;
        /// <summary>
        /// Backing field of PickedUpDoubleDamage; the field name and property name differ, so
        /// search by the property when tracing uses.
        /// </summary>
        [SerializeField]
        private Color _pickupUpDoubleDamage;
        [SerializeField]
        private Color _pickedUpInvisibility;
        [SerializeField]
        private Color _pickedUpHealth;

        [Header("Pickup Notification")]
        [SerializeField]
        private Color _shieldText;
        [SerializeField]
        private Color _doubleDamageText;
        [SerializeField]
        private Color _invisibilityText;
        [SerializeField]
        private Color _healthText;

        [Header("Perk button")]
        [SerializeField]
        private Color _perkCooldown;

        [Header("Scoreboard")]
        [SerializeField]
        private Color _scoreboardTeam1;
        [SerializeField]
        private Color _scoreboardTeam2;

        /// <summary>
        /// One palette per rarity. Common, Rare, Epic and Legendary return these shared instances,
        /// not copies.
        /// </summary>
        [Header("Rarities")]
        [SerializeField]
        private WeaponCardPalette _common;
        [SerializeField]
        private WeaponCardPalette _rare;
        [SerializeField]
        private WeaponCardPalette _epic;
        [SerializeField]
        private WeaponCardPalette _legendary;

        [Header("Weapon Selection")]
        [SerializeField]
        private Color _redModStat;
        [SerializeField]
        private Color _greenModStat;
        /// <summary>
        /// Read through EquippButtonState. DisabledState below is a fourth, separate ButtonState,
        /// not a flag on the other three.
        /// </summary>
        [SerializeField]
        private ButtonState _equipButtonState;
        [SerializeField]
        private ButtonState _recycleButtonState;
        [SerializeField]
        private ButtonState _craftButtonState;
        [SerializeField]
        private ButtonState _disabledState;

        [Header("Profile")]
        [SerializeField]
        private Color _profilePositiveColor;
        [SerializeField]
        private Color _profileNegativeColor;

        [Header("Leaderboard")]
        [SerializeField]
        private Color _leaderboardHighlightColor;
        [SerializeField]
        private Color _leaderboardUnexpandedColor;
        [SerializeField]
        private Color _leaderbaordExpandedColor;
        [SerializeField]
        private Color _leaderboardGoldColor;
        [SerializeField]
        private Color _leaderboardSilverColor;
        [SerializeField]
        private Color _leaderboardBronzeColor;

        [Header("Friends")]
        [SerializeField]
        private Color _friendOnlineColor;
        [SerializeField]
        private Color _friendInGameColor;
        [SerializeField]
        private Color _friendOfflineColor;

        [Header("Clans")]
        [SerializeField]
        private Color[] _clanColors;

        [Header("Badges")]
        [SerializeField]
        private Color _badgeLockedTintColor;

        /// <summary>
        /// The gold and paragon entries here are separate from the gold and paragon sprite and
        /// colour held in the Currencies asset.
        /// </summary>
        [Header("Store")]
        [SerializeField]
        private StoreEntryPalette _storeEntryCommon;
        [SerializeField]
        private StoreEntryPalette _storeEntryRare;
        [SerializeField]
        private StoreEntryPalette _storeEntryEpic;
        [SerializeField]
        private StoreEntryPalette _storeEntryLegendary;
        [SerializeField]
        private StoreEntryPalette _storeEntryBlueprint;
        [SerializeField]
        private StoreEntryPalette _storeEntryGold;
        [SerializeField]
        private StoreEntryPalette _storeEntryParagon;

        /// <summary>
        /// Color is a struct, so each Color getter returns a copy, and changing the returned value
        /// never alters the asset.
        /// </summary>
        public Color Invalid { get => _invalid; }
        public Color Disabled { get => _disabled; }
        public Color Black { get => _black; }
        public Color White { get => _white; }
        public Color Yellow { get => _yellow; }
        public Color LightGrey { get => _lightGrey; }
        public Color Grey { get => _grey; }
        /// <summary>
        /// Reads _darkGray; the property and field are spelled differently.
        /// </summary>
        public Color DarkGrey { get => _darkGray; }
        public Color PerkCooldown { get => _perkCooldown; }
        public Color Red { get => _red; }
        public Color Green { get => _green; }
        public Color Blue { get => _blue; }
        public Color Gold { get => _gold; }
        public Color Purple { get => _purple; }
        public Color YellowName { get => _yellowName; }
        public Color RedNames { get => _redNames; }
        public Color BlueNames { get => _blueNames; }
        public Color DamagedRecieved { get => _damageRecieved; }
        public Color DamageDealt { get => _damageDealt; }
        public Color CategoryBar { get => _categoryBar; }
        public Color CategoryTrim { get => _categoryTrim; }
        public Color AmmoCircleFill { get => _ammoCircleFill; }
        public Color AmmoCircleOverheat { get => _ammoCircleOverHeat; }
        public Color Killed { get => _killed; }
        public Color Died { get => _died; }
        public Color PickedUpShield { get => _pickedUpShield; }
        public Color PickedUpDoubleDamage { get => _pickupUpDoubleDamage; }
        public Color PickedUpInvisibility { get => _pickedUpInvisibility; }
        public Color PickedUpHealth { get => _pickedUpHealth; }
        public Color ActivatePerk { get => _activatePerk; }
        public Color ShieldText { get => _shieldText; }
        public Color DoubleDamageText { get => _doubleDamageText; }
        public Color InvisibilityText { get => _invisibilityText; }
        public Color HealthText { get => _healthText; }
        public Color ScoreboardTeam1 { get => _scoreboardTeam1; }
        public Color ScoreboardTeam2 { get => _scoreboardTeam2; }
        /// <summary>
        /// These getters hand out the shared palette objects themselves, so a write to their public
        /// fields is seen by every reader of this asset.
        /// </summary>
        public WeaponCardPalette Common { get => _common; }
        public WeaponCardPalette Rare { get => _rare; }
        public WeaponCardPalette Epic { get => _epic; }
        public WeaponCardPalette Legendary { get => _legendary; }
        public Color RedModStat { get => _redModStat; }
        public Color GreenModStat { get => _greenModStat; }
        /// <summary>
        /// Reads _equipButtonState.
        /// </summary>
        public ButtonState EquippButtonState { get => _equipButtonState; }
        public ButtonState RecycleButtonState { get => _recycleButtonState; }
        public ButtonState CraftButtonState { get => _craftButtonState; }
        public ButtonState DisabledState { get => _disabledState; }
        public Color ProfilePositiveColor { get => _profilePositiveColor; }
        public Color ProfileNegativeColor { get => _profileNegativeColor; }
        public Color LeaderboardHighlightColor { get => _leaderboardHighlightColor; }
        public Color LeaderboardUnexpandedColor { get => _leaderboardUnexpandedColor; }
        public Color LeaderbaordExpandedColor { get => _leaderbaordExpandedColor; }
        public Color LeaderboardGoldColor { get => _leaderboardGoldColor; }
        public Color LeaderboardSilverColor { get => _leaderboardSilverColor; }
        public Color LeaderboardBronzeColor { get => _leaderboardBronzeColor; }
        public Color FriendOnlineColor { get => _friendOnlineColor; }
        public Color FriendInGameColor { get => _friendInGameColor; }
        public Color FriendOfflineColor { get => _friendOfflineColor; }
        /// <summary>
        /// Reads _playerInvisibleColor, which is declared among the general colours rather than
        /// under a header.
        /// </summary>
        public Color InvisibilityTint { get => _playerInvisibleColor; }
        /// <summary>
        /// Returns the array itself, not a copy.
        /// </summary>
        public Color[] ClanColors { get => _clanColors; }
        public Color BadgeLockedTintColor { get => _badgeLockedTintColor; }
        /// <summary>
        /// Each store getter returns the shared StoreEntryPalette instance, whose public fields any
        /// caller can overwrite.
        /// </summary>
        public StoreEntryPalette StoreEntryCommon { get => _storeEntryCommon; }
        public StoreEntryPalette StoreEntryRare { get => _storeEntryRare; }
        public StoreEntryPalette StoreEntryEpic { get => _storeEntryEpic; }
        public StoreEntryPalette StoreEntryLegendary { get => _storeEntryLegendary; }
        public StoreEntryPalette StoreEntryBlueprint { get => _storeEntryBlueprint; }
        public StoreEntryPalette StoreEntryGold { get => _storeEntryGold; }
        public StoreEntryPalette StoreEntryParagon { get => _storeEntryParagon; }
    }
}
