/*
 * Keeps one pooled factory per projectile visual id and hands out facades from it.
 * AddProjectileEntity must run for an id before Spawn can return a facade for it: it looks up the
 * weapon visual data for the id and registers a factory built from its in-game prefab with room
 * for DefaultProjectilePoolSize objects. Spawn takes a facade from the depot by the same id. Ids
 * of zero or below never get a factory, and an id that is already registered is skipped, so
 * calling it again is harmless. Dispose and Clear empty the depot.
 */
using System;
using NorviRio.Core;
using Neon.Core.Entities;
using SBM.DependencyInjection.Factories;
using SBM.Logging;
using Source.Game.Data;
using UnityEngine;

namespace Source.Game.Objects.Projectiles
{
	public sealed class ProjectilePool : IDisposable
	{
		private const int DefaultProjectilePoolSize = 10;

		public ProjectilePool(ISBMLog logger, IMonoDepot<ProjectileFacade, ProjectileFactory> projectileDepot, IVisualDataService visualDataService)
		{
			_logger = logger;
			_projectileDepot = projectileDepot;
			_visualDataService = visualDataService;

			if (_projectileDepot == null)
			{
				_logger.LogError("Projectile depot reference not found!");
			}

			if (_visualDataService == null)
			{
				_logger.LogError("Visual data service reference not found!");
			}
		}

		public IMonoDepot<ProjectileFacade, ProjectileFactory> ProjectileDepot
		{
			get
			{
				return _projectileDepot;
			}
		}

		public void Dispose()
		{
			if (_projectileDepot != null)
			{
				_projectileDepot.Clear();
			}

			_projectileDepot = null;
			_visualDataService = null;
		}

		/// <summary>
		/// Returns null when the entity is not a ProjectileEntity or when the depot has nothing for
		/// its id; only the second case is logged.
		/// </summary>
		public ProjectileFacade Spawn(INetworkedEntity entity)
		{
			ProjectileFacade prefab = null;
			ProjectileEntity proj = entity as ProjectileEntity;

			if (proj != null)
			{
				int id = proj.VisualID;
				prefab = _projectileDepot.Spawn(id);

				if (prefab == null)
				{
					_logger.LogError("Projectile is null! ID: {0}", id);
				}
			}

			return prefab;
		}

		public void AddProjectileEntity(INetworkedEntity entity)
		{
			ProjectileEntity proj = entity as ProjectileEntity;

			if (proj != null)
			{
				int id = proj.VisualID;

				// The Contains check makes repeat calls for the same id cost only a lookup and
				// stops a second factory from being added.
				if (id > 0 && !_projectileDepot.Contains(id))
				{
					WeaponVisualData weaponData = _visualDataService.GetWeapon(id);

					if (weaponData != null)
					{
						if (weaponData.Projectile != null && weaponData.Projectile.InGamePrefab != null)
						{
							_projectileDepot.AddFactory(id, weaponData.Projectile.InGamePrefab, DefaultProjectilePoolSize);
						}
						else
						{
							_logger.LogError("In game prefab is null! You must have a prefab! ID: {0}", id);
						}
					}
					else
					{
						_logger.LogError("No visual data found for weapon ID: {0}", id);
					}
				}
			}
		}

		internal void Clear()
		{
			_projectileDepot.Clear();
		}

		private ISBMLog _logger;
		private IMonoDepot<ProjectileFacade, ProjectileFactory> _projectileDepot;
		private IVisualDataService _visualDataService;
	}
}
