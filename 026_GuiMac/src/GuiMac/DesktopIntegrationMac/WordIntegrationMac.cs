/*
 * Implements IInternalText for Microsoft Word by passing every text, selection and editing call to
 * WordIntegrationClass and converting its ranges with NativeIntegrationMac.ToTextRange.
 */
using Shared;
using WordIntegration;

namespace DesktopIntegrationMac
{
	/// <summary>
	/// The text of a Microsoft Word document, through Word's scripting bridge (WordIntegrationClass).
	/// </summary>
	public class WordIntegrationMac : IInternalText
	{
		public const string BundleId = "com.microsoft.Word";

		readonly ILog _log;
		readonly WordIntegrationClass _word;

		public WordIntegrationMac(ILog log)
		{
			_log = log;
			_word = new WordIntegrationClass();
		}

		/// <summary>
		/// Accepts focus only for an exact, case-sensitive match of Word's bundle id; unlike the
		/// accessibility integration, it does not look at the process.
		/// </summary>
		public bool AcceptFocus(string bundleId)
		{
			return bundleId == BundleId;
		}

		public void Activate()
		{
			_log.LogDebug(GetType(), "Called");
		}

		public void Deactivate()
		{
			_log.LogDebug(GetType(), "Called");
		}

		public string Name => Programs.Word.ToString();

		public string Language => _word.Language ?? "";

		public bool Editable => _word.IsEditable;

		public bool HasCaret => _word.HasCaret;

		/// <summary>
		/// The same rule as the native integration: a selection, or a non-empty document.
		/// </summary>
		public bool CanReadText => HasSelection || Document.End > Document.Start;

		public int Caret => _word.Caret;

		public bool HasSelection => _word.HasSelection;

		public TextRange Selection => NativeIntegrationMac.ToTextRange(_word.Selection);

		/// <summary>
		/// No on-screen selection position is given for Word; callers get null.
		/// </summary>
		public Point SelectionCoordinates => null;

		public TextRange Document => NativeIntegrationMac.ToTextRange(_word.Document);

		public bool PortAvailable => false;

		public string Text(int start, int end)
		{
			return _word.Text(start, end) ?? "";
		}

		public bool Highlight(int start, int end)
		{
			return _word.Highlight(start, end);
		}

		public bool Replace(int start, int end, string text)
		{
			return _word.Replace(start, end, text);
		}

		/// <summary>
		/// Reports connected without checking the bridge.
		/// </summary>
		public bool Connected()
		{
			return true;
		}

		public Programs SourceProgram()
		{
			return Programs.Word;
		}

		public void SetFocus()
		{
		}
	}
}
