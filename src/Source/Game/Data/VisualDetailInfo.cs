/*
 * Adds a serialized, settable variant number to VisualInfo records, matched alongside ID in
 * variant lookups.
 */
using UnityEngine;

namespace Source.Game.Data
{
	public abstract class VisualDetailInfo : VisualInfo
	{
		[SerializeField]
		protected int _variantID;

		public int VariantID
		{
			get
			{
				return _variantID;
			}
			set
			{
				_variantID = value;
			}
		}
	}
}
