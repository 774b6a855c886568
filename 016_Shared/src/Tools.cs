using System;
using System.Text;

namespace Shared
{
    public class Tools
    {
        /// <summary>
        /// Makes a printable text of an exception, with its inner exceptions.
        /// </summary>
        /// <param name="description">Description of the situation.</param>
        /// <param name="e">The exception.</param>
        /// <returns>The description followed by type, message and stack trace of each exception.</returns>
        public string PrintException(string description, Exception e)
        {
            var builder = new StringBuilder(description ?? string.Empty);
            var exception = e;
            while (exception != null)
            {
                builder.Append(Environment.NewLine);
                builder.Append(exception.GetType().FullName).Append(": ").Append(exception.Message);
                if (exception.StackTrace != null)
                {
                    builder.Append(Environment.NewLine).Append(exception.StackTrace);
                }
                exception = exception.InnerException;
            }

            return builder.ToString();
        }
    }
}
