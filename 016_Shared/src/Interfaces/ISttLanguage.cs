/*
 * A locale and language pair, serialised under the lowercase JSON keys set by the attributes.
 */
using Newtonsoft.Json;

namespace Shared.Interfaces
{
	public class SttLanguage : ISttLanguage
	{
		[JsonProperty("locale")]
		public string Locale { get; set; }

		[JsonProperty("language")]
		public string Language { get; set; }
	}

	public interface ISttLanguage
	{
		string Locale { get; set; }
		string Language { get; set; }
	}

}
