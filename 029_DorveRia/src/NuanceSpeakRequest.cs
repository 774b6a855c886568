/*
 * Describes one speech request and turns its voice, feature, speed and text into a lowercase hex
 * MD5 string. Identical inputs always give the same 32-character ID, so the ID can key cached
 * results.
 */
using Shared;
using System;
using System.Security.Cryptography;
using System.Text;

namespace DorveRia
{
    public class NuanceSpeakRequest
    {
        public NuanceVoiceInfo VoiceInfo { get; set; }
        public string VoiceID { get; set; }
        public VoiceFeature Type { get; set; }
        public float Speed { get; set; }
        public string Text { get; set; }
        public string FileName { get; set; }

        public string RequestID()
        {
            // The parts are joined with no separator, and Speed is formatted with the current
            // culture, so the same float can give a different ID under another culture.
            var input = VoiceID + Type.ToString() + Speed.ToString() + Text;
            byte[] input_hash;
            using (MD5 md5 = MD5.Create())
            {
                input_hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < input_hash.Length; i++)
            {
                // "x2" writes each of the 16 hash bytes as two lowercase hex digits, giving 32
                // characters.
                sb.Append(input_hash[i].ToString("x2"));
            }

            return sb.ToString();
        }
    }
}
