/*
 * Carries one speech request's voice, mode, speed, text and optional output file name. It derives
 * an MD5-based ID from them, which the service uses as the request Id and as the base name of its
 * work files.
 */
using System.Security.Cryptography;
using System.Text;
using Shared;

namespace ReaderWin.Nuance;

public class NuanceSpeakRequest {
	public NuanceVoiceInfo VoiceInfo { get; set; }

	public string VoiceID { get; set; }

	public VoiceFeature Type { get; set; }

	public float Speed { get; set; }

	public string Text { get; set; }

	public string FileName { get; set; }

	/// <summary>
	/// FileName and VoiceInfo are not hashed, so requests that differ only in them get the same ID.
	/// Each of the 16 hash bytes becomes two lowercase hex digits, giving a 32-character string.
	/// </summary>
	public string RequestID() {
		var clearText = this.VoiceID + this.Type + this.Speed + this.Text;
		byte[] hashBytes;
		using (var md5 = MD5.Create()) hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(clearText));

		var stringBuilder = new StringBuilder();
		foreach (var t in hashBytes) {
			stringBuilder.Append(t.ToString("x2"));
		}

		return stringBuilder.ToString();
	}
}
