/*
 * Looks up input icons by fixed sprite names in a supplied SpriteAtlas, covering mouse buttons,
 * the mouse scroll direction and the four arrow keys. Each method takes the atlas per call and
 * keeps no state; every method calls into the atlas directly, so it must not be null.
 */
using UnityEngine;
using UnityEngine.U2D;

namespace Source.Game.UI {
	public static class UISpriteHelper {
		private static readonly string MouseLeft = "IconMouseLeft";
		private static readonly string MouseRight = "IconMouseRight";
		private static readonly string MouseMiddle = "MouseMiddle";
		private static readonly string MouseScrollUp = "IconMouseScrollUp";
		private static readonly string MouseScrollDown = "IconMouseScrollDown";
		private static readonly string MouseButton4 = "IconMouse4";
		private static readonly string MouseButton5 = "IconMouse5";

		private static readonly string UpArrow = "IconArrowUp";
		private static readonly string LeftArrow = "IconArrowLeft";
		private static readonly string RightArrow = "IconArrowRight";
		private static readonly string DownArrow = "IconArrowDown";
		
		public static Sprite GetMouseButtonIcon(SpriteAtlas atlas, KeyCode keyCode) {
			Sprite sprite = null;
			
			// Only Mouse0, Mouse1, Mouse2, Mouse4 and Mouse5 have icon names; any other key code,
			// Mouse3 and Mouse6 included, logs an error and yields null.
			switch (keyCode) {
				case KeyCode.Mouse0:
					sprite = atlas.GetSprite(MouseLeft);
					break;
				case KeyCode.Mouse1:
					sprite = atlas.GetSprite(MouseRight);
					break;
				case KeyCode.Mouse2:
					sprite = atlas.GetSprite(MouseMiddle);
					break;
				case KeyCode.Mouse4:
					sprite = atlas.GetSprite(MouseButton4);
					break;
				case KeyCode.Mouse5:
					sprite = atlas.GetSprite(MouseButton5);
					break;
				default:
					Debug.LogError($"Mouse button not found in atlas! KeyCode: {keyCode}");
					break;
			}
			
			return sprite;
		}

		public static Sprite GetMouseAxisIcon(SpriteAtlas atlas, bool up) {
			// true selects the scroll-up icon and false the scroll-down icon.
			return atlas.GetSprite(up ? MouseScrollUp : MouseScrollDown);
		}

		public static Sprite GetArrowIcon(SpriteAtlas atlas, KeyCode keyCode) {
			Sprite sprite = null;

			if (keyCode == KeyCode.UpArrow) {
				sprite = atlas.GetSprite(UpArrow);
			}
			else if (keyCode == KeyCode.LeftArrow) {
				sprite = atlas.GetSprite(LeftArrow);
			}
			else if (keyCode == KeyCode.DownArrow) {
				sprite = atlas.GetSprite(DownArrow);
			}
			else if (keyCode == KeyCode.RightArrow) {
				sprite = atlas.GetSprite(RightArrow);
			}

			// Key codes other than the four arrows return null without logging, unlike
			// GetMouseButtonIcon.
			return sprite;
		}
	}
}
