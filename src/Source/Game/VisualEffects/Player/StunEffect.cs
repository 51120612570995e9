/*
 * Shows and hides an animated stun sprite on a player, attaches it under a given transform, and
 * fades it by a percentage.
 */
using SBM;
using UnityEngine;

namespace Source.Game.VisualEffects.Player
{
	public sealed class StunEffect : SBMBehaviour
	{
		private static readonly Vector3
			EffectOffset = new Vector3(x: 0f, y: 0f, z: 0f);

		private const int
			AnimationState = 0;

		#region Events fields

		[SerializeField]
		private SpriteRenderer 
			_renderer;

		[SerializeField]
		private Animator 
			_animator;

		#endregion Event fields

		public void Initialize()
		{
			if (_renderer == null)
			{
				LogError(message: "SpriteRenderer has not been hooked up in the inspector! GameObject: {0}",
				         this.name);
			}

			if (_animator == null)
			{
				LogError(message: "Animator has not been hooked up in the inspector! GameObject: {0}",
				        this.name);
			}
		}

		public void Dispose()
		{
			
		}
		
		public void Display(bool show)
		{

			if (_renderer != null && 
				_animator != null)
			{
				// The renderer's enabled flag doubles as the shown state, so the animation
				// restarts only on a change from hidden to shown, and repeated calls do nothing.
				if (show.Equals(obj: true) && _renderer.enabled.Equals(obj: false))
				{
					_renderer.enabled = true;
				
					_animator.Play(stateNameHash: AnimationState);
				}
				else if (show.Equals(obj: false) && _renderer.enabled.Equals(obj: true))
				{
					_renderer.enabled = false;

					_animator.StopPlayback();
				}
			}
		}

		public void ChangeAlpha(int currentAmount)
		{
			if (_renderer != null)
			{
				// The amount is treated as a percentage: 25 becomes alpha 0.25.
				_renderer.SetAlpha(alpha: (float)currentAmount / 100);
			}
		}

		public void Parent(Transform parent)
		{
			if (parent != null &&
				_transform != null)
			{
				_transform.SetParent(p: parent);

				_transform.localPosition = EffectOffset;
			}
		}
	}
}
