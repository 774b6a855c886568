using System;

namespace Shared
{
    /// <summary>
    /// The clipboard of the operating system, used to get the selected text of programs that give it no other way.
    /// </summary>
    public interface IClipBoard
    {
        /// <summary>
        /// Gets invoked with the text the clipboard received after CopyToClipBoard
        /// </summary>
        event EventHandler<string> TextReceived;

        /// <summary>
        /// Copies the selection of the focused program to the clipboard
        /// </summary>
        void CopyToClipBoard(bool keepClipboard);

        void Dispose();
    }
}
