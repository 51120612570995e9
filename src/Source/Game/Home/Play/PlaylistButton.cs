using SBM.DependencyInjection.Factories;
using Source.Core.WebServices.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.Home.Play
{
	/// <summary>
	/// Represents a playlist button
	/// </summary>
	public sealed class PlaylistButton : PressedButton, IPoolable
	{
		/// <summary>
		/// Data reference
		/// </summary>
		private Playlist _data;

		/// <summary>
		/// Active flag
		/// </summary>
		private bool _active;

		/// <summary>
		/// Title TMPro reference
		/// </summary>
		[SerializeField]
		private TextMeshProUGUI _title;

		/// <summary>
		/// Subtitle TMPro reference
		/// </summary>
		[SerializeField]
		private TextMeshProUGUI _subTitle;

		/// <summary>
		/// Data reference
		/// </summary>
		public Playlist Data
		{
			get { return _data; }
		}

		/// <summary>
		/// Active flag
		/// </summary>
		public bool Active
		{
			get { return _active; }
		}

		/// <summary>
		/// Configures this playlist with the given data
		/// </summary>
		/// <param name="data">Data for playlist</param>
		/// <param name="buttonSprite">Sprite used for this button</param>
		public void Configure(Playlist data, Sprite buttonSprite)
		{
			_data = data;

			// With null data the labels keep whatever text they already had. For a reused pooled
			// button, that is the previous playlist's text.
			if (_data != null)
			{
				if (_title != null)
				{
					_title.text = _data.Name;
				}

				if (_subTitle != null)
				{
					_subTitle.text = _data.Description;
				}
			}

			// The sprite is applied whether or not data is null, so the button's look can change
			// without new playlist data.
			if (image != null)
			{
				image.sprite = buttonSprite;
			}
		}

		/// <summary>
		/// Called when this instance is created
		/// </summary>
		public void Create()
		{
			// IPoolable hook for taking the button out of the pool. Active mirrors the GameObject
			// state, so callers can tell buttons in use from pooled ones.
			_active = true;
			this.gameObject.SetActive(true);
		}

		/// <summary>
		/// Called when this instance is released
		/// </summary>
		public void Release()
		{
			// Returning to the pool hides the button and clears Active. Data is kept until the
			// next Configure.
			_active = false;
			this.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Factory for creating/working with PlaylistButtons
	/// </summary>
	public sealed class PlaylistButtonFactory : MonoFactory<PlaylistButton>
	{
		/// <summary>
		/// Public constructor
		/// </summary>
		/// <param name="prefab">Prefab to wrap in factory</param>
		/// <param name="initialSize">Initial size of the pool</param>
		public PlaylistButtonFactory(PlaylistButton prefab, int initialSize = 10) : base(prefab, initialSizeArg : initialSize)
		{ }
	}
}
