/*
 * Abstract, data-only base for list entries: string properties plus a Selected flag, with no
 * behaviour of its own.
 */
namespace Shared
{
	public abstract class BaseTermsListViewModel
	{
		public string Id { get; set; }
		public string Title { get; set; }
		public bool Selected { get; set; }
		public string Image { get; set; }
		public string Subject { get; set; }
		public string Category { get; set; }
		public string Publisher { get; set; }
	}
}
