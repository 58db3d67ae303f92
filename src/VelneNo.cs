/*
 * Supplies the shared look of the launcher and several small services used by its forms. Theme
 * builds styled buttons, labels and text boxes, and paints owner-drawn list rows. TileItem holds
 * one tile's data and TileImageStore keeps its picture as a 160×160 PNG under the data folder.
 * HelperPin hashes and checks the helper PIN, with a 15-minute unlock window and a 1-minute
 * lockout kept in static fields. LiveWeather turns a city name into a short Czech weather line
 * using two Open-Meteo web requests.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;

namespace VelneNo
{
    static class Theme
    {
        public static readonly Color Navy = Color.FromArgb(17, 34, 68), Navy2 = Color.FromArgb(32, 64, 128);
        public static readonly Color HeaderTop = Color.FromArgb(18, 36, 74), HeaderBottom = Color.FromArgb(33, 72, 150);
        public static readonly Color Blue = Color.FromArgb(37, 99, 235), BlueHover = Color.FromArgb(29, 78, 216), BluePressed = Color.FromArgb(30, 64, 175), BlueSoft = Color.FromArgb(232, 240, 254);
        public static readonly Color Text = Color.FromArgb(15, 23, 42), Muted = Color.FromArgb(51, 65, 85), Background = Color.FromArgb(243, 246, 251), Surface = Color.White, Border = Color.FromArgb(218, 225, 236);
        public static readonly Color Teal = Color.FromArgb(15, 118, 110), Warning = Color.FromArgb(146, 64, 14), WarningSoft = Color.FromArgb(254, 243, 199);
        /// <summary>
        /// Button, Label and Entry read TextScale only when they create a control, so changing this
        /// flag affects only controls built afterwards.
        /// </summary>
        public static bool LargeText = false;
        /// <summary>
        /// With large text on, a base size of 11 becomes 13.42 points.
        /// </summary>
        public static float TextScale { get { return LargeText ? 1.22f : 1f; } }
        public const string FontName = "Segoe UI", FontSemibold = "Segoe UI Semibold";

        public static Button Button(string title, bool primary = false, int width = 155)
        {
            return new PrimaButton(primary) { Text = title, Width = width, Height = 49, Cursor = Cursors.Hand,
                BackColor = primary ? Blue : Surface, ForeColor = primary ? Color.White : Text,
                Font = new Font(FontSemibold, 11f * TextScale, FontStyle.Regular), Margin = new Padding(0, 0, 9, 0) };
        }

        /// <summary>
        /// Bold text of size 15 or more uses the Semibold face; smaller bold text uses the regular
        /// face with the Bold style. Example: size 18 bold with large text gives Semibold at 21.96
        /// points.
        /// </summary>
        public static Label Label(string text, float size, bool bold = false, Color? color = null)
        {
            float actualSize = size * TextScale;
            return new Label { Text = text, AutoSize = false,
                Font = bold && size >= 15 ? new Font(FontSemibold, actualSize) : new Font(FontName, actualSize, bold ? FontStyle.Bold : FontStyle.Regular),
                ForeColor = color ?? Text, UseMnemonic = false };
        }

        public static TextBox Entry(string value = "")
        {
            return new TextBox { Text = value ?? "", Font = new Font(FontName, 12f * TextScale), BorderStyle = BorderStyle.FixedSingle, BackColor = Surface, ForeColor = Text };
        }

        public static void StyleMenu(ContextMenuStrip menu) { menu.Renderer = new PrimaMenuRenderer(); }

        /// <summary>
        /// Paints one owner-drawn list item: a white background, then a rounded highlight and a
        /// left marker bar when selected, an optional badge, a title and an optional second line.
        /// These fonts have fixed sizes and ignore TextScale.
        /// </summary>
        public static void DrawListRow(DrawItemEventArgs e, string title, string detail, string badge)
        {
            Graphics g = e.Graphics; g.SmoothingMode = SmoothingMode.AntiAlias;
            bool selected = (e.State & DrawItemState.Selected) != 0;
            using (SolidBrush b = new SolidBrush(Surface)) g.FillRectangle(b, e.Bounds);
            // The row is inset 4 px on each side and 2 px top and bottom, so highlights of
            // neighbouring items never touch.
            Rectangle row = new Rectangle(e.Bounds.X + 4, e.Bounds.Y + 2, e.Bounds.Width - 8, e.Bounds.Height - 4);
            if (selected)
            {
                using (GraphicsPath r = GraphicTools.Rounded(row, 8)) using (SolidBrush b = new SolidBrush(Theme.BlueSoft)) g.FillPath(b, r);
                using (GraphicsPath marker = GraphicTools.Rounded(new Rectangle(row.X + 5, row.Y + 8, 4, row.Height - 16), 2))
                using (SolidBrush b = new SolidBrush(Theme.Blue)) g.FillPath(b, marker);
            }
            int left = row.X + 18;
            if (!string.IsNullOrEmpty(badge))
            {
                // The badge is 34×26 and centred vertically. Text starts 14 px after it, or 18 px
                // into the row when there is no badge.
                Rectangle badgeRect = new Rectangle(left, row.Y + (row.Height - 26) / 2, 34, 26);
                using (GraphicsPath p = GraphicTools.Rounded(badgeRect, 8))
                using (SolidBrush b = new SolidBrush(selected ? Theme.Blue : Theme.Background)) g.FillPath(b, p);
                using (Font font = new Font(Theme.FontSemibold, 9.5f))
                    TextRenderer.DrawText(g, badge, font, badgeRect, selected ? Color.White : Theme.Muted, TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                left = badgeRect.Right + 14;
            }
            int width = row.Right - left - 10; bool hasDetail = !string.IsNullOrEmpty(detail);
            // With a detail line the title takes the upper half plus 2 px and sits at its bottom
            // edge. Example: a 60 px item gives a 56 px row, a 30 px title area, and a detail area
            // 32 px down that is 22 px tall.
            int titleHeight = hasDetail ? row.Height / 2 + 2 : row.Height;
            using (Font font = new Font(Theme.FontSemibold, 12f))
                TextRenderer.DrawText(g, title, font, new Rectangle(left, row.Y + (hasDetail ? 3 : 0), width, titleHeight), Theme.Text,
                    (hasDetail ? TextFormatFlags.Bottom : TextFormatFlags.VerticalCenter) | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
            if (hasDetail)
                using (Font font = new Font(Theme.FontName, 10f))
                    TextRenderer.DrawText(g, detail, font, new Rectangle(left, row.Y + titleHeight + 2, width, row.Height - titleHeight - 4), Theme.Muted, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
            // The focus outline is drawn only while the row is also selected, so keyboard focus on
            // an unselected row shows nothing.
            if (selected && (e.State & DrawItemState.Focus) != 0)
                using (Pen pen = new Pen(Color.FromArgb(147, 180, 245), 1f)) using (GraphicsPath p = GraphicTools.Rounded(row, 8)) g.DrawPath(pen, p);
        }

        /// <summary>
        /// Blends linearly per channel, with amount clamped to 0..1. The result is always opaque
        /// because alpha is not carried over. Example: (0,0,0) and (200,100,50) at 0.5 give
        /// (100,50,25).
        /// </summary>
        public static Color Mix(Color a, Color b, float amount)
        {
            amount = Math.Max(0, Math.Min(1, amount));
            return Color.FromArgb((int)(a.R + (b.R - a.R) * amount), (int)(a.G + (b.G - a.G) * amount), (int)(a.B + (b.B - a.B) * amount));
        }

        /// <summary>
        /// True only for absolute URIs whose scheme is http or https; relative paths and other
        /// schemes such as file give false.
        /// </summary>
        public static bool IsHttp(string address)
        {
            Uri u; return Uri.TryCreate(address, UriKind.Absolute, out u) && (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps);
        }
    }

    class TileItem
    {
        /// <summary>
        /// ImageFile holds a bare file name from TileImageStore, or an empty string when the tile
        /// has no picture.
        /// </summary>
        public string Name, Detail, Kind, Target; public string ImageFile = "";
        public TileItem(string name, string detail, string kind, string target) { Name = name; Detail = detail; Kind = kind; Target = target; }
        /// <summary>
        /// Copies every field, ImageFile included, so an edit dialog can change the copy and leave
        /// the original untouched.
        /// </summary>
        public TileItem Clone() { return new TileItem(Name, Detail, Kind, Target) { ImageFile = ImageFile }; }
        public override string ToString() { return Name + "  –  " + Detail; }
        /// <summary>
        /// Kind values that are not listed, including null, fall through to the help label.
        /// </summary>
        public string KindLabel { get { if (Kind == "web") return "Webová stránka"; if (Kind == "familycall") return "Rodinný videohovor"; if (Kind == "app") return "Program / zástupce"; if (Kind == "folder" || Kind == "photos" || Kind == "documents") return "Složka"; return "Pomoc"; } }
    }

    static class TileImageStore
    {
        static string DirectoryPath { get { return Path.Combine(AppSettings.DataDir, "icons"); } }
        /// <summary>
        /// Accepts only a bare file name with no directory part, a .png extension and a GUID stem,
        /// which is the form Import produces. Anything else returns null, so a stored name cannot
        /// point outside the icons folder.
        /// </summary>
        public static string GetPath(string imageName)
        {
            if (string.IsNullOrEmpty(imageName) || imageName != Path.GetFileName(imageName) || !imageName.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) return null;
            Guid id; if (!Guid.TryParse(Path.GetFileNameWithoutExtension(imageName), out id)) return null;
            return Path.Combine(DirectoryPath, imageName);
        }
        public static Image Load(string imageName)
        {
            // Copying into a new Bitmap lets the source image be disposed, which releases the file
            // lock that Image.FromFile holds. Missing or unreadable files give null instead of an
            // exception.
            string path = GetPath(imageName); if (path == null || !File.Exists(path)) return null;
            try { using (Image original = Image.FromFile(path)) return new Bitmap(original); } catch { return null; }
        }
        /// <summary>
        /// Checks the extension, a size of 1 byte to 5 MB and dimensions of 16 to 4096 px, throwing
        /// InvalidDataException with a user-facing message on failure. It then writes a new PNG
        /// under a fresh GUID name and returns that name.
        /// </summary>
        public static string Import(string sourcePath)
        {
            string extension = Path.GetExtension(sourcePath).ToLowerInvariant();
            if (!new[] { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".ico" }.Contains(extension)) throw new InvalidDataException("Vyberte obrázek PNG, JPG, BMP, GIF nebo ICO.");
            var info = new FileInfo(sourcePath);
            if (!info.Exists || info.Length == 0 || info.Length > 5 * 1024 * 1024) throw new InvalidDataException("Obrázek musí mít nejvýše 5 MB.");
            using (Image original = Image.FromFile(sourcePath))
            {
                if (original.Width < 16 || original.Height < 16 || original.Width > 4096 || original.Height > 4096) throw new InvalidDataException("Rozlišení obrázku musí být od 16 do 4096 pixelů.");
                using (Bitmap bitmap = new Bitmap(160, 160, PixelFormat.Format32bppArgb))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.Transparent); graphics.InterpolationMode = InterpolationMode.HighQualityBicubic; graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    // The image is fitted into 156×156, keeping its aspect ratio and leaving a 2
                    // px transparent margin. Example: a 320×160 source gives a scale of 0.4875,
                    // drawn as 156×78 at (2, 41).
                    float scale = Math.Min(156f / original.Width, 156f / original.Height); int width = Math.Max(1, (int)(original.Width * scale)), height = Math.Max(1, (int)(original.Height * scale));
                    graphics.DrawImage(original, (160 - width) / 2, (160 - height) / 2, width, height);
                    Directory.CreateDirectory(DirectoryPath);
                    string name = Guid.NewGuid().ToString("N") + ".png";
                    bitmap.Save(Path.Combine(DirectoryPath, name), ImageFormat.Png); return name;
                }
            }
        }
    }

    static class HelperPin
    {
        /// <summary>
        /// Shared by every Authorize call, so failed attempts add up across dialogs until a success
        /// or a lockout resets the count.
        /// </summary>
        static int failedAttempts;
        /// <summary>
        /// Accepts only 4 to 8 ASCII digits. It draws a random 16-byte salt and derives 32 bytes
        /// with PBKDF2 at 150000 iterations; both are stored as Base64.
        /// </summary>
        public static void Hash(string pin, out string saltText, out string hashText)
        {
            if (pin == null || pin.Length < 4 || pin.Length > 8 || pin.Any(c => c < '0' || c > '9')) throw new ArgumentException("PIN musí obsahovat 4 až 8 číslic.");
            byte[] salt = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(pin, salt, 150000))
            { saltText = Convert.ToBase64String(salt); hashText = Convert.ToBase64String(pbkdf2.GetBytes(32)); }
        }
        /// <summary>
        /// Any decoding or derivation error gives false. Salt or hash of the wrong length is also
        /// rejected before derivation.
        /// </summary>
        public static bool Validate(AppSettings settings, string pin)
        {
            try
            {
                byte[] salt = Convert.FromBase64String(settings.HelperPinSalt), expected = Convert.FromBase64String(settings.HelperPinHash);
                if (salt.Length != 16 || expected.Length != 32) return false;
                using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(pin, salt, 150000))
                {
                    byte[] actual = pbkdf2.GetBytes(32); int difference = 0;
                    // The difference bits are OR-ed over every byte instead of stopping at the
                    // first mismatch, so the comparison time does not depend on where the bytes
                    // differ.
                    for (int i = 0; i < actual.Length; i++) difference |= actual[i] ^ expected[i];
                    return difference == 0;
                }
            }
            catch { return false; }
        }
        public static bool Authorize(Form owner, AppSettings settings)
        {
            // Without a stored PIN hash, helper mode is always open. After a correct PIN the
            // dialog is skipped until the 15-minute window ends.
            if (string.IsNullOrEmpty(settings.HelperPinHash) || DateTime.UtcNow < unlockedUntilUtc) return true;
            if (DateTime.UtcNow < blockedUntilUtc) { MessageBox.Show(owner, "Příliš mnoho pokusů. Zkuste to za chvíli.", "KlidKlik – pomocník", MessageBoxButtons.OK, MessageBoxIcon.Information); return false; }
            using (Form dialog = new Form { Text = "Režim pomocníka", ClientSize = new Size(470, 238), StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, BackColor = Theme.Background, AutoScaleMode = AutoScaleMode.Dpi })
            {
                var title = Theme.Label("Zadejte PIN pomocníka", 18, true); title.SetBounds(24, 20, 420, 45); dialog.Controls.Add(title);
                var info = Theme.Label("Správa dlaždic a nastavení je chráněna před omylem.", 11, false, Theme.Muted); info.SetBounds(24, 70, 422, 32); dialog.Controls.Add(info);
                var pin = Theme.Entry(""); pin.PasswordChar = '●'; pin.MaxLength = 8; pin.SetBounds(24, 111, 422, 39); dialog.Controls.Add(pin);
                var cancel = Theme.Button("Zrušit", false, 140); cancel.SetBounds(144, 175, 137, 43); cancel.Click += (s, e) => dialog.DialogResult = DialogResult.Cancel; dialog.Controls.Add(cancel);
                var ok = Theme.Button("Odemknout", true, 143); ok.SetBounds(300, 175, 146, 43); dialog.Controls.Add(ok);
                dialog.AcceptButton = ok; dialog.CancelButton = cancel;
                ok.Click += (s, e) =>
                {
                    // A correct PIN starts the 15-minute unlock window and clears the failure
                    // count.
                    if (Validate(settings, pin.Text)) { failedAttempts = 0; unlockedUntilUtc = DateTime.UtcNow.AddMinutes(15); dialog.DialogResult = DialogResult.OK; }
                    else
                    {
                        failedAttempts++;
                        // The fifth wrong entry sets a one-minute lockout and closes the dialog as
                        // cancelled without showing the error message. Until the lockout ends,
                        // Authorize returns false right away.
                        if (failedAttempts >= 5) { blockedUntilUtc = DateTime.UtcNow.AddMinutes(1); failedAttempts = 0; dialog.DialogResult = DialogResult.Cancel; return; }
                        MessageBox.Show(dialog, "PIN není správný.", "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Warning); pin.Clear(); pin.Focus();
                    }
                };
                return dialog.ShowDialog(owner) == DialogResult.OK;
            }
        }
        /// <summary>
        /// DateTime.MinValue means no unlock and no lockout until the first result is recorded.
        /// </summary>
        static DateTime unlockedUntilUtc = DateTime.MinValue, blockedUntilUtc = DateTime.MinValue;
    }

    static class LiveWeather
    {
        /// <summary>
        /// Returns null for a blank city, no geocoding match or a missing current block. Exceptions
        /// from the web requests are not caught here, so callers must handle them.
        /// </summary>
        public static string Fetch(string city)
        {
            if (string.IsNullOrWhiteSpace(city)) return null;
            // Only the first match inside the Czech Republic is used, with names in Czech.
            string geoUrl = "https://geocoding-api.open-meteo.com/v1/search?name=" + Uri.EscapeDataString(city) + "&count=1&countryCode=CZ&language=cs&format=json";
            var geo = ReadJson(geoUrl); object resultsValue;
            if (!geo.TryGetValue("results", out resultsValue)) return null;
            var results = resultsValue as object[]; if (results == null || results.Length == 0) return null;
            var place = results[0] as System.Collections.Generic.Dictionary<string, object>; if (place == null) return null;
            // Invariant culture keeps a decimal point in the coordinates; a Czech culture would
            // write a comma and break the query string.
            string latitude = Convert.ToString(place["latitude"], CultureInfo.InvariantCulture), longitude = Convert.ToString(place["longitude"], CultureInfo.InvariantCulture);
            string forecastUrl = "https://api.open-meteo.com/v1/forecast?latitude=" + latitude + "&longitude=" + longitude + "&current=temperature_2m,weather_code&timezone=Europe%2FPrague";
            var forecast = ReadJson(forecastUrl); var current = forecast["current"] as System.Collections.Generic.Dictionary<string, object>; if (current == null) return null;
            double degrees = Convert.ToDouble(current["temperature_2m"], CultureInfo.InvariantCulture); int code = Convert.ToInt32(current["weather_code"], CultureInfo.InvariantCulture);
            // Maps the numeric weather code to a Czech description by range. Example: code 2 gives
            // partly cloudy, and codes 95 and above give storms. Codes outside the listed ranges
            // fall back to changeable.
            string sky = code == 0 ? "jasno" : (code <= 2 ? "polojasno" : (code == 3 ? "zataženo" : ((code == 45 || code == 48) ? "mlha" : ((code >= 51 && code <= 67) ? "déšť" : ((code >= 71 && code <= 77) ? "sněžení" : ((code >= 80 && code <= 82) ? "přeháňky" : ((code >= 95) ? "bouřky" : "proměnlivo")))))));
            // The {0:0} format rounds to whole degrees, so 12.6 shows as 13 °C, followed by the
            // sky text and the city name as entered.
            return string.Format(CultureInfo.GetCultureInfo("cs-CZ"), "{0:0} °C, {1} · {2}", degrees, sky, city);
        }
        static System.Collections.Generic.Dictionary<string, object> ReadJson(string url)
        {
            // Both the connection and the read are limited to 5 seconds, so a slow service cannot
            // hold the caller for long.
            var request = (HttpWebRequest)WebRequest.Create(url); request.Method = "GET"; request.Timeout = 5000; request.ReadWriteTimeout = 5000;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                var serializer = new JavaScriptSerializer();
                // JavaScriptSerializer gives JSON objects as Dictionary<string, object> and arrays
                // as object[], which is the shape Fetch casts to.
                return serializer.DeserializeObject(reader.ReadToEnd()) as System.Collections.Generic.Dictionary<string, object>;
            }
        }
    }
}
