/*
 * Loads and saves the user's settings as an XML file under local application data, switches a
 * per-user Windows Run entry on or off, and tracks a 30-day demo period that an activation code
 * can lift. AppSettings.Load imports from other locations when its own file is missing, then
 * parses fields and tiles. If parsing fails it falls back to the .bak copy that Save leaves behind
 * when it replaces the file through a temp file. LicenseManager keeps static state that Initialize
 * must set up first (Tick calls it if needed). It merges install and last-seen times from a
 * DPAPI-protected file and the registry, keeping the earliest install and the latest last-seen
 * time. Tick advances the last-seen time and flags the clock when it runs back more than ten
 * minutes.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Linq;
using Microsoft.Win32;

namespace VelneNo
{
    /// <summary>
    /// Public fields hold settings with their defaults. Load overwrites only fields whose elements
    /// it finds, so a missing element keeps the value shown here.
    /// </summary>
    class AppSettings
    {
        public string Greeting = "Vítejte u svého počítače";
        public string DisplayName = "";
        public bool KioskMode = true;
        public bool FormalAddress = true;
        public string WeatherCity = "";
        /// <summary>
        /// Each instance gets its own default list. The import branch in Load patches tiles by
        /// position (0, 1 and 4), so reordering Defaults changes which tiles those imports touch.
        /// </summary>
        public List<TileItem> Tiles = Defaults();
        public string FamilyCallUrl = "";
        /// <summary>
        /// The salt and hash are only read and written back as text in this file; nothing here
        /// computes or checks them.
        /// </summary>
        public string HelperPinSalt = "";
        public string HelperPinHash = "";
        public string SupportPerson = "Rodina nebo správce počítače";
        public string SupportPhone = "";

        /// <summary>
        /// Per-user folder that also holds licence.bin for LicenseManager, so changing it moves
        /// both files.
        /// </summary>
        public static string DataDir
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelneRa", "VelneNo");
            }
        }

        public static string SettingsPath
        {
            get { return Path.Combine(DataDir, "nastaveni.xml"); }
        }

        /// <summary>
        /// Every kind used here must stay in the set Load accepts, or the tile would be dropped on
        /// the next load.
        /// </summary>
        public static List<TileItem> Defaults()
        {
            return new List<TileItem>
            {
                new TileItem("Internet", "Vyhledávání a webové stránky", "web", "https://www.seznam.cz/"),
                new TileItem("E-mail", "Otevřít elektronickou poštu", "web", "https://email.seznam.cz/"),
                new TileItem("Fotografie", "Prohlížet vlastní fotografie", "photos", ""),
                new TileItem("Dokumenty", "Otevřít uložené soubory", "documents", ""),
                new TileItem("Volání s rodinou", "Zavolat blízkým", "familycall", ""),
                new TileItem("Potřebuji pomoc", "Kontakt a vzdálená pomoc", "help", "")
            };
        }

        /// <summary>
        /// Returns the text of the first child with that name, or the fallback when there is none.
        /// An empty element yields "" rather than the fallback.
        /// </summary>
        static string Read(XElement root, string field, string otherwise)
        {
            XElement element = root.Element(field);
            return element == null ? otherwise : element.Value;
        }

        public bool WelcomeCompleted = false;
        public bool NameReminderShown = false;
        public bool LargeText = false;

        /// <summary>
        /// Never returns null. It throws InvalidDataException only when the main file cannot be
        /// parsed and no usable .bak exists.
        /// </summary>
        public static AppSettings Load()
        {
            AppSettings settings = new AppSettings();
            // The copy does not overwrite, so an existing file is left alone. CreateDirectory
            // comes first because DataDir may not exist yet.
            if (!File.Exists(SettingsPath))
            {
                string oldPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelneRa", "SeniorFlow", "nastaveni.xml");
                if (File.Exists(oldPath))
                {
                    Directory.CreateDirectory(DataDir);
                    File.Copy(oldPath, SettingsPath, false);
                }
            }
            // With still no settings file, a few fields are imported from a differently shaped XML
            // file. Any error there is swallowed and defaults are returned. Nothing is saved here,
            // so the import repeats on every load until Save runs.
            if (!File.Exists(SettingsPath))
            {
                try
                {
                    string legacyPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SnadnyPocitac", "nastaveni.xml");
                    if (File.Exists(legacyPath))
                    {
                        XElement legacy = XDocument.Load(legacyPath).Root;
                        if (legacy != null)
                        {
                            settings.Greeting = Read(legacy, "Greeting", settings.Greeting);
                            settings.SupportPerson = Read(legacy, "SupportName", settings.SupportPerson);
                            settings.SupportPhone = Read(legacy, "SupportPhone", settings.SupportPhone);
                            settings.Tiles[0].Target = Read(legacy, "InternetUrl", settings.Tiles[0].Target);
                            settings.Tiles[1].Target = Read(legacy, "MailUrl", settings.Tiles[1].Target);
                            // The fallback is "" rather than the default, so a missing CallUrl
                            // leaves the family-call tile with an empty target.
                            settings.Tiles[4].Target = Read(legacy, "CallUrl", "");
                        }
                    }
                }
                catch
                {
                }
                return settings;
            }

            try
            {
                XElement root = XDocument.Load(SettingsPath).Root;
                // A root with any other name quietly yields defaults instead of an error.
                if (root == null || (root.Name != "VelneNo" && root.Name != "SeniorFlow")) return settings;

                settings.Greeting = Read(root, "Greeting", settings.Greeting);
                settings.DisplayName = Read(root, "DisplayName", "");
                // Flags that default to false turn true only on a case-insensitive "true".
                // KioskMode and FormalAddress default to true and turn false only on "false". So
                // "yes" or "0" leaves each flag at its default.
                settings.WelcomeCompleted = Read(root, "WelcomeCompleted", "false").Equals("true", StringComparison.OrdinalIgnoreCase);
                settings.NameReminderShown = Read(root, "NameReminderShown", "false").Equals("true", StringComparison.OrdinalIgnoreCase);
                settings.KioskMode = !Read(root, "KioskMode", "true").Equals("false", StringComparison.OrdinalIgnoreCase);
                settings.LargeText = Read(root, "LargeText", "false").Equals("true", StringComparison.OrdinalIgnoreCase);
                settings.FormalAddress = !Read(root, "FormalAddress", "true").Equals("false", StringComparison.OrdinalIgnoreCase);
                settings.WeatherCity = Read(root, "WeatherCity", "").Trim();
                settings.FamilyCallUrl = Read(root, "FamilyCallUrl", "").Trim();
                settings.HelperPinSalt = Read(root, "HelperPinSalt", "");
                settings.HelperPinHash = Read(root, "HelperPinHash", "");
                settings.SupportPerson = Read(root, "SupportPerson", settings.SupportPerson);
                settings.SupportPhone = Read(root, "SupportPhone", settings.SupportPhone);

                // When a Tiles element exists, the whole list is replaced, even by an empty one.
                // When it is absent, the defaults stay.
                XElement tiles = root.Element("Tiles");
                if (tiles != null)
                {
                    List<TileItem> loaded = new List<TileItem>();
                    foreach (XElement item in tiles.Elements("Tile"))
                    {
                        string name = (string)item.Attribute("name") ?? "";
                        string detail = (string)item.Attribute("detail") ?? "";
                        string kind = (string)item.Attribute("kind") ?? "";
                        string target = (string)item.Attribute("target") ?? "";
                        string image = (string)item.Attribute("image") ?? "";
                        // Tiles with a blank name or an unknown kind are skipped without error.
                        if (!string.IsNullOrWhiteSpace(name) && new[] { "web", "app", "folder", "photos", "documents", "help", "familycall" }.Contains(kind))
                        {
                            TileItem tile = new TileItem(name, detail, kind, target);
                            // The image name is kept only when the image store resolves it.
                            // Otherwise it is cleared, so a dangling name is not written back on
                            // the next Save.
                            tile.ImageFile = TileImageStore.GetPath(image) != null ? image : "";
                            loaded.Add(tile);
                        }
                    }
                    settings.Tiles = loaded;
                    // Rewrites tiles that exactly match certain name, detail or target
                    // combinations to the current wording. The third rule turns a web tile with
                    // that call URL into a familycall tile with an empty target. Every other tile
                    // is left untouched.
                    foreach (TileItem legacy in settings.Tiles)
                    {
                        if (legacy.Kind == "web" && legacy.Name == "Zprávy" && legacy.Target == "https://www.seznamzpravy.cz/")
                        {
                            legacy.Name = "Novinky";
                            legacy.Detail = "Zpravodajství z domova i světa";
                        }
                        if (legacy.Kind == "web" && legacy.Name == "Internet" && legacy.Detail == "Zprávy a vyhledávání")
                            legacy.Detail = "Vyhledávání a webové stránky";
                        if (legacy.Kind == "web" && legacy.Name == "Volání s rodinou" && legacy.Target == "https://meet.google.com/")
                        {
                            legacy.Kind = "familycall";
                            legacy.Target = "";
                            legacy.Detail = "Zavolat blízkým";
                        }
                    }
                }
            }
            catch (Exception)
            {
                // On a parse failure, a .bak that parses with an accepted root overwrites the main
                // file, and Load runs again on the restored copy.
                string backupPath = SettingsPath + ".bak";
                if (File.Exists(backupPath))
                {
                    try
                    {
                        XDocument backup = XDocument.Load(backupPath);
                        if (backup.Root != null && (backup.Root.Name == "VelneNo" || backup.Root.Name == "SeniorFlow"))
                        {
                            File.Copy(backupPath, SettingsPath, true);
                            return Load();
                        }
                    }
                    catch
                    {
                    }
                }
                throw new InvalidDataException("Nastavení nelze přečíst. Obnovte soubor nastaveni.xml ze zálohy nebo jej opravte.");
            }

            // Reached only after the main file parsed. A web tile with a blank target whose name
            // matches E-mail or the family-call name, ignoring case, gets a default URL.
            foreach (TileItem item in settings.Tiles)
            {
                if (item.Kind != "web" || !string.IsNullOrWhiteSpace(item.Target)) continue;
                if (item.Name.Equals("E-mail", StringComparison.OrdinalIgnoreCase)) item.Target = "https://email.seznam.cz/";
                else if (item.Name.Equals("Volání s rodinou", StringComparison.OrdinalIgnoreCase)) item.Target = "https://meet.google.com/";
            }
            return settings;
        }

        /// <summary>
        /// Each tile's Name and Kind must be non-null, because XAttribute rejects null values; the
        /// other strings are coalesced to "".
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(DataDir);
            XElement tiles = new XElement("Tiles");
            foreach (TileItem item in Tiles)
            {
                tiles.Add(new XElement("Tile",
                    new XAttribute("name", item.Name),
                    new XAttribute("detail", item.Detail ?? ""),
                    new XAttribute("kind", item.Kind),
                    new XAttribute("target", item.Target ?? ""),
                    new XAttribute("image", TileImageStore.GetPath(item.ImageFile) != null ? item.ImageFile : "")));
            }

            // Always written with the VelneNo root, one of the two root names Load accepts.
            XDocument document = new XDocument(new XElement("VelneNo",
                new XElement("Greeting", Greeting),
                new XElement("DisplayName", DisplayName ?? ""),
                new XElement("WelcomeCompleted", WelcomeCompleted ? "true" : "false"),
                new XElement("NameReminderShown", NameReminderShown ? "true" : "false"),
                new XElement("KioskMode", KioskMode ? "true" : "false"),
                new XElement("LargeText", LargeText ? "true" : "false"),
                new XElement("FormalAddress", FormalAddress ? "true" : "false"),
                new XElement("WeatherCity", WeatherCity ?? ""),
                new XElement("FamilyCallUrl", FamilyCallUrl ?? ""),
                new XElement("HelperPinSalt", HelperPinSalt ?? ""),
                new XElement("HelperPinHash", HelperPinHash ?? ""),
                new XElement("SupportPerson", SupportPerson),
                new XElement("SupportPhone", SupportPhone),
                tiles));

            // The document is written to a temp file first, so a failed write leaves the current
            // file intact. File.Replace swaps it in and keeps the previous file as .bak, which
            // Load falls back to. On a first save there is nothing to back up, so a plain move is
            // used.
            string tempPath = SettingsPath + ".tmp";
            document.Save(tempPath);
            if (File.Exists(SettingsPath))
                File.Replace(tempPath, SettingsPath, SettingsPath + ".bak");
            else
                File.Move(tempPath, SettingsPath);
        }
    }

    /// <summary>
    /// Manages one value in the per-user Run key, which Windows reads at sign-in to start programs.
    /// </summary>
    static class StartupControl
    {
        const string Key = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static bool Enabled()
        {
            // Only checks that the value exists, not that it points at the running executable.
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(Key))
                return run != null && run.GetValue("VelneNo") != null;
        }

        public static void SetEnabled(bool enable)
        {
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(Key))
            {
                if (enable)
                {
                    // The path is quoted so a path containing spaces is read as one command.
                    run.SetValue("VelneNo", "\"" + Application.ExecutablePath + "\"", RegistryValueKind.String);
                }
                else
                {
                    // Passing false means no exception is thrown when the value is already absent.
                    run.DeleteValue("VelneNo", false);
                }
                // A second value name is removed on every call, whether enabling or disabling.
                run.DeleteValue("SeniorFlow", false);
            }
        }
    }

    /// <summary>
    /// All state is static and process-wide. Status, Expired and the other properties read fields
    /// that only Initialize fills, so Initialize or Tick must run before them.
    /// </summary>
    static class LicenseManager
    {
        static readonly byte[] Salt = Encoding.UTF8.GetBytes("VelneRa-SeniorFlow-v2-local-state");
        const string RegKey = @"Software\VelneRa\VelneNo";
        static string LicensePath { get { return Path.Combine(AppSettings.DataDir, "licence.bin"); } }

        /// <summary>
        /// Uppercase hex SHA-256 of an accepted activation code, or "" while in demo.
        /// </summary>
        static string activationHash = "";
        static DateTime installedUtc;
        static DateTime lastUtc;
        /// <summary>
        /// Set when the current UTC time is more than ten minutes behind the last recorded time, or
        /// in Initialize also the install time.
        /// </summary>
        static bool clockTampered;
        static bool initialized;

        /// <summary>
        /// Parses a ticks string written by SaveState. Empty, signed, spaced or non-numeric text
        /// and values below the fixed lower bound all become DateTime.MinValue, the "unknown"
        /// marker used throughout.
        /// </summary>
        static DateTime ReadTicks(string raw)
        {
            long ticks;
            if (!long.TryParse(raw, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out ticks)) return DateTime.MinValue;
            if (ticks < new DateTime(2024, 1, 1).Ticks || ticks > DateTime.MaxValue.Ticks) return DateTime.MinValue;
            return new DateTime(ticks, DateTimeKind.Utc);
        }

        public static void Initialize()
        {
            if (initialized) return;
            // The directory must exist before licence.bin can be copied in or written.
            Directory.CreateDirectory(AppSettings.DataDir);
            string oldLicense = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelneRa", "SeniorFlow", "licence.bin");
            if (!File.Exists(LicensePath) && File.Exists(oldLicense))
            {
                File.Copy(oldLicense, LicensePath, false);
            }
            DateTime fileInstalled = DateTime.MinValue;
            DateTime fileLast = DateTime.MinValue;
            if (File.Exists(LicensePath))
            {
                try
                {
                    // Data Protection API; čitelné pouze v uživatelském účtu.
                    byte[] protectedData = File.ReadAllBytes(LicensePath);
                    // Needs the same entropy bytes and account scope as SaveState. A file from
                    // another account or with altered bytes makes Unprotect throw, and startup
                    // aborts instead of starting a fresh trial. Fewer than three lines just leaves
                    // all values unknown.
                    byte[] plain = ProtectedData.Unprotect(protectedData, Salt, DataProtectionScope.CurrentUser);
                    string text = Encoding.UTF8.GetString(plain);
                    string[] parts = text.Split('\n');
                    if (parts.Length >= 3)
                    {
                        fileInstalled = ReadTicks(parts[0]);
                        fileLast = ReadTicks(parts[1]);
                        activationHash = parts[2].Trim();
                        // The stored hash is checked against the accepted list again, so a hash
                        // that is no longer listed reverts to demo.
                        if (!LicenseKeys.ValidHashes.Contains(activationHash)) activationHash = "";
                    }
                }
                catch (Exception)
                {
                    throw new InvalidDataException("Soubor licence.bin není platný nebo patří jinému účtu Windows. Z důvodu ochrany zkušební doby nelze aplikaci spustit. Kontaktujte podporu VelneRa.");
                }
            }

            DateTime regInstalled;
            DateTime regLast;
            // CreateSubKey opens or creates the key. A missing value gives null, Convert.ToString
            // turns that into "", and ReadTicks maps it to unknown.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegKey))
            {
                regInstalled = ReadTicks(Convert.ToString(key.GetValue("InstallUtc"), System.Globalization.CultureInfo.InvariantCulture));
                regLast = ReadTicks(Convert.ToString(key.GetValue("LastUtc"), System.Globalization.CultureInfo.InvariantCulture));
            }
            using (RegistryKey oldKey = Registry.CurrentUser.OpenSubKey(@"Software\VelneRa\SeniorFlow"))
            {
                if (oldKey != null)
                {
                    DateTime old1 = ReadTicks(Convert.ToString(oldKey.GetValue("InstallUtc"), System.Globalization.CultureInfo.InvariantCulture));
                    DateTime old2 = ReadTicks(Convert.ToString(oldKey.GetValue("LastUtc"), System.Globalization.CultureInfo.InvariantCulture));
                    // Merges the second key: its install time wins when earlier or when the first
                    // is unknown, and its last-seen time wins when later.
                    if (old1 != DateTime.MinValue && (regInstalled == DateTime.MinValue || old1 < regInstalled)) regInstalled = old1;
                    if (old2 > regLast) regLast = old2;
                }
            }

            // Použije se nejstarší známé datum instalace; bez něj se vezme současný čas.
            DateTime now = DateTime.UtcNow;
            // Example: file install on day 5 and registry on day 3 gives day 3. If only one is
            // known, that one is used. If neither is known, now is used, which starts a fresh
            // 30-day period.
            if (fileInstalled != DateTime.MinValue && regInstalled != DateTime.MinValue)
                installedUtc = fileInstalled < regInstalled ? fileInstalled : regInstalled;
            else if (fileInstalled != DateTime.MinValue)
                installedUtc = fileInstalled;
            else if (regInstalled != DateTime.MinValue)
                installedUtc = regInstalled;
            else
                installedUtc = now;

            lastUtc = fileLast > regLast ? fileLast : regLast;
            if (lastUtc == DateTime.MinValue) lastUtc = now;
            // Example: with lastUtc at 12:00, a clock reading 11:55 is within tolerance, but 11:45
            // marks the clock as tampered.
            clockTampered = now < lastUtc.AddMinutes(-10) || now < installedUtc.AddMinutes(-10);
            initialized = true;
            // Writes the merged state to both stores at once so they agree. Online licensing
            // starts only after the local state is ready.
            SaveState(now);
            OnlineLicensing.Initialize();
        }

        static void SaveState(DateTime observedNow)
        {
            // lastUtc only ever moves forward and never while the clock is flagged, so setting the
            // clock back cannot lower it.
            if (!clockTampered && observedNow > lastUtc) lastUtc = observedNow;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegKey))
            {
                key.SetValue("InstallUtc", installedUtc.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture), RegistryValueKind.String);
                key.SetValue("LastUtc", lastUtc.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture), RegistryValueKind.String);
            }
            string text = installedUtc.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n" +
                          lastUtc.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n" + activationHash;
            // Uses the same entropy and CurrentUser scope as Initialize, so only this Windows
            // account can read the file back. The temp file is copied over the target and then
            // deleted.
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), Salt, DataProtectionScope.CurrentUser);
            string tempPath = LicensePath + ".tmp";
            File.WriteAllBytes(tempPath, data);
            File.Copy(tempPath, LicensePath, true);
            File.Delete(tempPath);
        }

        /// <summary>
        /// Unlike Initialize, this check compares only against lastUtc, and it clears the flag once
        /// the clock is back within tolerance. State is saved only when time has moved more than a
        /// minute past lastUtc, which limits writes.
        /// </summary>
        public static void Tick()
        {
            if (!initialized) Initialize();
            DateTime now = DateTime.UtcNow;
            clockTampered = now < lastUtc.AddMinutes(-10); // 10 min tolerance pro přesuny času
            if (!clockTampered && now > lastUtc.AddMinutes(1)) SaveState(now); // pouze dobré vzorky
        }

        public static bool Full
        {
            // Full when online licensing is active or the stored hash is in the accepted list.
            get { return OnlineLicensing.Active || (!string.IsNullOrEmpty(activationHash) && LicenseKeys.ValidHashes.Contains(activationHash)); }
        }

        public static DateTime ExpiresUtc { get { return installedUtc.AddDays(30); } }
        public static TimeSpan Remaining { get { return ExpiresUtc - DateTime.UtcNow; } }
        /// <summary>
        /// The demo ends 30 days after install or when the clock is flagged; a full licence never
        /// expires.
        /// </summary>
        public static bool Expired { get { return !Full && (Remaining <= TimeSpan.Zero || clockTampered); } }
        public static bool TimeIssue { get { return !Full && clockTampered; } }
        /// <summary>
        /// int.MaxValue means there is no tile limit for the full version.
        /// </summary>
        public static int Limit { get { return Full ? int.MaxValue : 8; } } // demo max 8 dlaždic

        public static string Status
        {
            get
            {
                if (Full) return "PLNÁ VERZE  •  bez časového omezení";
                if (clockTampered) return "DEMO  •  problém s datem a časem";
                // Example: 2 days 5.5 hours remaining shows days 2, hours 5, minutes 30. Hours and
                // Minutes are components of the span, not totals.
                TimeSpan r = Remaining;
                if (r <= TimeSpan.Zero) return "DEMO SKONČILO  •  aktivujte plnou verzi";
                int days = (int) r.TotalDays;
                return string.Format(System.Globalization.CultureInfo.GetCultureInfo("cs-CZ"), "DEMO  •  zbývá {0} dní, {1} hod. a {2} min.  •  max. 8 dlaždic",
                    days, r.Hours, r.Minutes);
            }
        }

        /// <summary>
        /// Returns false and changes nothing unless the normalized code is exactly 20 characters
        /// and its hash is accepted. On success the new state is saved at once.
        /// </summary>
        public static bool Activate(string rawCode)
        {
            string code = Normalize(rawCode);
            if (code.Length != 20) return false;
            string h = Hash(code);
            if (!LicenseKeys.ValidHashes.Contains(h)) return false;
            activationHash = h;
            SaveState(DateTime.UtcNow);
            return true;
        }

        static string Normalize(string input)
        {
            // Example: " sf2-abcd-efgh " becomes "SF2-ABCD-EFGH", then loses its leading prefix,
            // then its dashes, giving "ABCDEFGH". The prefix is removed only at the very start.
            string s = (input ?? "").Trim().ToUpperInvariant();
            if (s.StartsWith("SF2-")) s = s.Substring(4);
            return s.Replace("-", "").Replace(" ", "");
        }

        static string Hash(string raw)
        {
            using (var sha = SHA256.Create())
            {
                // The fixed prefix must match how the accepted hashes were produced. The output is
                // 64 uppercase hex characters without dashes.
                byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes("SENIORFLOW|" + raw));
                return BitConverter.ToString(h).Replace("-", "");
            }
        }
    }
}
