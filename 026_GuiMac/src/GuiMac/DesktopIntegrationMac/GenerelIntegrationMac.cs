using DesktopIntegration;
using Shared;

namespace DesktopIntegrationMac
{
	/// <summary>
	/// The text interface for the programs whose text neither Accessibility nor Word's bridge reaches.
	/// </summary>
	public class GenerelIntegrationMac : GenerelIntegration
	{
		public GenerelIntegrationMac(ILog log, IKeyboard keyboard, IMouseLogger mouseLogger) : base(log, keyboard, mouseLogger)
		{
		}
	}
}
