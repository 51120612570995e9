/*
 * Shows valor before and after a round. The animated number gets the old value as its start and
 * the new value as its end, and a label shows the signed difference.
 */
#region

using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.Util;
using Source.Game.UI.Menus.Lobby;
using SBM;
using SBM.DependencyInjection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public sealed class ValorContentsView : SBMBehaviour
    {
        #region SerializedFields
        [SerializeField]
        private AE_AnimateNumber _valorTotal;
        [SerializeField]
        private TMP_Text _valorGained;
        #endregion

        #region Awake

        protected override void Awake()
        {
            base.Awake();
            if (_valorTotal == null)
                LogError("_valorTotal is null!");

            if (_valorGained == null)
                LogError("_valorGained is null!");
        }

        #endregion

        #region API
        public void Populate(int oldValor, int newValor)
        {
            if (_valorTotal != null)
            {
                _valorTotal.startValue = oldValor;
                _valorTotal.endValue = newValor;
            }

            if (_valorGained != null)
            {
                int valorGained = newValor - oldValor;
                // Zero and gains get a "+", while a loss already carries its minus sign. For
                // example, 500 to 480 shows "-20", and no change shows "+0".
                string modifier = valorGained >= 0 ? "+" : string.Empty;
                _valorGained.text = modifier + valorGained;
            }
        }
        #endregion
    }
}
