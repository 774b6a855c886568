/*
 * A serialisable store of toolbar item models, keyed by each model's Id.ToString(). Adding a model
 * replaces any existing entry, and cleanup drops a fixed set of ids.
 */
using System.Collections.Generic;

namespace Shared
{
	public class ToolbarItemsConfig
	{
		private Dictionary<string, ToolbarItemModel> _toolbarItems = new Dictionary<string, ToolbarItemModel>();

		//Required for serialization
		public Dictionary<string, ToolbarItemModel> ToolbarItems
		{
			get => _toolbarItems;
			set
			{
				_toolbarItems = value;
			}
		}

		/// <summary>
		/// Removing the entry first stops Add from throwing on a duplicate key, so the latest model
		/// for an id replaces the earlier one.
		/// </summary>
		public void AddToolbarItem(ToolbarItemModel model)
		{
			if (_toolbarItems.ContainsKey(model.Id.ToString()))
			{
				_toolbarItems.Remove(model.Id.ToString());
			}
			_toolbarItems.Add(model.Id.ToString(), model);
		}

		/// <summary>
		/// Dictionary.Remove on an absent key just returns false, so cleanup can run on any config
		/// and can run repeatedly.
		/// </summary>
		public void PerformCleanup()
		{
			//Remove items that no longer are in use
			_toolbarItems.Remove(BName.ProfileSettings.ToString());
			_toolbarItems.Remove(BName.Speed.ToString());
			_toolbarItems.Remove(BName.TerminateProgram.ToString());
			_toolbarItems.Remove(BName.TopicWordPrediction.ToString());
		}
	}
}
