/*
 * Builds the pool of one projectile prefab. One instance is created far off screen as a template,
 * its renderers get sorting orders, and it is cloned _initialSize times; each clone is released,
 * deactivated and added to the pool. The sorting map and counter are static, so all projectile
 * factories share one shader-to-order table.
 */
using System.Collections.Generic;
using SBM.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.Objects.Projectiles
{
	/// <summary>
	/// Plain string equality with the string's own hash code, used as the key comparer for shader
	/// names.
	/// </summary>
	public sealed class RendererComparer : IEqualityComparer<string>
	{
		public bool Equals(string x, string y)
		{
			return x == y;
		}

		public int GetHashCode(string obj)
		{
			return obj.GetHashCode();
		}
    }

    public sealed class ProjectileFactory : MonoFactory<ProjectileFacade>
	{
		private static readonly Vector3 SpawnPosition = Vector3.one * 999.0f;

		private static Dictionary<string, int> _sortingMap = new Dictionary<string, int>(new RendererComparer());
		private static int _orderInLayer = -100;

		public ProjectileFactory(ProjectileFacade prefab, int initialSize = 10) : base(prefab, initialSize)
		{

		}

		public override void Initialize()
		{
			if (_prefab != null && _objects != null)
			{
				// Sorting is set once on this template, so every clone copies it instead of
				// working it out again.
				ProjectileFacade facade = GameObject.Instantiate(_prefab, SpawnPosition, Quaternion.identity);
				facade.UpdateSortingOrder(_sortingMap, ref _orderInLayer);

				for (int i = 0; i < _initialSize; ++i)
				{
					ProjectileFacade clone = GameObject.Instantiate(facade, SpawnPosition, Quaternion.identity);
					clone.Release();
					clone.gameObject.SetActive(false);
					_objects.Add(clone);
				}

				facade.gameObject.SetActive(false);
				// Leaves a gap of one order after each factory, so a first factory that starts at
				// -100 and sees two shaders ends with the next new shader at -97.
				_orderInLayer++;
			}
			else
			{
				Debug.LogError("Unable to create pool because the prefab is null!");
			}

			_poolSize = _initialSize;
		}
	}
}
