/*
 * Implements IInternalText on AccessibillityIntegrationClass, which follows one target process at
 * a time. AcceptFocus points it at the newly focused process, and every later text, selection,
 * caret and editing call acts on that process's focused element. NSRange values from the
 * accessibility layer become TextRange through ToTextRange, which WordIntegrationMac also uses.
 */
using AccessibillityIntegration;
using Shared;

namespace DesktopIntegrationMac
{
	/// <summary>
	/// The text of the focused element of any program, through the Accessibility API (AccessibillityIntegrationClass).
	/// </summary>
	public class NativeIntegrationMac : IInternalText
	{
		readonly ILog _log;
		readonly AccessibillityIntegrationClass _accessibility;

		public NativeIntegrationMac(ILog log)
		{
			_log = log;
			_accessibility = new AccessibillityIntegrationClass();
		}

		/// <summary>
		/// Follows the program that got the focus; true when its focused element has text this integration can reach.
		/// </summary>
		public bool AcceptFocus(int processId, string bundleId)
		{
			_accessibility.SetProcessID(processId, bundleId);
			return _accessibility.ElementSupported;
		}

		public void Activate()
		{
			_log.LogDebug(GetType(), "Called");
		}

		public void Deactivate()
		{
			_log.LogDebug(GetType(), "Called");
		}

		public string Name => Programs.Native.ToString();

		/// <summary>
		/// A null language from the accessibility layer becomes an empty string.
		/// </summary>
		public string Language => _accessibility.Language ?? "";

		public bool Editable => _accessibility.IsEditable;

		public bool HasCaret => _accessibility.HasCaret;

		/// <summary>
		/// Readable when something is selected or the document range is non-empty; an empty
		/// document (Start equal to End) with no selection gives false.
		/// </summary>
		public bool CanReadText => HasSelection || Document.End > Document.Start;

		public int Caret => _accessibility.Caret;

		public bool HasSelection => _accessibility.HasSelection;

		public TextRange Selection => ToTextRange(_accessibility.Selection);

		public Point SelectionCoordinates
		{
			get
			{
				var rect = _accessibility.SelectionCoordinates;
				// Gives the left end of the selection rectangle's Y + Height edge, truncated to
				// whole numbers: Y 100 and Height 18 give Y 118.
				return new Point { X = (int)rect.X, Y = (int)(rect.Y + rect.Height) };
			}
		}

		public TextRange Document => ToTextRange(_accessibility.Document);

		public bool PortAvailable => false;

		/// <summary>
		/// A null result becomes an empty string, so callers never receive null.
		/// </summary>
		public string Text(int start, int end)
		{
			return _accessibility.Text(start, end) ?? "";
		}

		public bool Highlight(int start, int end)
		{
			return _accessibility.Highlight(start, end);
		}

		public bool Replace(int start, int end, string text)
		{
			return _accessibility.Replace(start, end, text);
		}

		/// <summary>
		/// Runs the same check as AcceptFocus, so it turns false once the focused element is no
		/// longer supported.
		/// </summary>
		public bool Connected()
		{
			return _accessibility.ElementSupported;
		}

		public Programs SourceProgram()
		{
			return Programs.Native;
		}

		public void SetFocus()
		{
		}

		/// <summary>
		/// Converts location plus length into start and end: location 5 and length 3 give 5..8.
		/// </summary>
		internal static TextRange ToTextRange(Foundation.NSRange range)
		{
			return new TextRange((int)range.Location, (int)(range.Location + range.Length));
		}
	}
}
