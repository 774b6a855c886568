using System.Drawing;
using DesktopIntegration;
using Shared;

namespace DesktopIntegrationMac
{
	/// <summary>
	/// The text read from a part of the screen; the GUI draws the highlight over the screen where each word stands.
	/// </summary>
	public class OCRIntegrationMac : OCRIntegration
	{
		private readonly ILog _log;
		private readonly RectangleF _screenRect;
		private readonly IGui _gui;

		public OCRIntegrationMac(ILog log, RectangleF screenRect, OCRCoordinates coordinates, IGui gui) : base(coordinates)
		{
			_log = log;
			_screenRect = screenRect;
			_gui = gui;
		}

		public override bool Highlight(int start, int end)
		{
			_log.LogDebug(GetType(), $"{start},{end}");
			_lastHighlight = start == end ? null : new TextRange(start, end);
			return _gui.OcrImageReaderHighlight(start, end, _coordinates, _screenRect, _lastHighlight);
		}
	}
}
