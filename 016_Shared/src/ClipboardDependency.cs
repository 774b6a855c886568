/*
 * Lets an IText declare that it needs the clipboard when read. The extension method returns false
 * for null or for text that does not implement the interface, and otherwise asks the object
 * itself.
 */
namespace Shared
{
	public interface IClipBoardDependency
	{
		bool RequiresClipBoardOnRead();
	}
}

namespace Shared.TextHelper.ExtensionMethods
{
	public static class OnITextExtensionMethods
	{
		public static bool IsClipBoardRequiredOnRead(this IText text)
		{
			if (text == null)
			{
				return false;
			}
			IClipBoardDependency clipBoardDependency = text as IClipBoardDependency;
			return clipBoardDependency != null && clipBoardDependency.RequiresClipBoardOnRead();
		}
	}
}
