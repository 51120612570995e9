using UnityEngine;
using Source.Core.WebServices.Data;
using Source.Game.UI;

namespace Source.Game.Home.Play
{
	public interface IPlayView : IDisplayable
	{
		/// <summary>
		/// Carries the chosen Playlist, so one handler can serve every playlist button.
		/// </summary>
		event UIElementHandler<Playlist> PlaylistSelected;

		/// <summary>
		/// Sets the parent transform of the play view.
		/// </summary>
		void SetParent(Transform parent);

		/// <summary>
		/// Adds the specified playlist button to the view.
		/// </summary>
		/// <param name="button">The button representing the playlist.</param>
		void AddPlaylist(PlaylistButton button);

	}
}
