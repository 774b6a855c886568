// Stand-in for NetSparkleUpdater (the update library the GUI's updater service uses; the package is not served here).
// It does the library's work for the members the GUI calls: SparkleUpdater reads the appcast (a Sparkle RSS feed) and
// reports the items newer than the running program; Ed25519Checker verifies a download's Ed25519 signature.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;
using Org.BouncyCastle.Math.EC.Rfc8032;

namespace NetSparkleUpdater.Enums
{
    public enum UpdateStatus
    {
        UpdateAvailable,
        UpdateNotAvailable,
        CouldNotDetermine
    }

    /// <summary>
    /// The library also has other modes, such as Strict and Unsafe.
    /// </summary>
    public enum SecurityMode
    {
        OnlyVerifySoftwareDownloads
    }

    /// <summary>
    /// The library's enum also has Unchecked, which this stub never gives.
    /// </summary>
    public enum ValidationResult
    {
        Invalid,
        Valid
    }
}

namespace NetSparkleUpdater.Interfaces
{
    public interface ISignatureVerifier
    {
        ValidationResult VerifySignatureOfFile(string signature, string fullFilePath);
    }
}

namespace NetSparkleUpdater.SignatureVerifiers
{
    // In the mode the GUI uses, a download must carry a valid signature by the key.
    public class Ed25519Checker : ISignatureVerifier
    {
        readonly byte[] _publicKey;

        public Ed25519Checker(SecurityMode mode, string publicKey)
        {
            _publicKey = string.IsNullOrEmpty(publicKey) ? null : Convert.FromBase64String(publicKey);
        }

        public ValidationResult VerifySignatureOfFile(string signature, string fullFilePath)
        {
            if (string.IsNullOrEmpty(signature) || _publicKey == null || _publicKey.Length != Ed25519.PublicKeySize)
            {
                return ValidationResult.Invalid;
            }
            var data = File.ReadAllBytes(fullFilePath);
            byte[] sig;
            try
            {
                sig = Convert.FromBase64String(signature);
            }
            catch (FormatException)
            {
                return ValidationResult.Invalid;
            }
            return sig.Length == Ed25519.SignatureSize && Ed25519.Verify(sig, 0, _publicKey, 0, data, 0, data.Length)
                ? ValidationResult.Valid
                : ValidationResult.Invalid;
        }
    }
}

namespace NetSparkleUpdater
{
    public class LogWriter
    {
        public virtual void PrintMessage(string message, params object[] arguments)
        {
            Console.WriteLine(arguments == null || arguments.Length == 0 ? message : string.Format(message, arguments));
        }
    }

    public class AppCastItem
    {
        public string Version { get; set; }

        public string ShortVersion { get; set; }

        public string Description { get; set; }

        public string DownloadLink { get; set; }

        public string DownloadSignature { get; set; }
    }

    public class UpdateInfo
    {
        public UpdateInfo(UpdateStatus status, List<AppCastItem> updates = null)
        {
            Status = status;
            Updates = updates ?? new List<AppCastItem>();
        }

        public UpdateStatus Status { get; set; }

        public List<AppCastItem> Updates { get; set; }
    }

    public class SparkleUpdater
    {
        static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";

        readonly string _appCastUrl;

        public SparkleUpdater(string appcastUrl, ISignatureVerifier signatureVerifier)
        {
            // The verifier is not kept: this stub downloads and installs nothing and checks no
            // signature, whereas SparkleUpdater verifies downloads with it.
            _appCastUrl = appcastUrl;
        }

        /// <summary>
        /// Only stored; with nothing installed here it never takes effect, unlike the library,
        /// which relaunches the program after an update.
        /// </summary>
        public bool RelaunchAfterUpdate { get; set; }

        public LogWriter LogWriter { get; set; } = new LogWriter();

        // The appcast's items newer than the running program's version (that of the entry assembly), newest first.
        public async Task<UpdateInfo> CheckForUpdatesQuietly()
        {
            string xml;
            try
            {
                using (var client = new HttpClient())
                {
                    xml = await client.GetStringAsync(_appCastUrl);
                }
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException or InvalidOperationException or UriFormatException)
            {
                LogWriter?.PrintMessage("Could not download the appcast from {0}: {1}", _appCastUrl, e.Message);
                return new UpdateInfo(UpdateStatus.CouldNotDetermine);
            }

            List<AppCastItem> items;
            try
            {
                items = XDocument.Parse(xml).Descendants("item").Select(Read).ToList();
            }
            catch (System.Xml.XmlException e)
            {
                LogWriter?.PrintMessage("Could not read the appcast: {0}", e.Message);
                return new UpdateInfo(UpdateStatus.CouldNotDetermine);
            }

            var installed = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
            var updates = items.Where(i => ParseVersion(i.Version) > installed).OrderByDescending(i => ParseVersion(i.Version)).ToList();
            LogWriter?.PrintMessage("Appcast has {0} item(s), {1} newer than {2}", items.Count, updates.Count, installed);
            return new UpdateInfo(updates.Count > 0 ? UpdateStatus.UpdateAvailable : UpdateStatus.UpdateNotAvailable, updates);
        }

        static AppCastItem Read(XElement item)
        {
            var enclosure = item.Element("enclosure");
            return new AppCastItem
            {
                Version = (string)enclosure?.Attribute(Sparkle + "version") ?? (string)item.Element(Sparkle + "version"),
                ShortVersion = (string)enclosure?.Attribute(Sparkle + "shortVersionString") ?? (string)item.Element(Sparkle + "shortVersionString"),
                Description = (string)item.Element("description"),
                DownloadLink = (string)enclosure?.Attribute("url"),
                DownloadSignature = (string)enclosure?.Attribute(Sparkle + "edSignature") ?? (string)enclosure?.Attribute(Sparkle + "signature")
            };
        }

        static Version ParseVersion(string version)
        {
            var digits = new string((version ?? string.Empty).TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()).Trim('.');
            return Version.TryParse(digits.Contains('.') ? digits : digits + ".0", out var parsed) ? parsed : new Version(0, 0);
        }
    }
}
