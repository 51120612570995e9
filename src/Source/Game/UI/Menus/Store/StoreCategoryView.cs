/*
 * Fills one store category panel with pooled entries, one for each valid bundle in that category,
 * laid out in three columns. Populate counts the matching bundles, sets the layout height to 450
 * per row, then runs as a coroutine: it grows or shrinks the entry list through the factory and
 * fills the entries in bundle order. It yields frames along the way to spread the work. The panel
 * hides itself when the category index is out of range or no bundle matches. Entries stay in
 * _storeEntries between Populate calls, and currency and 3D visibility changes are passed on to
 * every one of them.
 */
using SBM.DependencyInjection.Factories;
using SBM.WebServices.Data;
using Source.Core.WebServices;
using Source.Game.Atlases;
using Source.Game.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Store
{
    public class StoreCategoryView : MonoPoolable
	{
		/// <summary>
		/// Only the starting capacity; the list grows as needed.
		/// </summary>
		private const int StoreEntryListInitialSize = 6;
		private const int LayoutMinHeightPerRow = 450;
		private const int ColumnCount = 3;
		private List<StoreEntry> _storeEntries;

		[SerializeField]
		private TextMeshProUGUI _nameText;

		[SerializeField]
		private Transform _entryListTransform;

		[SerializeField]
		private LayoutElement _layoutElement;

		/// <summary>
		/// The list is created here so it exists before Awake or Populate run.
		/// </summary>
		private StoreCategoryView()
		{
			_storeEntries = new List<StoreEntry>(StoreEntryListInitialSize);
		}

		protected override void Awake()
		{
			base.Awake();
		}

		/// <summary>
		/// Marks the pooled instance active when the factory hands it out.
		/// </summary>
		public override void Create()
		{
			_active = true;
		}

		public IEnumerator Populate(StoreView storeView, int categoryIndex, StoreBundleCategoryData bundleCategory, IVisualDataService visualDataService, IBadgeAtlas badgeAtlas, IDataService dataService, 
			StoreEntryFactory factory, ValidRenderArea validRenderArea)
		{
			if (categoryIndex >= dataService.StoreBundleCategories.Count)
			{
				gameObject.SetActive(false);
				yield break;
			}

			int categoryID = bundleCategory.ID;
			var storeBundles = dataService.StoreBundles;
			int visibleEntryCount = GetVisibleEntryCount(categoryID, storeBundles);
			
			// Rows are rounded up; for example, 7 entries give 7 / 3 = 2 with remainder 1, so 3
			// rows and a minHeight of 1350.
			int rowCount = visibleEntryCount / ColumnCount;
			if(visibleEntryCount % ColumnCount > 0)
			{
				rowCount++;
			}
			_layoutElement.minHeight = rowCount * LayoutMinHeightPerRow;

			if (visibleEntryCount > 0)
			{
				_nameText.text = bundleCategory.Name;
				// Must finish before PopulateEntries, which indexes _storeEntries once for each
				// matching bundle; both use the same filter, so the counts agree.
				yield return EnsureEntryCount(visibleEntryCount, storeView, factory);
				yield return PopulateEntries(categoryID, visualDataService, badgeAtlas, dataService, storeBundles, validRenderArea);
				
				gameObject.SetActive(true);
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Grows by spawning entries, parenting them without keeping world position and registering
		/// their renderables with storeView, or shrinks by releasing entries from the end.
		/// </summary>
		private IEnumerator EnsureEntryCount(int visibleEntryCount, StoreView storeView, StoreEntryFactory factory)
		{
			if(_storeEntries.Count < visibleEntryCount)
			{
				int missingEntryCount = visibleEntryCount - _storeEntries.Count;
				for(int i = 0; i < missingEntryCount; i++)
				{
					var storeEntry = factory.Spawn();
					storeEntry.transform.SetParent(_entryListTransform, worldPositionStays: false);
					storeEntry.StoreView = storeView;

					_storeEntries.Add(storeEntry);
					storeView.UIRenderables.Add(storeEntry.UIRenderable);

					// Yields a frame after every third spawn; spawning 7 yields after the 3rd and
					// 6th.
					if((i+1) % ColumnCount == 0)
					{
						yield return null;
					}
				}
			}
			else if(_storeEntries.Count > visibleEntryCount)
			{
				int extraCount = _storeEntries.Count - visibleEntryCount;
				for(int i = 0; i < extraCount; i++)
				{
					// Removing from the end keeps the indices of the remaining entries unchanged.
					int index = _storeEntries.Count - 1;
					var storeEntry = _storeEntries[index];
					storeEntry.Release();
					
					_storeEntries.RemoveAt(index);
				}
			}
		}

		/// <summary>
		/// Uses the same category and IsValid filter as PopulateEntries.
		/// </summary>
		private static int GetVisibleEntryCount(int categoryID, List<StoreBundleData> storeBundles)
		{
			int visibleEntryCount = 0;
			for (int i = 0; i < storeBundles.Count; i++)
			{
				var bundle = storeBundles[i];
				if (bundle.CategoryID == categoryID && bundle.IsValid())
				{
					visibleEntryCount += 1;
				}
			}

			return visibleEntryCount;
		}

		private IEnumerator PopulateEntries(int categoryID, IVisualDataService visualDataService, IBadgeAtlas badgeAtlas, IDataService dataService, List<StoreBundleData> storeBundles,
			ValidRenderArea validRenderArea)
		{
			int processedEntryCount = 0;
			for (int i = 0; i < storeBundles.Count; i++)
			{
				var bundle = storeBundles[i];
				if (bundle.CategoryID == categoryID && bundle.IsValid())
				{
					var storeEntry = _storeEntries[processedEntryCount];
					storeEntry.Populate(visualDataService, badgeAtlas, dataService, bundle, validRenderArea);
					storeEntry.gameObject.SetActive(true);
					processedEntryCount += 1;

					// Yields a frame after every second filled entry.
					if(processedEntryCount % 2 == 0)
					{
						yield return null;
					}
				}
			}
		}

		public void OnCurrencyUpdated(int paragon, int gold)
		{
			for(int i = 0; i < _storeEntries.Count; i++)
			{
				_storeEntries[i].OnCurrencyUpdated(paragon, gold);
			}
		}

		public void Set3DElementsActive(bool newActive)
		{
			for (int i = 0; i < _storeEntries.Count; i++)
			{
				_storeEntries[i].Set3DElementActive(newActive);
			}
		}
	}
}
