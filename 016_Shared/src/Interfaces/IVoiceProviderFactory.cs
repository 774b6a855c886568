/*
 * Hands out reader and voice provider objects, each in matching offline and online variants.
 */
namespace Shared.Interfaces
{
	public interface IVoiceProviderFactory
	{
		IReader GetReaderControllerOffline();
		IReader GetReaderControllerOnline();
		IVoiceProvider GetVoiceProviderOffline();
		IVoiceProvider GetVoiceProviderOnline();
	}
}
