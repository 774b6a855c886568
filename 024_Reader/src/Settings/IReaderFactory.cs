/*
 * Declares a factory that creates a new IReader from a name.
 */
using Shared;

namespace Settings
{
	public interface IReaderFactory
	{
		IReader CreateNew(string name);
	}
}
