namespace Shared
{
	public class ToolbarItemModel
	{
		public ToolbarItemModel(BName id, bool enabled)
		{
			Id = id;
			Enabled = enabled;
		}

		//Required for serialization
		public BName Id { get; set; }
		//Required for serialization
		public bool Enabled { get; set; }
	}
}
