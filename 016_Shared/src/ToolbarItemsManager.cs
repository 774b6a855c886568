/*
 * Builds the toolbar items from a saved configuration. The constructor first removes retired ids
 * from the config. It then walks a fixed list of fourteen ids in order, reusing the saved model
 * for each id or creating a default one, and has the derived class wrap each model via
 * CreateToolbarItem. A default model is written back to the config only when the derived class
 * returned an item, and saved entries for ids outside the list are left as they are. After
 * construction, lookups go through the id-keyed dictionary.
 */
using System.Collections.Generic;

namespace Shared
{
	public abstract class ToolbarItemsManager
	{
		private readonly ToolbarItemsConfig _toolbarItemsConfig;
		private readonly Dictionary<BName, ToolbarItem> _toolbarItemDictionary;
		protected List<BName> toolbarItemIds;

		/// <summary>
		/// This is called from the base constructor, before the derived constructor body runs.
		/// Returning null leaves that id off the toolbar.
		/// </summary>
		protected abstract ToolbarItem CreateToolbarItem(ToolbarItemModel model);

		protected ToolbarItemsManager(ToolbarItemsConfig toolbarItemsConfig)
		{
			_toolbarItemsConfig = toolbarItemsConfig;
			_toolbarItemDictionary = new Dictionary<BName, ToolbarItem>();
			_toolbarItemsConfig.PerformCleanup();
			toolbarItemIds = new List<BName>
			{
				BName.ApplicationMenu,
				BName.Profile,
				BName.Play,
				BName.TtsSettings,
				BName.WordPrediction,
				BName.Grammar,
				BName.Dictionary,
				BName.PDF,
				BName.STT,
				BName.SaveAudio,
				BName.OCR,
				BName.ImageReader,
				BName.Settings,
				BName.Collapse
			};

			foreach (var modelId in toolbarItemIds)
			{
				// The list holds no duplicates, so this guard matters only if an id is added
				// twice.
				if (!_toolbarItemDictionary.ContainsKey(modelId))
				{
					ToolbarItemModel model = null;
					bool addDefaultModelToConfigModels = false;

					if (_toolbarItemsConfig.ToolbarItems.ContainsKey(modelId.ToString()))
					{
						//If exists in saved list, use that model
						model = _toolbarItemsConfig.ToolbarItems[modelId.ToString()];
					}
					else
					{
						//If not exists in saved list, create default model with default setting
						model = CreateDefaultToolbarItemModel(modelId);
						addDefaultModelToConfigModels = true;
					}

					var toolbarItem = CreateToolbarItem(model);
					if (toolbarItem != null)
					{
						// When the item is null, its default model is not saved, so a later
						// construction builds that default again.
						if (addDefaultModelToConfigModels)
						{
							_toolbarItemsConfig.AddToolbarItem(model);
						}
						_toolbarItemDictionary.Add(model.Id, toolbarItem);
					}
				}
			}
		}

		public ToolbarItemsConfig GetToolbarItemsConfig() => _toolbarItemsConfig;

		public IEnumerable<ToolbarItem> GetToolbarItems() => _toolbarItemDictionary.Values;

		public ToolbarItem GetToolbarItem(BName id)
		{
			// Returns null for an id that was never added, for example one for which
			// CreateToolbarItem returned null.
			_toolbarItemDictionary.TryGetValue(id, out var toolbarItem);
			return toolbarItem;
		}

		private ToolbarItemModel CreateDefaultToolbarItemModel(BName id)
		{
			// Nine of the fourteen listed ids default to enabled. PDF, SaveAudio, OCR, ImageReader
			// and Settings default to disabled, as does any id not listed here.
			switch (id)
			{
				case BName.Profile:
				case BName.Play:
				case BName.WordPrediction:
				case BName.Dictionary:
				case BName.STT:
				case BName.TtsSettings:
				case BName.ApplicationMenu:
				case BName.Grammar:
				case BName.Collapse:
					return new ToolbarItemModel(id, true);

				default:
					return new ToolbarItemModel(id, false);
			}
		}
	}
}
