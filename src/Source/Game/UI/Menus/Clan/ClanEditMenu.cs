/*
 * Screen for creating a new clan or editing an existing one, where both layouts edit a single
 * working ClanData held in the ClanEditContext. OnMenuTransitionIn picks the layout and the
 * working copy. Populate copies that clan into the fields and pickers, and the input callbacks
 * write each change straight back into the working clan. Confirm validates, runs CreateClan or
 * EditClan on RemoteCache behind a spinner, and on success fetches the full clan with members and
 * scrolls to the clan screen. Name change and tag customization are pushed as separate screens
 * that receive the same working clan object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SBM.DependencyInjection;
using Source.Core.Caches;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.Clan;
using Source.Game.Atlases;
using Source.Game.UI.Menus.Armory;
using Source.Game.UI.Menus.CustomGames;
using Source.Game.UI.Signals;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Clan
{
    public sealed class ClanEditMenu : MenuView, IDisposable
    {
        /// <summary>
        /// Tag colors are indices 0..15 and symbols 1..60, as rolled by RandomizeClanTag, and
        /// Populate treats a symbol of 0 as no tag yet.
        /// </summary>
        private const int ClanColorCount = 16;
        private const int ClanSymbolCount = 60;
        /// <summary>
        /// Longest tag OnTagChanged accepts; longer text is rejected there and never stored in the
        /// working clan.
        /// </summary>
        private const int ClanTagMaxLength = 4;

        /// <summary>
        /// Placeholder tag text written by Populate when it rolls a fresh tag for a clan whose
        /// TagSymbol is 0.
        /// </summary>
        private const string DefaultClan = "CLAN";
        private const string CreateClanText = "CREATE A CLAN";
        private const string EditClanText = "EDIT CLAN";

        /// <summary>
        /// Choices for the required valor picker, which works in indices into this array, so
        /// Populate maps the clan's MinValor to an index and OnMinValorChanged maps the index back
        /// to a value.
        /// </summary>
        private static readonly int[] MinValorOptions =
        {
            0, 500, 600, 700, 800, 900, 1000, 1100, 1200, 1300, 1400, 1500, 1600, 1700, 1800,
            1900, 2000, 2100, 2200, 2300, 2400, 2500, 2600, 2700, 2800, 2900, 3000
        };

        /// <summary>
        /// Picker labels built once in Awake: the valor values as text, and the clan type names
        /// without the first enum value.
        /// </summary>
        private List<string> _minValorStringOptions;
        private List<string> _clanTypeStringOptions;

        /// <summary>
        /// True when no InputClan was given, so a new clan is being made. It picks the header, the
        /// editable or read-only name and tag fields, the price row, and whether confirm creates or
        /// edits.
        /// </summary>
        private bool _isCreateLayout;
        /// <summary>
        /// Context from the last transition in; its WorkingClan is the object every callback edits
        /// and that confirm sends.
        /// </summary>
        private ClanEditContext _context;
        
        [SerializeField]
        private TMP_Text _headerText;

        [SerializeField]
        private TMP_InputField _createNameText;
        
        [SerializeField]
        private TMP_Text _editNameText;
        
        [SerializeField]
        private PressedButton _changeNameButton;
        
        [SerializeField]
        private TMP_InputField _mottoText;

        [SerializeField]
        private TMP_InputField _createTagText;
        
        [SerializeField]
        private TMP_Text _editTagText;

        [SerializeField]
        private ClanTag _clanTag;
        
        [SerializeField]
        private PressedButton _tagCustomizeButton;
        
        [SerializeField]
        private PressedButton _tagRandomizeButton;
        
        [SerializeField]
        private IteratingListView _clanType;
        
        [SerializeField]
        private IteratingListView _requiredValor;
        
        [SerializeField]
        private PressedButton _confirmButton;
    
        [SerializeField]
        private SpinnerTarget _confirmSpinnerTarget;
        
        [SerializeField]
        private GameObject _priceLayout;
        
        [SerializeField]
        private TMP_Text _priceText;

        [Inject]
        private ClanAtlas ClanAtlas { get; set; }
        
        [Inject]
        private CustomColors CustomColors { get; set; }

        [Inject]
        private BlockingMessage BlockingMessage { get; set; }

        [Inject]
        private Spinner Spinner { get; set; }

        [Inject]
        private IClientAPIService APIService { get; set; }
        
        [Inject]
        private IPlayerCache PlayerCache { get; set; }
        
        [Inject]
        private RemoteCache RemoteCache { get; set; }

        [Inject]
        private BlockingMessage Message { get; set; }

        [Inject]
        private CurrencyView CurrencyView { get; set; }

        /// <summary>
        /// Subscribes each button and input that is assigned, and Dispose removes the same set. The
        /// tag field listens to onValueChanged so every keystroke is uppercased, while name and
        /// motto are stored only on end edit. Option strings are built here once because they
        /// depend only on constants and the enum.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            if (_changeNameButton != null)
            {
                _changeNameButton.onClick.AddListener(OnNameChangePressed);
            }
            
            if (_tagCustomizeButton != null)
            {
                _tagCustomizeButton.onClick.AddListener(OnTagCustomizePressed);
            }
            
            if (_tagRandomizeButton != null)
            {
                _tagRandomizeButton.onClick.AddListener(OnTagRandomizePressed);
            }
            
            if (_confirmButton != null)
            {
                _confirmButton.onClick.AddListener(OnConfirmPressed);
            }

            if (_createNameText != null)
            {
                _createNameText.onEndEdit.AddListener(OnCreateNameEdited);
            }
            
            if (_mottoText != null)
            {
                _mottoText.onEndEdit.AddListener(OnMottoEdited);
            }

            if (_createTagText != null)
            {
                _createTagText.onValueChanged.AddListener(OnTagChanged);
            }

            _minValorStringOptions = new List<string>(MinValorOptions.Length);
            for (int i = 0; i < MinValorOptions.Length; i++)
            {
                _minValorStringOptions.Add(MinValorOptions[i].ToString());
            }
            _clanTypeStringOptions = GetClanTypeStrings();
        }

        /// <summary>
        /// An existing WorkingClan is kept as it is, so its unsaved edits persist, and the layout
        /// follows whether InputClan is set. With neither clan, a blank ClanData starts the create
        /// layout. With only InputClan, a Clone of it becomes the working clan, so the callbacks
        /// write to the clone rather than to InputClan.
        /// </summary>
        protected override void OnMenuTransitionIn(object menuContext)
        {
            _context = menuContext as ClanEditContext;

            // Without a context the screen is left unpopulated.
            if (_context == null)
            {
                LogError("A ClanEditContext is required for this screen");
                return;
            }
            
            if (_context.WorkingClan != null)
            {
                _isCreateLayout = _context.InputClan == null;
            }
            else if (_context.InputClan == null)
            {
                _isCreateLayout = true;
                _context.WorkingClan = new ClanData();
            }
            else
            {
                _isCreateLayout = false;
                _context.WorkingClan = _context.InputClan.Clone();
            }

            Populate();
        }
        
        /// <summary>
        /// Removes the listeners added in Awake and drops the injected references.
        /// </summary>
        public void Dispose()
        {
            if (_changeNameButton != null)
            {
                _changeNameButton.onClick.RemoveListener(OnNameChangePressed);
            }
            
            if (_tagCustomizeButton != null)
            {
                _tagCustomizeButton.onClick.RemoveListener(OnTagCustomizePressed);
            }
            
            if (_tagRandomizeButton != null)
            {
                _tagRandomizeButton.onClick.RemoveListener(OnTagRandomizePressed);
            }
            
            if (_confirmButton != null)
            {
                _confirmButton.onClick.RemoveListener(OnConfirmPressed);
            }
            
            if (_createNameText != null)
            {
                _createNameText.onEndEdit.RemoveListener(OnCreateNameEdited);
            }
            
            if (_mottoText != null)
            {
                _mottoText.onEndEdit.RemoveListener(OnMottoEdited);
            }

            if (_createTagText != null)
            {
                _createTagText.onValueChanged.RemoveListener(OnTagChanged);
            }
            
            ClanAtlas = null;
            CustomColors = null;
            BlockingMessage = null;
            Spinner = null;
            APIService = null;
            PlayerCache = null;
            RemoteCache = null;
            Message = null;
            CurrencyView = null;
        }

        /// <summary>
        /// Pushes the working clan into every widget and is the only place the layout flag is
        /// applied to the UI.
        /// </summary>
        private void Populate()
        {
            if (_context == null || _context.WorkingClan == null)
            {
                return;
            }
            
            if (_headerText != null)
            {
                if (_isCreateLayout)
                {
                    _headerText.text = CreateClanText;
                }
                else
                {
                    _headerText.text = EditClanText;
                }
            }

            _priceLayout.SetActive(_isCreateLayout);

            // A TagSymbol of 0 means no symbol is set, so a random tag is rolled and the
            // placeholder text is filled in before the tag fields are populated below.
            if (_context.WorkingClan.TagSymbol == 0)
            {
                RandomizeClanTag();
                _context.WorkingClan.tag = DefaultClan;
            }

            if (_createNameText != null)
            {
                _createNameText.gameObject.SetActive(_isCreateLayout);
                _createNameText.text = _context.WorkingClan.Name;
            }
            
            if (_editNameText != null)
            {
                _editNameText.gameObject.SetActive(!_isCreateLayout);
                _editNameText.text = _context.WorkingClan.Name;
            }
            
            if (_changeNameButton != null)
            {
                _changeNameButton.gameObject.SetActive(!_isCreateLayout);
            }
            
            if (_mottoText != null)
            {
                _mottoText.text = _context.WorkingClan.Motto;
            }

            if (_createTagText != null && _editTagText != null)
            {
                _createTagText.gameObject.SetActive(_isCreateLayout);
                _editTagText.gameObject.SetActive(!_isCreateLayout);

                if (_isCreateLayout)
                {
                    // Only the visible tag field gets the text: the create field is editable,
                    // while the edit one is a plain label.
                    _createTagText.text = _context.WorkingClan.tag;
                }
                else
                {
                    _editTagText.text = _context.WorkingClan.tag;
                }
            }

            if (_clanType != null)
            {
                // The first element in the enum is the "Unassigned" type which shouldn't be presented to the player.
                int index = Mathf.Max(0, (int) _context.WorkingClan.ClanType - 1);
                // The picker index is the enum value minus one, clamped at 0. A ClanType of 0
                // gives -1 and shows index 0, the first listed type, and OnClanTypeChanged adds
                // the one back.
                _clanType.Init(OnClanTypeChanged, index, _clanTypeStringOptions);
            }

            if (_requiredValor != null)
            {
                // A MinValor not in MinValorOptions, for example 750, gives IndexOf -1, which is
                // clamped to 0, so the picker shows 0 while the clan keeps 750 until the player
                // picks a value.
                int index = Array.IndexOf(MinValorOptions, _context.WorkingClan.MinValor);
                index = Mathf.Max(0, index);
                _requiredValor.Init(OnMinValorChanged, index, _minValorStringOptions);
            }
            
            // The tag preview is redrawn last, after the possible random roll above.
            RefreshClanTag();
        }

        /// <summary>
        /// Redraws the tag preview from the working clan and is called after every tag change.
        /// </summary>
        private void RefreshClanTag()
        {
            if (_clanTag != null && _context != null && _context.WorkingClan != null)
            {
                _clanTag.Populate(ClanAtlas, CustomColors, _context.WorkingClan);
            }
        }

        private void RandomizeClanTag()
        {
            if (_context == null || _context.WorkingClan == null)
            {
                return;
            }
            
            // Color 2 is drawn from 15 values and shifted past color 1 so the two never match.
            // With TagColor1 = 5, a roll of 4 stays 4 and a roll of 5 becomes 6, so the results
            // cover 0..15 except 5. Unity's integer Random.Range excludes its max.
            _context.WorkingClan.TagColor1 = UnityEngine.Random.Range(0, ClanColorCount);
            int color2 = UnityEngine.Random.Range(0, ClanColorCount - 1);
            if (color2 >= _context.WorkingClan.TagColor1)
            {
                color2++;
            }
            _context.WorkingClan.TagColor2 = color2;
            // Symbol range is 1..60 inclusive and never 0, so a randomized clan is not rolled
            // again by Populate's TagSymbol check.
            _context.WorkingClan.TagSymbol = UnityEngine.Random.Range(1, ClanSymbolCount + 1);
        }

        /// <summary>
        /// Checks name, then motto, then tag. Only the first empty one is reported in a blocking
        /// message, and a false result stops OnConfirmPressed before any request is sent.
        /// </summary>
        private bool ValidateClan()
        {
            bool isClanValid = true;
            
            if (string.IsNullOrEmpty(_context.WorkingClan.Name))
            {
                BlockingMessage.Display("Please enter a clan name");
                isClanValid = false;
            }
            else if (string.IsNullOrEmpty(_context.WorkingClan.Motto))
            {
                BlockingMessage.Display("Please enter a motto");
                isClanValid = false;
            }
            else if (string.IsNullOrEmpty(_context.WorkingClan.tag))
            {
                BlockingMessage.Display("Please enter a clan tag");
                isClanValid = false;
            }

            return isClanValid;
        }
    
        /// <summary>
        /// Builds labels for enum values 1 to length-1 by casting the loop counter, so label k
        /// stands for ClanType k+1, which is the mapping OnClanTypeChanged relies on.
        /// </summary>
        private static List<string> GetClanTypeStrings()
        {
            Array clanTypes = Enum.GetValues(typeof(ClanType));
            int length = clanTypes.Length;

            // The first element in the enum is the "Unassigned" type which shouldn't be presented to the player.
            List<string> stringOptions = new List<string>(length);
            for (int i = 1; i < length; i++)
            {
                stringOptions.Add(((ClanType) i).GetName());
            }

            return stringOptions;
        }
        
        #region Callbacks

        private void OnNameChangePressed()
        {
            if (_context != null && _context.WorkingClan != null)
            {
                // The name change happens on a pushed screen that receives the same working clan
                // object.
                _requestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.ClanNameChange, true, _context.WorkingClan);
            }
        }

        /// <summary>
        /// Stores the name only when editing ends, not on every keystroke.
        /// </summary>
        private void OnCreateNameEdited(string text)
        {
            if (_context != null && _context.WorkingClan != null)
            {
                _context.WorkingClan.Name = text;
            }
        }
        
        private void OnMottoEdited(string text)
        {
            if (_context != null && _context.WorkingClan != null)
            {
                _context.WorkingClan.Motto = text;
            }
        }

        /// <summary>
        /// Runs on every keystroke in the create tag field.
        /// </summary>
        private void OnTagChanged(string text)
        {
            // Text over four characters is not stored, and the working tag keeps its last value.
            if (text.Length > ClanTagMaxLength)
            {
                LogError("The clan should not be able to exceed the max length");
                return;
            }
            
            // We use value changed instead of on end edit since that just changes the request to uppercase and forcing
            // the player to focus on some other UI to get it to set/trigger.
            _createTagText.text = _createTagText.text.ToUpper();
            
            if (_context != null && _context.WorkingClan != null)
            {
                // The working tag is stored uppercased, so "ab" becomes "AB", matching the field.
                _context.WorkingClan.tag = text.ToUpper();
            }
            
            RefreshClanTag();
        }

        private void OnTagCustomizePressed()
        {
            if (_context != null && _context.WorkingClan != null)
            {
                // Symbol and colors are picked on a pushed screen that receives the same working
                // clan object.
                _requestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.ClanTagEdit, true, _context.WorkingClan);
            }
        }
        
        private void OnTagRandomizePressed()
        {
            RandomizeClanTag();
            RefreshClanTag();
        }

        /// <summary>
        /// The spinner on the confirm button stays on until the create or edit callback returns.
        /// Whether this creates or edits follows the layout flag set on transition in.
        /// </summary>
        private void OnConfirmPressed()
        {
            if (ValidateClan())
            {
                if (Spinner != null)
                {
                    Spinner.SetIsSpinning(true, _confirmSpinnerTarget, true);
                }

                if (_isCreateLayout)
                {
                    RemoteCache.CreateClan(_context.WorkingClan, OnClanCreated);
                }
                else
                {
                    RemoteCache.EditClan(_context.WorkingClan, OnClanEdited);
                }
            }
        }
        
        /// <summary>
        /// A success does not leave the screen yet, because OnOpenClanRoster restarts the spinner
        /// and fetches the full clan first. The currency display is refreshed only after creation,
        /// which is the layout that shows a price.
        /// </summary>
        private void OnClanCreated(CreateClanResponse response)
        {
            if (Spinner != null)
            {
                Spinner.SetIsSpinning(false, _confirmSpinnerTarget, true);
            }
            
            if (response.Success)
            {
                OnOpenClanRoster(response.Data.ClanData.Clan.ClanID);
                CurrencyView.Refresh();
            }
            else
            {
                Message.DisplayServerError(response);
            }
        }

        /// <summary>
        /// Same flow as OnClanCreated without the currency refresh. A failure shows the server
        /// error and keeps the player on this screen with their edits.
        /// </summary>
        private void OnClanEdited(EditClanResponse response)
        {
            if (Spinner != null)
            {
                Spinner.SetIsSpinning(false, _confirmSpinnerTarget, true);
            }

            if (response.Success)
            {
                OnOpenClanRoster(response.Data.ClanData.Clan.ClanID);
            }
            else
            {
                Message.DisplayServerError(response);
            }
        }

        /// <summary>
        /// Second request after a successful save; the spinner runs again until OnFullClanReceived.
        /// </summary>
        private void OnOpenClanRoster(int clanID)
        {
            if (Spinner != null)
            {
                Spinner.SetIsSpinning(true, _confirmSpinnerTarget, true);
            }
            
            RemoteCache?.RequestFullClanWithMembers(clanID, OnFullClanReceived);
        }

        /// <summary>
        /// Scrolls to the clan screen only when the full clan came back; null shows an error and
        /// leaves this screen open.
        /// </summary>
        private void OnFullClanReceived(RemoteClanData data)
        {
            if (Spinner != null)
            {
                Spinner.SetIsSpinning(false, _confirmSpinnerTarget, true);
            }
            
            if (data != null)
            {
                _requestActiveMenuSignal?.Fire(ScreenTransitionType.Scroll, ScreenId.Clan, true);
            }
            else
            {
                Message.Display("Could not retrieve clan");
            }
        }

        /// <summary>
        /// Maps the picker index back to the enum by adding one, so index 0 stores ClanType 1 and a
        /// value of 0 can never be chosen here.
        /// </summary>
        private void OnClanTypeChanged(int index)
        {
            if (index < 0 || index > _clanTypeStringOptions.Count)
            {
                LogError("You should not be able to select an index outside the array");
                return;
            }

            if (_context != null && _context.WorkingClan != null)
            {
                _context.WorkingClan.ClanType = (ClanType) (index + 1);
            }
        }
        
        /// <summary>
        /// Stores the option value, not the index, so index 3 stores 700.
        /// </summary>
        private void OnMinValorChanged(int index)
        {
            if (index < 0 || index >= MinValorOptions.Length)
            {
                LogError("You should not be able to select an index outside the array");
                return;
            }

            if (_context != null && _context.WorkingClan != null)
            {
                _context.WorkingClan.MinValor = MinValorOptions[index];
            }
        }
        
        #endregion
    }
}
