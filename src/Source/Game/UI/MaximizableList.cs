/*
 * Keeps a list of pooled elements under one content transform and coordinates their maximize
 * toggles. Spawn takes an element from the factory, parents it under the root, subscribes to its
 * toggle and appends it. Despawn, DespawnAt and Clear unsubscribe each element before returning it
 * to the factory. Sort reorders the list and then copies that order into sibling order. When an
 * element is maximized through its toggle, any other maximized element is collapsed.
 */
using System.Collections.Generic;
using Source.Core.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
	public class MaximizableList<T> where T : SBM.DependencyInjection.Factories.MonoPoolable, IMaximizableListElement
	{
		private readonly Transform _transform = default;
		/// <summary>
		/// Holds elements in index order. The indexer, DespawnAt and Sort all use this order.
		/// </summary>
		private readonly List<T> _entries = default;
		private readonly SBM.DependencyInjection.Factories.IFactory<T> _factory = default;
		private readonly SBM.Logging.ISBMLog _logger = default;

		public MaximizableList(SBM.Logging.ISBMLog logger, Transform contentRoot, SBM.DependencyInjection.Factories.IFactory<T> factory)
		{
			_logger = logger;
			_transform = contentRoot;
			_factory = factory;
			_entries = new List<T>();
		}

		public event PressedHandler MaximizeToggled;

		public int Count { get { return _entries.Count; } }
		public T this[int index] { get { return _entries[index]; } }

		//-----------------------------------------------------------------------------------------
		public T Spawn()
		{
			T rewardEntry = _factory.Spawn();
			// With worldPositionStays set to false, the element keeps its local layout under the
			// new parent instead of its world position.
			rewardEntry.Transform.SetParent(_transform, false);
			rewardEntry.MaximizeToggled += OnMaximizeToggled;
			_entries.Add(rewardEntry);

			return rewardEntry;
		}

		//-----------------------------------------------------------------------------------------
		public void Despawn(T element)
		{
			// IndexOf uses default equality. An element that is not in the list is silently
			// ignored, while an out-of-range DespawnAt logs an error.
			int index = _entries.IndexOf(element);
			if (index >= 0)
			{
				DespawnAt(index);
			}
		}

		//-----------------------------------------------------------------------------------------
		public void DespawnAt(int index)
		{
			if (index >= 0 && index < _entries.Count)
			{
				// The handler is removed before the element goes back to the factory, so a reused
				// pooled element no longer raises toggles into this list.
				_entries[index].MaximizeToggled -= OnMaximizeToggled;
				_factory.Despawn(_entries[index]);
				_entries.RemoveAt(index);
			}
			else
			{
				_logger.LogError("Cannot despawn at the given index, it is out of range");
			}
		}

		//-----------------------------------------------------------------------------------------
		public void Clear()
		{
			for (int i = 0; i < _entries.Count; ++i)
			{
				_entries[i].MaximizeToggled -= OnMaximizeToggled;
				_factory.Despawn(_entries[i]);
			}

			// The list is cleared once after the loop instead of removing each item, so indexes
			// stay valid during iteration.
			_entries.Clear();
		}

		//-----------------------------------------------------------------------------------------
		public void Sort(System.Comparison<T> comparison)
		{
			// List.Sort is not stable, so elements the comparison treats as equal may swap places.
			_entries.Sort(comparison);

			for (int i = 0; i < _entries.Count; ++i)
			{
				// After sorting, the element at index 0 becomes sibling 0, so the visual order
				// follows list order.
				_entries[i].Transform.SetSiblingIndex(i);
			}
		}

		//-----------------------------------------------------------------------------------------
		private void OnMaximizeToggled(IMaximizableListElement selectedEntry)
		{
			// Subscribers are notified before the state flips, so they still see the old
			// IsMaximized value.
			MaximizeToggled?.Invoke(selectedEntry);
			if (selectedEntry.IsMaximized)
			{
				selectedEntry.SetMaximized(false);
			}
			else
			{
				selectedEntry.SetMaximized(true);

				for (int i = 0; i < _entries.Count; ++i)
				{
					T entry = _entries[i];
					// Example: with A maximized, toggling B maximizes B and then collapses A.
					// Toggling B again only collapses B, which leaves every element collapsed.
					if (!entry.Equals(selectedEntry) && entry.IsMaximized)
					{
						entry.SetMaximized(false);
					}
				}
			}
		}
	}
}
