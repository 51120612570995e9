/*
 * Shows a cost on a button using only the first cost entry. The amount goes into the text and the
 * currency sprite into the icon, both tinted with the currency's colour, or with the red stat
 * colour when disabled.
 */
using Source.Core.Util;
using Source.Core.WebServices.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Armory
{
	public sealed class ButtonCost : SBM.SBMBehaviour
	{
		[SerializeField]
		private Image _icon = default;

		[SerializeField]
		private TMP_Text _text = default;

		[SerializeField]
		private Currencies _currencies = default;

		[SerializeField]
		private CustomColors _customColors = default;

		private bool _enabled = default;

		//-----------------------------------------------------------------------------------------
		public void Populate(CurrencyData[] costs, bool enabled = true)
		{
			// Null or empty costs, or a missing currency table, leave the previous display
			// unchanged.
			if (costs != null && _currencies != null && costs.Length > 0)
			{
				var cost = costs[0];
				Color color = enabled ? _currencies.ToColor(cost.Type) : _customColors.RedModStat;

				if (_text != null)
				{
					_text.text = cost.Amount.ToString();
					_text.color = color;
				}

				if (_icon != null)
				{
					_icon.sprite = _currencies.ToSprite(cost.Type);
					_icon.color = color;
				}
			}
		}
	}
}
