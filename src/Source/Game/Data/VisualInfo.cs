/*
 * Abstract Visual subtype adding a serialized integer identifier, readable and writable through
 * ID.
 */
using UnityEngine;

namespace Source.Game.Data
{
	public abstract class VisualInfo : Visual
	{
		[SerializeField]
		protected int _id;

		public int ID
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}
	}
}
