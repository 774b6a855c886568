/*
 * A display wrapper around a ToolbarItemModel. Titles, images and the button type are fixed at
 * construction. Id and Enabled are read through to the model, and Enable writes back into it, so
 * anything else holding the same model object sees the change.
 */
namespace Shared
{
	public class ToolbarItem
	{
		public ToolbarItemModel Model { get; }
		public string Title { get; }
		public string SecondaryTitle { get; }
		public string Image { get; }
		public string SecondaryImage { get; }
		public ToolbarButtonType ToolbarButtonType { get; }
		public BName Id => Model.Id;
		public bool Enabled => Model.Enabled;

		/// <summary>
		/// This short form sets the secondary title and image to empty strings rather than null.
		/// </summary>
		public ToolbarItem(ToolbarItemModel model, string title, string image, ToolbarButtonType toolbarButtonType = ToolbarButtonType.Button)
		{
			Model = model;
			Title = title;
			SecondaryTitle = string.Empty;
			Image = image;
			SecondaryImage = string.Empty;
			ToolbarButtonType = toolbarButtonType;
		}

		public ToolbarItem(ToolbarItemModel model, string title, string secondaryTitle, string image, string secondaryImage, ToolbarButtonType toolbarButtonType = ToolbarButtonType.Button)
		{
			Model = model;
			Title = title;
			SecondaryTitle = secondaryTitle;
			Image = image;
			SecondaryImage = secondaryImage;
			ToolbarButtonType = toolbarButtonType;
		}

		public void Enable(bool enable) => Model.Enabled = enable;
	}
}
