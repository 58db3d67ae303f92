/*
 * Checks the licensing server for a newer release, downloads its MSI installer, verifies it and
 * offers to run it. Check runs the work on a thread-pool task. GetLatest fetches JSON metadata,
 * rejects anything malformed or not newer, and checks an RSA signature over the key fields.
 * DownloadAndVerify streams the installer into a temporary file, checks its size and SHA-256
 * against the signed values, then moves it into place. Dialogs are posted back to the owner form
 * through Show, and the shared running flag lets only one background check run at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Xml.Linq;

namespace VelneNo
{
    internal static class PrimaUpdate
    {
        /// <summary>
        /// Metadata of one release as parsed and signature-checked by GetLatest; Sha256 holds
        /// lowercase hex and Size a byte count.
        /// </summary>
        private sealed class Release
        {
            public string Version;
            public string FileName;
            public string Sha256;
            public long Size;
        }

        /// <summary>
        /// Public half of the release signing key; VerifySignature reads only its Modulus and
        /// Exponent elements.
        /// </summary>
        private const string ReleasePublicKeyXml = "<RSAKeyValue><Modulus>5TM1Sm/IhTlKsyLj9LvaAFcOJKAPZUTOGwWwaro1ILDDFbInloo+7y/pIvOGz+bXyEdLUOxVemlZzDGb7GAgHBBAXRRE4NBwtnG8xryhi5oth4cyT5b5ui3/R3WeKoN6a//RXjoK1xRLbfCPbnG4MhJsoIreGGtqYLUybsvuUsixF8V+hhgGQASJEKO5bHZNqWkSyIXTftdwjSlJLudA1PPXzOKudkXRDQhyHV5rBfFvrT+GJQ+a29n17K6xAm+pfagneq1Urj1hfzxLHHkLffee8zhg6SvwuFGWDQQ9bC8D5R0vrlSRSCSyq7o4J2fkCi5DKJ1HRRxk3zvt0zfIPcUzln54dbUGj1sETW1EZ+fTuHtY2tuzgPjP3plhDnhsN24+NS9Whio7nQZt+8k9uQ1s3c2K7hzh+5UPaCH5GlzN61mkdbN0iFi4zt30JaB0NmD9FSTBZa9lhoeGoGWX+QDbqosxnksdf7jDwvMZXKOMFoIp3yW4oGZBqcFBI+81</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// 125829120 bytes is 120 × 1024 × 1024, the upper bound on both declared and downloaded
        /// installer size.
        /// </summary>
        private const long MaxMsiBytes = 125829120;
        /// <summary>
        /// 0 when idle and 1 while a background check runs; it is only changed through Interlocked.
        /// </summary>
        private static int running;

        public static void Check(Form owner, bool manual)
        {
            // Exchange stores 1 and returns the old value, so a call made while another check runs
            // returns at once, without a message even when manual.
            if (Interlocked.Exchange(ref running, 1) != 0) return;
            Task.Run(delegate()
            {
                try
                {
                    // Null means there is nothing newer; any metadata or download error goes to
                    // the outer catch.
                    Release release = GetLatest();
                    if (release == null)
                    {
                        if (manual) Show(owner, delegate() { MessageBox.Show(owner, "Máte aktuální verzi KlidKlik.", "Aktualizace", MessageBoxButtons.OK, MessageBoxIcon.Information); });
                        return;
                    }
                    // The file is downloaded and verified before the user is asked, so the prompt
                    // only appears once a checked installer is on disk.
                    string installer = DownloadAndVerify(release);
                    Show(owner, delegate()
                    {
                        // The dialog runs later on the UI thread, by which time the form may
                        // already be closed.
                        if (owner.IsDisposed) return;
                        DialogResult answer = MessageBox.Show(owner, "Nová verze KlidKlik " + release.Version + " je připravena.\n\nAktualizace byla bezpečně stažena a ověřena.\n\nChcete ji nyní nainstalovat? KlidKlik se během instalace zavře.", "KlidKlik – aktualizace", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2);
                        if (answer != DialogResult.Yes) return;
                        try
                        {
                            // The installer path is quoted because it may contain spaces; /passive
                            // shows only a progress bar and /norestart stops msiexec from
                            // rebooting.
                            ProcessStartInfo startInfo = new ProcessStartInfo("msiexec.exe", "/i \"" + installer + "\" /passive /norestart");
                            startInfo.UseShellExecute = true;
                            Process.Start(startInfo);
                            owner.Close();
                        }
                        catch (Exception error)
                        {
                            // Failures to start msiexec happen inside the UI callback, so they are
                            // logged here rather than in the outer catch.
                            AppDiagnostics.Write("Instalace aktualizace", error);
                            MessageBox.Show(owner, "Instalaci se nepodařilo spustit: " + error.Message, "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    });
                }
                catch (Exception error)
                {
                    // Automatic checks fail quietly apart from the diagnostics log; only a manual
                    // check shows the error.
                    AppDiagnostics.Write("Kontrola aktualizací", error);
                    if (manual) Show(owner, delegate() { MessageBox.Show(owner, "Aktualizaci se nepodařilo ověřit nebo stáhnout.\nZkontrolujte internetové připojení.\n\n" + error.Message, "KlidKlik – aktualizace", MessageBoxButtons.OK, MessageBoxIcon.Warning); });
                }
                finally { Interlocked.Exchange(ref running, 0); }
            });
        }

        /// <summary>
        /// Posts the action to the form's UI thread with BeginInvoke, which needs a created handle;
        /// exceptions raised when the form closes in between are swallowed, so the message is
        /// simply dropped.
        /// </summary>
        private static void Show(Form owner, MethodInvoker action)
        {
            try { if (!owner.IsDisposed && owner.IsHandleCreated) owner.BeginInvoke(action); }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        private static Release GetLatest()
        {
            Uri uri = new Uri(OnlineLicensing.Endpoint + "/api/updates/latest");
            if (uri.Scheme != Uri.UriSchemeHttps) throw new InvalidOperationException("Aktualizační server musí používat HTTPS.");
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "GET";
            // Redirects are disabled and the response host is compared below, so data can only
            // come from the configured host.
            request.AllowAutoRedirect = false;
            request.Timeout = 10000;
            request.ReadWriteTimeout = 10000;
            string json;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                // GetResponse already throws on error statuses; this also rejects other non-200
                // replies such as 204.
                if (response.StatusCode != HttpStatusCode.OK || response.ResponseUri.Host != uri.Host) throw new InvalidDataException("Neplatná odpověď aktualizační služby.");
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) json = reader.ReadToEnd();
            }
            // A JSON object deserializes to a dictionary; an array or scalar gives null and is
            // treated as no update.
            Dictionary<string, object> values = new JavaScriptSerializer().DeserializeObject(json) as Dictionary<string, object>;
            // Only a literal boolean true counts; a missing key, false, or the string "true" all
            // mean no update.
            if (values == null || !values.ContainsKey("available") || !(values["available"] is bool) || !(bool)values["available"]) return null;
            Release release = new Release();
            // A missing key here throws KeyNotFoundException, which reaches Check's outer catch.
            release.Version = Convert.ToString(values["version"]);
            release.FileName = Convert.ToString(values["filename"]);
            release.Sha256 = Convert.ToString(values["sha256"]).ToLowerInvariant();
            release.Size = Convert.ToInt64(values["size"], CultureInfo.InvariantCulture);
            string signature = Convert.ToString(values["signature"]);
            Version latest, current;
            // Version.TryParse needs two to four numeric parts, e.g. "1.5.0".
            if (!Version.TryParse(release.Version, out latest) || !Version.TryParse(AppVersion.Display, out current)) throw new InvalidDataException("Neplatné číslo verze.");
            // An equal or older version ends the check without downloading.
            if (latest <= current) return null;
            // For version 1.5.0 the name must be exactly "VelneNo-1.5.0.msi" or
            // "KlidKlik-1.5.0.msi", which also keeps it usable in the URL and file path; the size
            // must lie between 10240 and MaxMsiBytes and the hash must be 64 hex digits.
            if (!(release.FileName == "VelneNo-" + release.Version + ".msi" || release.FileName == "KlidKlik-" + release.Version + ".msi") || release.Size < 10240 || release.Size > MaxMsiBytes || !Regex.IsMatch(release.Sha256, "^[0-9a-f]{64}$")) throw new InvalidDataException("Neplatná metadata aktualizace.");
            // The signed text joins a fixed prefix and the four fields with pipes, e.g.
            // "PPCUPDATE1|1.5.0|KlidKlik-1.5.0.msi|<hash>|2048000"; signing the hash and size ties
            // the later file checks to the key.
            string message = "PPCUPDATE1|" + release.Version + "|" + release.FileName + "|" + release.Sha256 + "|" + release.Size.ToString(CultureInfo.InvariantCulture);
            // Invalid Base64 throws FormatException, which is handled like any other failed check.
            if (!VerifySignature(Encoding.UTF8.GetBytes(message), Convert.FromBase64String(signature))) throw new InvalidDataException("Digitální podpis aktualizace není platný.");
            return release;
        }

        private static bool VerifySignature(byte[] bytes, byte[] signature)
        {
            XElement key = XElement.Parse(ReleasePublicKeyXml);
            RSAParameters parameters = new RSAParameters { Modulus = Convert.FromBase64String(key.Element("Modulus").Value), Exponent = Convert.FromBase64String(key.Element("Exponent").Value) };
            // Provider type 24 is the RSA and AES provider, which supports SHA-256 hashes.
            CspParameters cspParameters = new CspParameters(24);
            using (RSACryptoServiceProvider provider = new RSACryptoServiceProvider(cspParameters))
            {
                // Keeps the imported public key out of any persistent key container.
                provider.PersistKeyInCsp = false;
                provider.ImportParameters(parameters);
                // VerifyHash checks a PKCS#1 v1.5 signature over the SHA-256 digest of the message
                // bytes.
                using (SHA256 sha = SHA256.Create()) return provider.VerifyHash(sha.ComputeHash(bytes), CryptoConfig.MapNameToOID("SHA256"), signature);
            }
        }

        private static string DownloadAndVerify(Release release)
        {
            string folder = Path.Combine(AppSettings.DataDir, "updates");
            Directory.CreateDirectory(folder);
            string target = Path.Combine(folder, release.FileName);
            // A file left by an earlier run is reused only if its size and hash match, which skips
            // the network.
            if (File.Exists(target) && IsValidFile(target, release)) return target;
            // Bytes go to a ".download" file first, so target only ever receives a file that
            // passed the check.
            string part = target + ".download";
            try
            {
                Uri uri = new Uri(OnlineLicensing.Endpoint + "/downloads/" + release.FileName);
                if (uri.Scheme != Uri.UriSchemeHttps) throw new InvalidOperationException("Pouze HTTPS.");
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.AllowAutoRedirect = false;
                request.Timeout = 15000;
                // Timeout bounds waiting for the response; ReadWriteTimeout bounds each read of
                // the body.
                request.ReadWriteTimeout = 20000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK || response.ResponseUri.Host != uri.Host) throw new InvalidDataException("Nesprávná adresa aktualizace.");
                    using (Stream source = response.GetResponseStream())
                    using (FileStream output = new FileStream(part, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        byte[] buffer = new byte[65536];
                        long total = 0;
                        int count;
                        while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            total += count;
                            // The download stops as soon as it exceeds the declared size; a
                            // shorter file is caught by the length check in IsValidFile.
                            if (total > release.Size || total > MaxMsiBytes) throw new InvalidDataException("Nesprávná velikost aktualizace.");
                            output.Write(buffer, 0, count);
                        }
                    }
                }
                if (!IsValidFile(part, release)) throw new InvalidDataException("Kontrolní součet aktualizace nesouhlasí.");
                // File.Move fails when the destination exists, so an old, invalid target is
                // deleted first.
                if (File.Exists(target)) File.Delete(target);
                File.Move(part, target);
                return target;
            }
            finally { try { if (File.Exists(part)) File.Delete(part); } catch { } }
        }

        /// <summary>
        /// Compares the length first, so files of the wrong size are rejected without hashing.
        /// </summary>
        private static bool IsValidFile(string path, Release release)
        {
            if (!File.Exists(path) || new FileInfo(path).Length != release.Size) return false;
            using (FileStream stream = File.OpenRead(path)) using (SHA256 sha = SHA256.Create())
            {
                // BitConverter gives dash-separated uppercase pairs such as "AB-CD"; stripping
                // dashes and lowering the case matches the format set when Sha256 was read.
                string value = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                return string.Equals(value, release.Sha256, StringComparison.Ordinal);
            }
        }
    }
}
