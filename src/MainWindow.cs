/*
 * Builds the app's main full-screen window and keeps it current. The window has a gradient header
 * with a greeting, clock, date, internet and battery indicators and a power button, a tile grid in
 * the middle, and a footer with a settings button, a licence status pill and an add button. The
 * constructor creates and wires every control, then RefreshAll fills in the greeting, the status
 * and the tiles. Three WinForms timers and a power-mode event keep the time, licence state,
 * updates, battery, internet and weather fresh. Internet and weather checks run on Task.Run behind
 * Interlocked busy flags and hand their results back with BeginInvoke, while tile, settings and
 * licence actions open modal dialogs, save the shared settings and rebuild the grid.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Linq;

namespace VelneNo
{
    /// <summary>
    /// Every control is positioned by hand in LayoutHeader, LayoutFooter and ResizeTiles rather
    /// than by anchoring. Except for the two busy counters, which the worker tasks reset, all
    /// fields are read and written on the UI thread.
    /// </summary>
    internal class MainWindow : Form
    {
        /// <summary>
        /// A single settings instance is loaded once. ManageTiles and SettingsDialog receive it and
        /// change it directly; this form then saves it and redraws, so every view reads the same
        /// object.
        /// </summary>
        private readonly AppSettings settings;
        /// <summary>
        /// Czech culture for the clock and the long date, which gives Czech weekday and month
        /// names.
        /// </summary>
        private readonly CultureInfo cs = CultureInfo.GetCultureInfo("cs-CZ");
        private readonly FlowLayoutPanel tileGrid;
        private readonly Panel header;
        private readonly Panel footer;
        private readonly Panel section;
        private readonly Label greetingHeadline;
        private readonly Label greetingSub;
        private readonly Label clock;
        private readonly Label date;
        private readonly Label status;
        private readonly Label count;
        private readonly Label internetIndicator;
        private readonly Label batteryIndicator;
        private readonly ActionCircle addButton;
        private readonly ActionCircle gearButton;
        private readonly ActionCircle powerButton;
        private readonly Label addTitle;
        private readonly Label gearTitle;
        private readonly ContextMenuStrip powerMenu;
        private readonly ContextMenuStrip settingsMenu;
        private readonly Timer refresh;
        private readonly Timer autoUpdates;
        private readonly Timer connectionTimer;
        /// <summary>
        /// Holds 1 while an internet probe task is running. Interlocked.Exchange lets a second
        /// timer tick or Shown call return at once instead of starting a parallel probe.
        /// </summary>
        private int connectivityBusy;
        /// <summary>
        /// Result of the last finished probe. LayoutHeader uses it to rebuild the indicator text
        /// after a resize without waiting for a new probe.
        /// </summary>
        private bool isOnline;
        /// <summary>
        /// Stays false until the first probe finishes, so the indicator keeps its "checking" text
        /// until then.
        /// </summary>
        private bool internetChecked;
        /// <summary>
        /// The Expired value that UpdateStatus saw last time. Because it starts false, the first
        /// switch to expired rebuilds the grid into the activation card.
        /// </summary>
        private bool previousExpired;
        /// <summary>
        /// Re-entrancy guard, because resizing tiles inside tileGrid can raise its Resize event
        /// again, for example when a scrollbar appears.
        /// </summary>
        private bool resizingTiles;
        private Timer weatherTimer;
        /// <summary>
        /// Same 1/0 busy pattern as connectivityBusy, used for the weather fetch.
        /// </summary>
        private int weatherBusy;
        /// <summary>
        /// The last weather text placed on weather tiles. BuildTiles copies it onto new tiles so
        /// that a rebuild does not blank them, and Settings clears it.
        /// </summary>
        private string weatherRuntime = "";

        public MainWindow()
        {
            // Settings are loaded and Theme.LargeText is set before any font or label is created,
            // so everything built below sees the text-size setting.
            settings = AppSettings.Load();
            Theme.LargeText = settings.LargeText;
            Text = "KlidKlik";
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Theme.Background;
            Font = new Font("Segoe UI", 11.0f * Theme.TextScale);
            AutoScaleMode = AutoScaleMode.Dpi;
            KeyPreview = true;
            // Starts borderless and maximised. ApplyDisplayMode later switches to a normal sizable
            // window when kiosk mode is off.
            FormBorderStyle = FormBorderStyle.None;
            WindowState = FormWindowState.Maximized;
            MinimumSize = new Size(600, 470);
            // The icon is optional. A missing or unreadable file leaves the default icon, and any
            // exception is swallowed.
            try
            {
                string iconPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelneNo.ico");
                if (System.IO.File.Exists(iconPath)) Icon = new Icon(iconPath);
            }
            catch { }
            // Three-row layout: a fixed 128 px header, a body that takes all remaining height, and
            // a fixed 65 px footer.
            var root = new TableLayoutPanel { Dock = DockStyle.Fill, Margin = new Padding(0), Padding = new Padding(0), ColumnCount = 1, RowCount = 3 };
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 128));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 65));
            Controls.Add(root);

            // The bounds given to header children here are only a starting point; LayoutHeader
            // recomputes them on every header Resize and again on Shown.
            header = new GradientPanel { Dock = DockStyle.Fill, Margin = new Padding(0) };
            root.Controls.Add(header, 0, 0);
            var logo = new PrimaLogo();
            logo.SetBounds(24, 25, 62, 62);
            header.Controls.Add(logo);
            var logoText = Theme.Label("KLIDKLIK", 24, true, Color.White);
            logoText.BackColor = Color.Transparent;
            logoText.TextAlign = ContentAlignment.MiddleLeft;
            logoText.SetBounds(104, 30, 240, 52);
            header.Controls.Add(logoText);
            // Starts empty; UpdateTime fills it with the greeting and the optional name.
            greetingHeadline = Theme.Label("", 22, true, Color.White);
            greetingHeadline.BackColor = Color.Transparent;
            greetingHeadline.TextAlign = ContentAlignment.MiddleCenter;
            greetingHeadline.AutoEllipsis = true;
            header.Controls.Add(greetingHeadline);
            greetingSub = Theme.Label("Vítej u svého počítače.", 12, false, Color.FromArgb(191, 211, 245));
            greetingSub.BackColor = Color.Transparent;
            greetingSub.TextAlign = ContentAlignment.MiddleCenter;
            header.Controls.Add(greetingSub);
            clock = Theme.Label("", 24, true, Color.White);
            clock.BackColor = Color.Transparent; clock.TextAlign = ContentAlignment.MiddleRight;
            header.Controls.Add(clock);
            date = Theme.Label("", 10, false, Color.FromArgb(191, 211, 245));
            date.BackColor = Color.Transparent; date.TextAlign = ContentAlignment.MiddleRight;
            header.Controls.Add(date);
            internetIndicator = Theme.Label("Zjišťuji připojení…", 11.5f, true, Color.FromArgb(226, 240, 255));
            internetIndicator.BackColor = Color.Transparent;
            internetIndicator.TextAlign = ContentAlignment.MiddleRight;
            internetIndicator.AutoEllipsis = true;
            internetIndicator.AccessibleName = "Stav internetového připojení";
            header.Controls.Add(internetIndicator);
            batteryIndicator = Theme.Label("", 11.5f, true, Color.White);
            batteryIndicator.BackColor = Color.Transparent;
            batteryIndicator.TextAlign = ContentAlignment.MiddleRight;
            batteryIndicator.AutoEllipsis = true;
            batteryIndicator.AccessibleName = "Stav baterie";
            header.Controls.Add(batteryIndicator);
            // Translucent white fill (alpha 38), so the header gradient shows through the button.
            powerButton = new ActionCircle("power", Color.FromArgb(38, 255, 255, 255));
            powerButton.Size = new Size(67, 67);
            header.Controls.Add(powerButton);
            // The exit item asks for confirmation with No as the default button. Restart and
            // shutdown go through Shutdown, which asks again in the same way.
            powerMenu = MakeMenu();
            AddMenuItem(powerMenu, "Ukončit KlidKlik", delegate
            {
                if (MessageBox.Show(this, "Opravdu chcete ukončit KlidKlik?", "Ukončení aplikace", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                    Close();
            });
            AddMenuItem(powerMenu, "Restartovat počítač", delegate { Shutdown(true); });
            AddMenuItem(powerMenu, "Vypnout počítač", delegate { Shutdown(false); });
            // Opens the menu just below the button with its right edge aligned to the button's
            // right edge: x equals button width minus menu width.
            powerButton.Click += delegate { powerMenu.Show(powerButton, new Point(powerButton.Width - powerMenu.PreferredSize.Width, powerButton.Height + 2)); };
            header.Resize += delegate { LayoutHeader(); };

            footer = new Panel { Dock = DockStyle.Fill, Margin = new Padding(0), BackColor = Theme.Surface };
            root.Controls.Add(footer, 0, 2);
            var footerBorder = new Panel { Dock = DockStyle.Top, Height = 1, BackColor = Theme.Border };
            footer.Controls.Add(footerBorder);
            gearButton = new ActionCircle("gear", Color.FromArgb(207, 225, 249));
            gearButton.Size = new Size(62, 62);
            footer.Controls.Add(gearButton);
            gearTitle = Theme.Label("Nastavení", 12, true, Theme.Navy);
            gearTitle.TextAlign = ContentAlignment.MiddleLeft;
            gearTitle.Cursor = Cursors.Hand;
            footer.Controls.Add(gearTitle);
            // The caption goes through OpenHelperMenu, so it hits the same PIN check as the gear
            // button.
            gearTitle.Click += delegate { OpenHelperMenu(); };
            // Item order matters: UpdateStatus changes items 2 (activation) and 3 (purchase) by
            // index, so inserting an item above them breaks that relabelling.
            settingsMenu = MakeMenu();
            AddMenuItem(settingsMenu, "Správa dlaždic", Manage);
            AddMenuItem(settingsMenu, "Nastavení", Settings);
            AddMenuItem(settingsMenu, "Aktivovat plnou verzi", ShowActivationDialog);
            AddMenuItem(settingsMenu, "Zakoupit KlidKlik – 590 Kč", ShowPurchaseDialog);
            AddMenuItem(settingsMenu, "Vzdálená pomoc", () => SupportActions.OpenSplashtop(this));
            AddMenuItem(settingsMenu, "Napsat autorovi", ShowFeedback);
            AddMenuItem(settingsMenu, "Zkontrolovat aktualizace", delegate { PrimaUpdate.Check(this, true); });
            // This item opens the same Settings dialog as the second item.
            AddMenuItem(settingsMenu, "Změnit oslovení", Settings);
            gearButton.Click += delegate { OpenHelperMenu(); };
            // Text, colours and visibility are set in UpdateStatus; size and position come from
            // LayoutFooter.
            status = new PillLabel
            {
                AutoSize = false,
                Font = new Font("Segoe UI Semibold", 10.6f),
                ForeColor = Theme.Navy,
                AutoEllipsis = true,
                TextAlign = ContentAlignment.MiddleCenter,
                BackColor = Theme.BlueSoft
            };
            footer.Controls.Add(status);
            addButton = new ActionCircle("plus", Theme.Blue);
            addButton.Size = new Size(67, 67);
            footer.Controls.Add(addButton);
            // Adding a tile asks for HelperPin authorisation on every click, from the button and
            // from the caption alike.
            addButton.Click += delegate { if (HelperPin.Authorize(this, settings)) Add(); };
            addTitle = Theme.Label("Přidat dlaždici", 12.4f, true, Theme.Blue);
            addTitle.Cursor = Cursors.Hand;
            addTitle.TextAlign = ContentAlignment.MiddleLeft;
            footer.Controls.Add(addTitle);
            addTitle.Click += delegate { if (HelperPin.Authorize(this, settings)) Add(); };
            // The footer is built before tileGrid is assigned, and UpdateStatus can call
            // BuildTiles. The null check keeps an early footer resize from reaching the grid.
            // Status is refreshed here because its label gets shorter on narrow footers.
            footer.Resize += delegate { LayoutFooter(); if (tileGrid != null) UpdateStatus(); };

            var body = new Panel { Dock = DockStyle.Fill, Margin = new Padding(0), BackColor = Theme.Background };
            root.Controls.Add(body, 0, 1);
            // A 24 px strip docked above the grid; it holds a heading label and the count label,
            // which UpdateStatus hides.
            section = new Panel { Dock = DockStyle.Top, Height = 24, BackColor = Theme.Background };
            body.Controls.Add(section);
            var heading = Theme.Label("", 16, true, Theme.Navy);
            heading.SetBounds(44, 0, 640, 25);
            section.Controls.Add(heading);
            count = Theme.Label("", 11, false, Theme.Muted);
            count.TextAlign = ContentAlignment.MiddleRight;
            section.Controls.Add(count);
            // Keeps count right-aligned 266 px from the right edge but never left of 260, and
            // stretches heading up to 54 px before count, with a minimum of 250. For a 1000 px
            // wide strip, count sits at 734 and heading is 680 px wide.
            section.Resize += delegate { count.SetBounds(Math.Max(260, section.ClientSize.Width - 266), 0, 220, 23); heading.Width = Math.Max(250, count.Left - 54); };
            // Tiles flow left to right and wrap onto new lines; AutoScroll adds a scrollbar when
            // the rows do not fit.
            tileGrid = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                WrapContents = true,
                FlowDirection = FlowDirection.LeftToRight,
                AutoScroll = true,
                BackColor = Theme.Background,
                Padding = new Padding(27, 2, 27, 11),
                Margin = new Padding(0)
            };
            body.Controls.Add(tileGrid);
            // Docking runs from the back of the z-order to the front. Index 0 puts tileGrid in
            // front, so it is docked last and fills the space below section instead of sliding
            // under it.
            body.Controls.SetChildIndex(tileGrid, 0);
            // Every grid resize recomputes tile sizes and the column count.
            tileGrid.Resize += delegate { ResizeTiles(); };

            var toolTip = new ToolTip();
            toolTip.SetToolTip(gearButton, "Nastavení, pomoc a zpráva autorovi");
            toolTip.SetToolTip(powerButton, "Ukončit KlidKlik, restartovat nebo vypnout počítač");
            toolTip.SetToolTip(addButton, "Vybrat připravenou dlaždici nebo přidat vlastní");
            // Window mode first, then fonts, then content. RefreshAll needs the labels and menus
            // built above, because UpdateStatus relabels menu items by index.
            ApplyDisplayMode();
            ApplyTextMode();
            RefreshAll();
            // The first Shown handler runs once the real window size is known, so the three layout
            // passes here replace the provisional bounds. Notices are queued with BeginInvoke so
            // they appear after the window has painted.
            Shown += delegate
            {
                LayoutHeader();
                LayoutFooter();
                ResizeTiles();
                string brandMarker = System.IO.Path.Combine(AppSettings.DataDir, "klidklik-rebrand-0219.ok");
                // The rename notice appears only when the settings file already exists and the
                // marker file does not.
                bool isUpgrade = System.IO.File.Exists(AppSettings.SettingsPath);
                if (isUpgrade && !System.IO.File.Exists(brandMarker))
                {
                    BeginInvoke((MethodInvoker)(() =>
                    {
                        try
                        {
                            MessageBox.Show(this,
                                "VelneNo se nyní jmenuje KlidKlik.\n\nVšechny Vaše dlaždice, nastavení i zakoupená licence zůstávají zachovány.",
                                "KlidKlik – nový název, stejné prostředí",
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                            // The marker is written only after the message box is closed. If
                            // writing fails, the error is logged and the notice appears again on
                            // the next start.
                            System.IO.File.WriteAllText(brandMarker, "0.2.21", System.Text.Encoding.UTF8);
                        }
                        catch (Exception ex) { AppDiagnostics.Write("Oznámení o přejmenování", ex); }
                    }));
                }
                // The first-run dialog takes priority. The name reminder appears only after the
                // welcome is completed, while the name is still blank and the reminder has not
                // been shown before.
                if (!settings.WelcomeCompleted) BeginInvoke((MethodInvoker)ShowFirstRun);
                else if (string.IsNullOrWhiteSpace(settings.DisplayName) && !settings.NameReminderShown)
                    BeginInvoke((MethodInvoker)ShowNameReminder);
            };
            // Every 30 s this advances licence state, the clock (minute resolution, so it can lag
            // by up to 30 s) and the status pill. Exceptions are logged so the timer keeps
            // running.
            refresh = new Timer { Interval = 30000 };
            refresh.Tick += delegate { try { LicenseManager.Tick(); UpdateTime(); UpdateStatus(); } catch (Exception ex) { AppDiagnostics.Write("Obnova stavu", ex); } };
            refresh.Start();
            autoUpdates = new Timer { Interval = 12000 };
            // The first update check runs 12 s after start. The tick then raises the interval to
            // 86,400,000 ms, so every later check runs once every 24 hours.
            autoUpdates.Tick += delegate { autoUpdates.Interval = 86_400_000; PrimaUpdate.Check(this, false); };
            autoUpdates.Start();
            // The refresh timer is not handled here; OnFormClosed stops and disposes it.
            FormClosed += delegate { autoUpdates.Stop(); autoUpdates.Dispose(); };
            // Battery and internet are checked every 60 s; battery changes also arrive through
            // OnPowerModeChanged.
            connectionTimer = new Timer { Interval = 60_000 };
            connectionTimer.Tick += delegate { RefreshBattery(); CheckInternetAsync(); };
            connectionTimer.Start();

            // A second Shown handler that runs the first battery, internet and weather checks at
            // once instead of waiting for the timers. The busy flags stop it from overlapping with
            // the weather fetch started by RefreshAll.
            Shown += delegate { RefreshBattery(); CheckInternetAsync(); RefreshWeatherAsync(); };
            // Weather refreshes every 1,800,000 ms, which is 30 minutes.
            weatherTimer = new Timer { Interval = 1_800_000 };
            weatherTimer.Tick += delegate { RefreshWeatherAsync(); };
            weatherTimer.Start();
            // SystemEvents is static and keeps a reference to this handler. The FormClosed handler
            // below unsubscribes it so that a closed form is not kept alive or called.
            Microsoft.Win32.SystemEvents.PowerModeChanged += OnPowerModeChanged;
            FormClosed += delegate
            {
                weatherTimer.Stop();
                weatherTimer.Dispose();
                connectionTimer.Stop();
                connectionTimer.Dispose();
                Microsoft.Win32.SystemEvents.PowerModeChanged -= OnPowerModeChanged;
            };
        }

        /// <summary>
        /// Opens the helper menu only after PIN authorisation and places it above the gear button:
        /// y is minus the menu height minus 6 px, so it grows upward from the footer.
        /// </summary>
        private void OpenHelperMenu()
        {
            if (!HelperPin.Authorize(this, settings)) return;
            settingsMenu.Show(gearButton, new Point(3, -settingsMenu.PreferredSize.Height - 6));
        }

        /// <summary>
        /// Shared style for both context menus. The font is scaled by the current text scale;
        /// ApplyTextMode later replaces the font only on the settings menu.
        /// </summary>
        private static ContextMenuStrip MakeMenu()
        {
            var m = new ContextMenuStrip
            {
                BackColor = Color.White,
                ForeColor = Theme.Text,
                Font = new Font("Segoe UI", 12.5f * Theme.TextScale),
                ShowImageMargin = false,
                Padding = new Padding(5)
            };
            Theme.StyleMenu(m);
            return m;
        }

        /// <summary>
        /// Each item gets a fixed 290×52 size with AutoSize off, so every entry is a large, equal
        /// target. The click simply runs the given action.
        /// </summary>
        private static void AddMenuItem(ContextMenuStrip menu, string name, Action action)
        {
            var item = new ToolStripMenuItem(name);
            item.AutoSize = false;
            item.Size = new Size(290, 52);
            item.Padding = new Padding(16, 3, 10, 3);
            item.Click += delegate { action(); };
            menu.Items.Add(item);
        }
        /// <summary>
        /// Scales a design-pixel value by DPI/96. The factor never drops below 1 and the result is
        /// at least 1. At 144 DPI, Px(18) is 27; at 96 DPI or lower it stays 18.
        /// </summary>
        private int Px(int value) { return Math.Max(1, (int)Math.Round(value * Math.Max(1.0f, DeviceDpi / 96.0f))); }
        /// <summary>
        /// Hides Form.DeviceDpi, so Px and everything else in this class scale by
        /// GraphicTools.ScreenDpi.
        /// </summary>
        private new int DeviceDpi { get { return GraphicTools.ScreenDpi; } }

        /// <summary>
        /// Lays out the header from right to left: power button, clock and date, battery and
        /// internet indicators. It then places the logo and wordmark on the left and centres the
        /// greeting in whatever space is left between them.
        /// </summary>
        private void LayoutHeader()
        {
            int w = header.ClientSize.Width, h = header.ClientSize.Height;
            // Skips very small sizes, such as a minimised window or a size change while the form
            // is being built.
            if (w < 200 || h < 50) return;
            // The power button is capped at Px(64), at least 42 and otherwise h−21. With a 128 px
            // header at 96 DPI that is min(64, max(42, 107)) = 64.
            int power = Math.Min(Px(64), Math.Max(42, h - 21));
            powerButton.SetBounds(w - power - Px(18), (h - power) / 2, power, power);
            // The clock takes 13 % of the header width, clamped to 103…Px(175). At w = 1920 that
            // is 249, which the cap reduces to 175.
            int clockWidth = Math.Min(Px(175), Math.Max(103, (int)(w * 0.13)));
            clock.SetBounds(powerButton.Left - clockWidth - Px(10), Math.Max(6, h / 2 - Px(43)), clockWidth, Px(51));
            date.SetBounds(clock.Left - Px(7), h / 2 + Px(4), clockWidth + Px(7), Px(23));
            // Indicators sit near the bottom edge. For h = 128 at 96 DPI, max(96, 100) = 100.
            int statusY = Math.Max(Px(96), h - Px(28));
            int statusRight = powerButton.Left - Px(10);
            int batteryWidth = Math.Min(Px(190), Math.Max(Px(105), w / 7));
            int internetWidth = Math.Min(Px(198), Math.Max(Px(112), w / 7));
            batteryIndicator.SetBounds(statusRight - batteryWidth, statusY, batteryWidth, Px(25));
            internetIndicator.SetBounds(batteryIndicator.Left - internetWidth - Px(9), statusY, internetWidth, Px(25));
            // Rebuilt from the stored probe state, so a relayout keeps the last result, and wide
            // headers get the longer wording.
            internetIndicator.Text = !internetChecked ? "Zjišťuji spojení…"
                : w < Px(1100) ? (isOnline ? "● Internet OK" : "● Bez internetu")
                : (isOnline ? "● Internet funguje" : "● Bez internetu");
            // The logo is at most Px(61) and keeps Px(20) of vertical room; a 128 px header gives
            // 61.
            int logoSize = Math.Min(Px(61), h - Px(20));
            // Logo and wordmark were constructor locals, so they are found again by type and by
            // the wordmark's literal text. Changing that text breaks the lookup.
            var logo = header.Controls.OfType<PrimaLogo>().FirstOrDefault();
            if (logo != null) logo.SetBounds(Px(16), (h - logoSize) / 2, logoSize, logoSize);
            var logoText = header.Controls.OfType<Label>().FirstOrDefault(x => x.Text == "KLIDKLIK");
            int liveLeft = Px(20) + logoSize + Px(8);
            // The wordmark is shown only when the header is at least max(955, Px(760)) px wide.
            bool showWordmark = w >= Math.Max(955, Px(760));
            int statusLeft = liveLeft;
            if (logoText != null)
            {
                logoText.Visible = showWordmark;
                int titleWidth = Math.Max(Px(125), Math.Min(Px(235), (int)(w * 0.18)));
                logoText.SetBounds(liveLeft, (h - Px(55)) / 2, titleWidth, Px(55));
                // statusLeft is the wordmark's right edge even when it is hidden; greetingMinLeft
                // uses it only when showWordmark is true.
                statusLeft = logoText.Right;
                // Here and in the greeting below, a new Font is created only when the size changes
                // by more than 0.1, so a resize does not create a font every time.
                float wordmarkFontSize = (w < 1100 ? 18.5f : 22.5f) * Theme.TextScale;
                if (Math.Abs(logoText.Font.Size - wordmarkFontSize) > 0.1f) logoText.Font = new Font("Segoe UI Semibold", wordmarkFontSize, FontStyle.Regular);
            }
            // The greeting is centred on the header and is twice as wide as the smaller gap. At 96
            // DPI with w = 1920: the wordmark ends at 89+235 = 324 and the clock starts at 1653.
            // The half-gaps are 960−337 = 623 and 1640−960 = 680, so width = min(560, 1246) = 560
            // and left = 680.
            int centerX = w / 2;
            int greetingMinLeft = (showWordmark ? statusLeft : (logo != null ? logo.Right : Px(16))) + Px(13);
            int greetingMaxRight = clock.Left - Px(13);
            int availableHalf = Math.Max(Px(48), Math.Min(centerX - greetingMinLeft, greetingMaxRight - centerX));
            int greetingWidth = Math.Min(Px(560), Math.Max(Px(96), availableHalf * 2));
            int greetingLeft = centerX - greetingWidth / 2;
            // The subtitle is dropped below Px(210), where it would not fit.
            greetingSub.Visible = greetingWidth >= Px(210);
            greetingHeadline.SetBounds(greetingLeft, Math.Max(1, (h - Px(68)) / 2), greetingWidth, Px(44));
            greetingSub.SetBounds(greetingLeft, greetingHeadline.Bottom - Px(1), greetingWidth, Px(27));
            // Three font steps: 13 pt below Px(230), 16.5 pt below Px(340), otherwise 22 pt, each
            // multiplied by the text scale.
            float greetingSize = (greetingWidth < Px(230) ? 13f : greetingWidth < Px(340) ? 16.5f : 22f) * Theme.TextScale;
            if (Math.Abs(greetingHeadline.Font.Size - greetingSize) > 0.1f) greetingHeadline.Font = new Font("Segoe UI Semibold", greetingSize, FontStyle.Regular);
        }

        /// <summary>
        /// Fetches weather only when a city is set and a tile named "Počasí" exists. The fetch runs
        /// on a pool thread, and its result or a fallback "unavailable" text is written onto the
        /// matching tiles on the UI thread.
        /// </summary>
        private void RefreshWeatherAsync()
        {
            string city = settings.WeatherCity.Trim();
            bool weatherTileExists = settings.Tiles.Any(t => t.Name.Equals("Počasí", StringComparison.OrdinalIgnoreCase));
            if (city.Length == 0 || !weatherTileExists) return;
            // If a fetch is already in flight, this call does nothing; the next timer tick or
            // RefreshAll will try again.
            if (System.Threading.Interlocked.Exchange(ref weatherBusy, 1) != 0) return;
            Task.Run(() =>
            {
                string weather = null;
                try { weather = LiveWeather.Fetch(city); }
                catch (Exception ex) { AppDiagnostics.Write("Aktualizace počasí", ex); }
                finally
                {
                    // The flag is cleared before marshalling back, so the next refresh can run
                    // even if the form has been closed in the meantime.
                    System.Threading.Interlocked.Exchange(ref weatherBusy, 0);
                    try
                    {
                        // The handle can vanish between the check and the call, in which case
                        // BeginInvoke throws InvalidOperationException; the catch below absorbs
                        // it.
                        if (!IsDisposed && IsHandleCreated)
                            BeginInvoke((MethodInvoker)(() =>
                            {
                                // The result is discarded if the form is gone or the city setting
                                // changed while the fetch ran, so an old city's weather never
                                // replaces the new one.
                                if (IsDisposed || !string.Equals(settings.WeatherCity, city, StringComparison.Ordinal)) return;
                                weatherRuntime = weather ?? "Počasí nyní není dostupné";
                                // Updates the existing tiles in place and repaints them, without
                                // rebuilding the grid.
                                foreach (var tile in tileGrid.Controls.OfType<TileButton>())
                                    if (tile.TileName.Equals("Počasí", StringComparison.OrdinalIgnoreCase))
                                    {
                                        tile.RuntimeDetail = weatherRuntime;
                                        tile.Invalidate();
                                    }
                            }));
                    }
                    catch (InvalidOperationException) { }
                }
            });
        }

        /// <summary>
        /// Reacts only to StatusChange (power source or battery changes). The handler is not
        /// guaranteed to run on the UI thread, so the refresh is marshalled; a failing BeginInvoke
        /// on a closing form is ignored.
        /// </summary>
        private void OnPowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            if (e.Mode != Microsoft.Win32.PowerModes.StatusChange || IsDisposed) return;
            try { BeginInvoke((MethodInvoker)RefreshBattery); }
            catch (InvalidOperationException) { }
        }

        /// <summary>
        /// Shows battery percentage and power source in the header, or hides the indicator when
        /// there is no battery.
        /// </summary>
        private void RefreshBattery()
        {
            if (IsDisposed) return;
            try
            {
                PowerStatus power = SystemInformation.PowerStatus;
                // Hides the indicator when there is no system battery or the reported fraction is
                // outside 0…1.
                if ((power.BatteryChargeStatus & BatteryChargeStatus.NoSystemBattery) != 0
                    || power.BatteryLifePercent < 0f || power.BatteryLifePercent > 1f)
                {
                    batteryIndicator.Visible = false; return;
                }
                batteryIndicator.Visible = true;
                // Turns the fraction into a whole percentage clamped to 0…100; 0.456 becomes 46.
                int percent = Math.Max(0, Math.Min(100, (int)Math.Round(power.BatteryLifePercent * 100)));
                bool charging = (power.BatteryChargeStatus & BatteryChargeStatus.Charging) != 0;
                bool acPower = power.PowerLineStatus == PowerLineStatus.Online;
                // Charging takes priority over mains power, which takes priority over battery.
                string name = charging ? "Nabíjí se" : acPower ? "Napájení" : "Na baterii";
                batteryIndicator.Text = "▣ " + percent + " % · " + name;
                // Switches to the warning colour only when running on battery at 20 % or less.
                batteryIndicator.ForeColor = acPower || percent > 20 ? Color.White : Color.FromArgb(255, 194, 160);
                batteryIndicator.AccessibleName = "Baterie " + percent + " procent, " + name;
            }
            catch (Exception ex) { batteryIndicator.Visible = false; AppDiagnostics.Write("Baterie", ex); }
        }

        /// <summary>
        /// Checks the internet only when the OS reports an available network. It tries the probe
        /// URLs in order with 3.5 s timeouts and treats the first HTTP 200 as connected; if none
        /// answers 200, the result is offline.
        /// </summary>
        private void CheckInternetAsync()
        {
            if (System.Threading.Interlocked.Exchange(ref connectivityBusy, 1) != 0) return;
            Task.Run(() =>
            {
                bool connected = false;
                try
                {
                    if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                    {
                        string[] probes =
                        {
                            "https://license.vendor.example/health",
                            "https://www.msftconnecttest.com/connecttest.txt"
                        };
                        foreach (string probe in probes)
                        {
                            try
                            {
                                var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(probe);
                                // With redirects off, a 3xx reply comes back as a non-200 status
                                // and counts as not connected.
                                request.Method = "GET"; request.Timeout = 3500; request.ReadWriteTimeout = 3500; request.AllowAutoRedirect = false;
                                using (var response = (System.Net.HttpWebResponse)request.GetResponse())
                                    connected = response.StatusCode == System.Net.HttpStatusCode.OK;
                                if (connected) break;
                            }
                            catch (System.Net.WebException) { }
                        }
                    }
                }
                catch (Exception ex) { AppDiagnostics.Write("Kontrola internetu", ex); }
                finally
                {
                    // As with weather, the flag is cleared first so the next timer tick can probe
                    // again.
                    System.Threading.Interlocked.Exchange(ref connectivityBusy, 0);
                    try
                    {
                        // The UI update runs on the UI thread. It stores the result for
                        // LayoutHeader and sets text, colour and the screen-reader name together.
                        if (!IsDisposed && IsHandleCreated) BeginInvoke((MethodInvoker)(() =>
                        {
                            if (IsDisposed) return;
                            isOnline = connected;
                            internetChecked = true;
                            internetIndicator.Text = Width < Px(1100) ? (connected ? "● Internet OK" : "● Bez internetu")
                                : (connected ? "● Internet funguje" : "● Bez internetu");
                            internetIndicator.ForeColor = connected ? Color.FromArgb(175, 252, 196) : Color.FromArgb(255, 197, 176);
                            internetIndicator.AccessibleName = connected ? "Připojeno k internetu" : "Bez připojení k internetu";
                        }));
                    }
                    catch (InvalidOperationException) { }
                }
            });
        }

        /// <summary>
        /// Places the gear button on the left and the add button on the right, shows their captions
        /// only on wide footers, and centres the status pill in the space between them.
        /// </summary>
        private void LayoutFooter()
        {
            int w = footer.ClientSize.Width, h = footer.ClientSize.Height;
            if (w < 170 || h < 36) return;
            // Buttons are at most Px(54), leave Px(9) of vertical room and are at least 38 px. A
            // 65 px footer at 96 DPI gives 54.
            int button = Math.Max(38, Math.Min(Px(54), h - Px(9)));
            int y = (h - button) / 2;
            gearButton.SetBounds(Px(18), y, button, button);
            // Each caption needs its own width threshold: Px(1050) for gear, more than Px(1150)
            // for add.
            gearTitle.Visible = w >= Px(1050);
            if (gearTitle.Visible) gearTitle.SetBounds(gearButton.Right + Px(8), y, Px(115), button);
            addButton.SetBounds(w - button - Px(18), y, button, button);
            addTitle.Visible = w > Px(1150);
            if (addTitle.Visible) addTitle.SetBounds(addButton.Left - Px(152), y, Px(145), button);
            int leftBound = (gearTitle.Visible ? gearTitle.Right : gearButton.Right) + Px(10);
            int rightBound = (addTitle.Visible ? addTitle.Left : addButton.Left) - Px(10);
            // The pill is centred in the free gap and capped at Px(560). With a 400 px gap it is
            // 400 wide; with a 900 px gap it is 560 wide and starts 170 px in.
            int available = Math.Max(100, rightBound - leftBound);
            int statusWidth = Math.Min(Px(560), available);
            int statusHeight = Math.Min(Px(28), h - Px(12));
            status.SetBounds(leftBound + (available - statusWidth) / 2, (h - statusHeight) / 2, statusWidth, statusHeight);
            // A smaller pill font below Px(850) footer width, scaled by the text scale.
            float statusFontSize = (w < Px(850) ? 8.7f : 9.5f) * Theme.TextScale;
            if (Math.Abs(status.Font.Size - statusFontSize) > 0.1f) status.Font = new Font("Segoe UI Semibold", statusFontSize, FontStyle.Regular);
        }

        /// <summary>
        /// Recreates the fixed-size fonts with the current scale. The greeting headline, wordmark
        /// and status fonts are resized in the layout methods called at the end, because their size
        /// depends on width.
        /// </summary>
        private void ApplyTextMode()
        {
            float scale = Theme.TextScale;
            greetingSub.Font = new Font("Segoe UI", 12.0f * scale);
            clock.Font = new Font("Segoe UI Semibold", 24f * scale);
            date.Font = new Font("Segoe UI", 10.0f * scale);
            internetIndicator.Font = new Font("Segoe UI Semibold", 11.5f * scale);
            batteryIndicator.Font = new Font("Segoe UI Semibold", 11.5f * scale);
            gearTitle.Font = new Font("Segoe UI Semibold", 12.0f * scale);
            addTitle.Font = new Font("Segoe UI Semibold", 12.4f * scale);
            count.Font = new Font("Segoe UI", 11.0f * scale);
            settingsMenu.Font = new Font("Segoe UI", 12.5f * scale);
            LayoutHeader(); LayoutFooter();
        }

        /// <summary>
        /// In kiosk mode Alt+F4 is reported as handled, so it never reaches the form and the window
        /// stays open.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (settings.KioskMode && keyData == (Keys.F4 | Keys.Alt)) return true;
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// In kiosk mode the window is borderless and maximised; otherwise it is a normal sizable
        /// 1230×850 window centred on screen.
        /// </summary>
        private void ApplyDisplayMode()
        {
            if (settings.KioskMode)
            {
                FormBorderStyle = FormBorderStyle.None;
                WindowState = FormWindowState.Maximized;
            }
            else
            {
                WindowState = FormWindowState.Normal;
                FormBorderStyle = FormBorderStyle.Sizable;
                Size = new Size(1230, 850);
                CenterToScreen();
            }
        }

        /// <summary>
        /// OK saves the entered name; Ignore ("set later") saves an empty name. Both mark the
        /// welcome and the reminder as done. Any other result changes nothing, so the dialog
        /// appears again at the next start.
        /// </summary>
        private void ShowFirstRun()
        {
            using (var dialog = new WelcomeDialog())
            {
                DialogResult result = dialog.ShowDialog(this);
                if (result == DialogResult.OK || result == DialogResult.Ignore)
                {
                    // "Spustit" musí podle návrhu uložit volitelné oslovení; "Nastavit později" uloží prázdné.
                    string previousName = settings.DisplayName;
                    settings.DisplayName = result == DialogResult.OK ? dialog.DisplayName : "";
                    settings.WelcomeCompleted = true; settings.NameReminderShown = true;
                    // If saving fails, the name and WelcomeCompleted are restored in memory, so
                    // the welcome runs again next time; NameReminderShown stays true.
                    try { settings.Save(); UpdateTime(); }
                    catch (Exception ex) { settings.DisplayName = previousName; settings.WelcomeCompleted = false; MessageBox.Show(this, "Nepodařilo se uložit oslovení: " + ex.Message, "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
                }
            }
        }

        /// <summary>
        /// Marks the reminder as shown and saves that before showing the dialog, so it will not
        /// return even if the user cancels.
        /// </summary>
        private void ShowNameReminder()
        {
            settings.NameReminderShown = true;
            try { settings.Save(); }
            catch (Exception ex) { AppDiagnostics.Write("Uložení připomínky oslovení", ex); }
            using (var dialog = new WelcomeDialog())
            {
                // Only OK changes the name; a failed save rolls the name back and points the user
                // to Settings.
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                string previousName = settings.DisplayName;
                settings.DisplayName = dialog.DisplayName;
                try { settings.Save(); UpdateTime(); }
                catch (Exception ex)
                {
                    settings.DisplayName = previousName;
                    AppDiagnostics.Write("Uložení oslovení", ex);
                    MessageBox.Show(this, "Oslovení se nepodařilo uložit. Můžete ho doplnit v Nastavení.", "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Text first, then status, then tiles. The weather fetch comes last, so its result lands
        /// on the newly built tiles.
        /// </summary>
        private void RefreshAll()
        {
            UpdateTime();
            UpdateStatus();
            BuildTiles();
            RefreshWeatherAsync();
        }

        /// <summary>
        /// Builds the greeting by hour: 4–8 morning, 9–11 forenoon, 12–17 afternoon, all other
        /// hours including 0–3 evening. At 10:30 it is "Dobré dopoledne".
        /// </summary>
        private void UpdateTime()
        {
            var now = DateTime.Now;
            string greeting = now.Hour >= 4 && now.Hour < 9 ? "Dobré ráno"
                : now.Hour >= 9 && now.Hour < 12 ? "Dobré dopoledne"
                : now.Hour >= 12 && now.Hour < 18 ? "Dobré odpoledne"
                : "Dobrý večer";
            // Trims whitespace, then commas, periods and spaces at both ends, so a stored name
            // such as "X," does not produce doubled punctuation before the closing period.
            string name = (settings.DisplayName ?? "").Trim().Trim(',', '.', ' ');
            greetingHeadline.Text = greeting + (name.Length > 0 ? ", " + name : "") + ".";
            // Formal or informal form of the subtitle, chosen by the FormalAddress setting.
            greetingSub.Text = settings.FormalAddress ? "Vítejte u svého počítače." : "Vítej u svého počítače.";
            clock.Text = now.ToString("HH:mm", cs);
            string fullDate = now.ToString("dddd d. MMMM yyyy", cs);
            // Czech weekday names start in lower case, so only the first character is capitalised;
            // an empty string is kept empty.
            date.Text = fullDate.Length == 0 ? "" : char.ToUpper(fullDate[0], cs) + fullDate.Substring(1);
        }

        /// <summary>
        /// Full licence: a plain version caption in footer colours. Demo: days left and limits, or
        /// an expired or clock-problem warning in warning colours. It also relabels the licence
        /// menu items and rebuilds the grid when the expired state changes.
        /// </summary>
        private void UpdateStatus()
        {
            bool expired = LicenseManager.Expired;
            bool full = LicenseManager.Full;
            string version = "v" + AppVersion.Display;
            status.Visible = true;
            if (full)
            {
                status.Text = "KlidKlik  ·  verze " + AppVersion.Display;
                status.BackColor = footer.BackColor;
                status.ForeColor = Theme.Muted;
            }
            else
            {
                string label = LicenseManager.TimeIssue ? "DEMO  •  zkontrolujte datum"
                    : expired ? "DEMO skončilo"
                    : "DEMO  •  zbývá " + Math.Max(0, (int)LicenseManager.Remaining.TotalDays) + " dní  •  max. 8 dlaždic  •  bez vlastních zástupců";
                // Below Px(880) of footer width only the demo state and days are kept, and the
                // limits text is dropped.
                if (footer.ClientSize.Width < Px(880))
                    label = expired ? "DEMO skončilo" : "DEMO  •  zbývá " + Math.Max(0, (int)LicenseManager.Remaining.TotalDays) + " dní";
                status.Text = label + "  •  " + version;
                status.BackColor = expired || LicenseManager.TimeIssue ? Theme.WarningSoft : Theme.BlueSoft;
                status.ForeColor = expired || LicenseManager.TimeIssue ? Theme.Warning : Theme.Navy;
                status.Invalidate();
            }
            status.AccessibleName = "KlidKlik, verze " + AppVersion.Display + (full ? ", plná verze" : ", " + LicenseManager.Status);
            // Relies on the order set in the constructor: item 2 toggles between licence info and
            // activation, and item 3 (purchase) is hidden once the full version is active.
            if (settingsMenu.Items.Count > 2)
                settingsMenu.Items[2].Text = full ? "Informace o licenci" : "Aktivovat plnou verzi";
            if (settingsMenu.Items.Count > 3) settingsMenu.Items[3].Visible = !full;
            count.Text = "";
            count.Visible = false;
            // Screen-reader description of the add button: needs activation, at the demo limit, or
            // plain "add tile".
            addButton.AccessibleDescription = expired ? "Po uplynutí demoverze je nutná aktivace"
                : settings.Tiles.Count >= LicenseManager.Limit ? "Limit demoverze: nejvýše 8 dlaždic" : "Přidat dlaždici";

            // Obnova při náhodném 1. dni nebo hranici 30 dní, aby stav platil i bez interakce.
            if (previousExpired != expired)
            { previousExpired = expired; BuildTiles(); }
        }

        /// <summary>
        /// Disposes every current child, then shows either the single activation card (expired) or
        /// one TileButton per saved tile. Without a full licence, at most the first 8 tiles are
        /// shown.
        /// </summary>
        private void BuildTiles()
        {
            tileGrid.SuspendLayout();
            // Works on a copy of the collection because removing controls while iterating the live
            // collection would skip items.
            foreach (Control c in tileGrid.Controls.Cast<Control>().ToArray()) { tileGrid.Controls.Remove(c); c.Dispose(); }
            if (LicenseManager.Expired)
            {
                // The card's sizes are fixed here; ResizeTiles later adjusts only its width.
                var panel = new RoundedPanel { Accent = Color.FromArgb(245, 158, 11), Size = new Size(740, 320), Margin = new Padding(10, 10, 10, 0) };
                var title = Theme.Label(LicenseManager.TimeIssue ? "Zkontrolujte datum a čas" : "Zkušební doba skončila", 24, true);
                title.SetBounds(35, 32, 670, 55);
                panel.Controls.Add(title);
                var text = Theme.Label(LicenseManager.TimeIssue ? "Byl zjištěn nesoulad systémového času. Zkontrolujte datum a čas nebo aktivujte plnou verzi." : "Uplynulo 30 dní od první instalace. Pro další používání zadejte zakoupené sériové číslo.", 14, false, Theme.Muted);
                text.SetBounds(37, 106, 650, 88);
                panel.Controls.Add(text);
                var activate = Theme.Button("Aktivovat plnou verzi", true, 262);
                activate.SetBounds(36, 222, 262, 57);
                panel.Controls.Add(activate);
                activate.Click += delegate { ShowActivationDialog(); };
                tileGrid.Controls.Add(panel);
            }
            else foreach (var item in settings.Tiles.Take(LicenseManager.Full ? settings.Tiles.Count : 8))
            {
                // Each tile gets its own closure over item, so clicking it opens the matching
                // entry.
                var tile = new TileButton(item);
                // Carries the last weather text over to the new weather tile, so a rebuild does
                // not show it blank until the next fetch.
                if (item.Name.Equals("Počasí", StringComparison.OrdinalIgnoreCase)) tile.RuntimeDetail = weatherRuntime;
                tile.TileInvoked += delegate { Open(item); };
                tileGrid.Controls.Add(tile);
            }
            tileGrid.ResumeLayout();
            // Sizes the new controls at once instead of waiting for the next grid resize.
            ResizeTiles();
        }

        /// <summary>
        /// Splits the grid into one or two columns and sizes every tile the same. Height is chosen
        /// to fit all rows without scrolling where possible, but never smaller than a compact
        /// minimum.
        /// </summary>
        private void ResizeTiles()
        {
            if (tileGrid == null || tileGrid.Controls.Count == 0 || resizingTiles) return;
            resizingTiles = true;
            try
            {
                int spacing = Math.Max(1, Px(1));
                int available = tileGrid.ClientSize.Width - tileGrid.Padding.Horizontal;
                int availableHeight = tileGrid.ClientSize.Height - tileGrid.Padding.Vertical;
                // Below 260 px of usable width nothing is resized and tiles keep their last size.
                if (available < 260) return;
                if (LicenseManager.Expired)
                {
                    var card = tileGrid.Controls[0];
                    // The expired card is up to Px(760) wide, at least 240, and leaves Px(20) of
                    // margin.
                    card.Width = Math.Min(Px(760), Math.Max(240, available - Px(20))); return;
                }
                // Two columns only when the usable width reaches max(920, Px(725)), or with large
                // text max(1050, Px(820)).
                int columns = available >= Math.Max(settings.LargeText ? 1050 : 920, Px(settings.LargeText ? 820 : 725)) ? 2 : 1;
                int count = tileGrid.Controls.Count;
                // Ceiling division: 5 tiles in 2 columns gives 3 rows.
                int rows = (count + columns - 1) / columns;
                int margins = Px(18), vertical = Px(14);
                // With 1000 px usable, 2 columns and 96 DPI: (1000 − 36 − 1) / 2 = 481 px per
                // tile.
                int width = (available - margins * columns - spacing) / columns;
                int normal = Px(settings.LargeText ? 245 : 205), compact = Px(settings.LargeText ? 186 : 137);
                // Divides the remaining height among the rows, then clamps between compact and
                // normal. For 600 px and 3 rows: (600 − 42 − 8) / 3 = 183, kept as is. If many
                // rows would fall below compact, compact is used and the grid scrolls.
                int fitHeight = rows > 0 ? (availableHeight - rows * vertical - Px(8)) / rows : 0;
                int height = Math.Max(compact, Math.Min(normal, fitHeight));
                tileGrid.SuspendLayout();
                // A control is resized only when its size differs, which avoids extra layout
                // passes; margins are reset every time.
                foreach (Control c in tileGrid.Controls) { if (c.Width != width || c.Height != height) c.Size = new Size(width, height); c.Margin = new Padding(Px(9), Px(7), Px(9), Px(7)); }
                tileGrid.ResumeLayout();
            }
            finally { resizingTiles = false; }
        }

        /// <summary>
        /// Checks licence and tile limit, lets the user pick a preset or, with a full licence,
        /// build a custom tile, rejects duplicates, then saves and rebuilds.
        /// </summary>
        private void Add()
        {
            if (LicenseManager.Expired) { ShowActivationDialog(); return; }
            // At the demo limit the user is offered tile management to free a slot instead of
            // adding one.
            if (settings.Tiles.Count >= LicenseManager.Limit)
            {
                var answer = MessageBox.Show(this,
                    "Demoverze umožňuje nejvýše 8 dlaždic. Můžete nejprve jednu odstranit v nabídce Správa dlaždic, nebo aktivovat plnou verzi.\n\nChcete otevřít správu dlaždic?",
                    "KlidKlik – limit demoverze", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                if (answer == DialogResult.Yes) Manage();
                return;
            }

            TileItem added = null;
            using (var chooser = new PresetChooser())
            {
                if (chooser.ShowDialog(this) != DialogResult.OK) return;

                if (chooser.Custom)
                {
                    // Custom tiles require the full licence; the check runs only after the chooser
                    // closes.
                    if (!LicenseManager.Full)
                    {
                        MessageBox.Show(this,
                            "Vlastní dlaždice jsou dostupné jen v plné verzi.",
                            "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    using (var editor = new TileEditor(null))
                        if (editor.ShowDialog(this) == DialogResult.OK) added = editor.Result;
                }
                else
                {
                    added = chooser.SelectedTile;
                }
            }
            if (added == null) return;
            // A tile counts as a duplicate when Kind and Target match exactly and Name matches
            // ignoring case.
            bool exists = settings.Tiles.Any(t => t.Kind == added.Kind
                && t.Target == added.Target
                && t.Name.Equals(added.Name, StringComparison.OrdinalIgnoreCase));
            if (exists)
            {
                MessageBox.Show(this, "Tuto dlaždici už na ploše máte.", "KlidKlik",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Added in memory before saving; if the save fails, the tile is removed again so
            // memory matches the stored settings.
            settings.Tiles.Add(added);
            try
            {
                settings.Save();
                RefreshAll();
            }
            catch (Exception ex)
            {
                settings.Tiles.Remove(added);
                MessageBox.Show(this, "Dlaždici nelze uložit: " + ex.Message, "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void ShowFeedback()
        {
            using (var dialog = new FeedbackDialog())
                dialog.ShowDialog(this);
        }

        /// <summary>
        /// Tile management is blocked when the licence has expired. Changes made in the dialog are
        /// saved and redrawn only when it reports Changed.
        /// </summary>
        private void Manage()
        {
            if (LicenseManager.Expired) { ShowActivationDialog(); return; }
            using (var dialog = new ManageTiles(settings))
            {
                dialog.ShowDialog(this);
                if (dialog.Changed)
                {
                    try { settings.Save(); RefreshAll(); }
                    catch (Exception ex) { MessageBox.Show(this, "Změny nelze uložit: " + ex.Message); }
                }
            }
        }

        /// <summary>
        /// After OK, the text scale, window mode and content are reapplied. The weather text is
        /// cleared so a changed city shows nothing stale until RefreshAll fetches the new weather.
        /// </summary>
        private void Settings()
        {
            using (var dialog = new SettingsDialog(settings))
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    Theme.LargeText = settings.LargeText;
                    weatherRuntime = "";
                    ApplyTextMode();
                    ApplyDisplayMode(); RefreshAll();
                }
        }

        private void ShowPurchaseDialog()
        {
            // With a full licence, purchase redirects to the licence info message.
            if (LicenseManager.Full) { ShowActivationDialog(); return; }
            using (var dialog = new PurchaseDialog())
                if (dialog.ShowDialog(this) == DialogResult.OK) { RefreshAll(); using (var thanks = new ThankYouDialog()) thanks.ShowDialog(this); }
        }

        private void ShowActivationDialog()
        {
            // With a full licence, only an info message appears. After a successful activation
            // everything is refreshed, so the demo limits and the status update, and a thank-you
            // dialog follows.
            if (LicenseManager.Full) { MessageBox.Show(this, "Máte aktivovanou plnou verzi KlidKlik bez časového omezení.", "KlidKlik – licence", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            using (var dialog = new ActivationDialog())
                if (dialog.ShowDialog(this) == DialogResult.OK) { RefreshAll(); using (var thanks = new ThankYouDialog()) thanks.ShowDialog(this); }
        }

        /// <summary>
        /// After a confirmation whose default button is No, it runs shutdown.exe with /r (restart)
        /// or /s (power off) and /t 0, so nothing waits; a failure to start it is reported in a
        /// message box.
        /// </summary>
        private void Shutdown(bool restart)
        {
            string action = restart ? "restartovat" : "vypnout";
            var result = MessageBox.Show(this,
                "Opravdu chcete " + action + " celý počítač?\nNeuložená práce v jiných programech může být ztracena.",
                restart ? "Restartovat počítač?" : "Vypnout počítač?",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            if (result != DialogResult.Yes) return;
            try
            {
                Process.Start(new ProcessStartInfo("shutdown.exe", restart ? "/r /t 0" : "/s /t 0") { UseShellExecute = false, CreateNoWindow = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Příkaz se nepodařilo provést: " + ex.Message, "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens a tile by Kind: help dialog, video call link, special or chosen folder, or a
        /// shell-executed target. Every failure is logged and shown to the user; after a successful
        /// launch the window moves to the back.
        /// </summary>
        private void Open(TileItem tile)
        {
            if (LicenseManager.Expired) { ShowActivationDialog(); return; }
            try
            {
                if (tile.Kind == "help") { ShowHelp(); return; }
                if (tile.Kind == "familycall")
                {
                    // The tile's own target overrides the family-call URL in settings, and only
                    // https links are accepted.
                    string familyUrl = !string.IsNullOrWhiteSpace(tile.Target) ? tile.Target : settings.FamilyCallUrl;
                    if (!Theme.IsHttp(familyUrl) || !familyUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    { MessageBox.Show(this, "Odkaz na videohovor zatím není nastaven. Požádejte pomocníka, aby ho vyplnil v Nastavení.", "KlidKlik – rodina", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                    Process.Start(new ProcessStartInfo(familyUrl) { UseShellExecute = true });
                    // Moves this full-screen window behind the program that was just opened, so
                    // that program is visible.
                    SendToBack();
                    return;
                }
                if (tile.Kind == "photos" || tile.Kind == "documents" || tile.Kind == "folder")
                {
                    // Photos map to the Pictures folder, documents to the Personal (My Documents)
                    // folder, and folder tiles to their Target.
                    string folder = tile.Kind == "photos" ? Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)
                        : tile.Kind == "documents" ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : tile.Target;
                    // A missing folder is thrown so that the catch below logs it and shows the
                    // path to the user.
                    if (!System.IO.Directory.Exists(folder)) throw new System.IO.DirectoryNotFoundException("Složka již neexistuje: " + folder);
                    // The path is quoted, so folders with spaces reach explorer.exe as one
                    // argument.
                    Process.Start(new ProcessStartInfo("explorer.exe", "\"" + folder + "\"") { UseShellExecute = true });
                    SendToBack(); return;
                }
                if (string.IsNullOrWhiteSpace(tile.Target))
                { MessageBox.Show(this, "Dlaždice „" + tile.Name + "“ ještě nemá nastavený odkaz. Upravte ji v nabídce Správa dlaždic.", "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                // Web tiles must pass Theme.IsHttp before they are handed to the shell.
                if (tile.Kind == "web" && !Theme.IsHttp(tile.Target)) throw new InvalidOperationException("Neplatná internetová adresa.");
                if (tile.Kind == "app")
                {
                    string ext = System.IO.Path.GetExtension(tile.Target).ToLowerInvariant();
                    // App tiles must point to an existing .lnk, .exe or .url file; anything else
                    // is refused before launch.
                    if (!System.IO.File.Exists(tile.Target) || (ext != ".lnk" && ext != ".exe" && ext != ".url"))
                        throw new System.IO.FileNotFoundException("Program nebo zástupce není dostupný.", tile.Target);
                }
                // Every other kind, and tiles that passed the checks above, are opened by the
                // shell through their Target.
                Process.Start(new ProcessStartInfo(tile.Target) { UseShellExecute = true });
                SendToBack();
            }
            catch (Exception ex)
            {
                AppDiagnostics.Write("Otevření dlaždice", ex);
                MessageBox.Show(this, "Nepodařilo se otevřít „" + tile.Name + "“.\n" + ex.Message, "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Builds the help dialog from code on each call, with the support contact, remote-help
        /// buttons, feedback and close. It is disposed when closed.
        /// </summary>
        private void ShowHelp()
        {
            using (var dialog = new Form())
            {
                dialog.Text = "Potřebuji pomoc – KlidKlik";
                dialog.ClientSize = new Size(685, 465);
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.MaximizeBox = false; dialog.MinimizeBox = false;
                dialog.AutoScaleMode = AutoScaleMode.Dpi;
                dialog.BackColor = Theme.Background;
                dialog.Font = new Font("Segoe UI", 12f * Theme.TextScale);

                var title = Theme.Label("Pomoc s počítačem", 22, true);
                title.SetBounds(28, 20, 630, 52); dialog.Controls.Add(title);

                var name = Theme.Label(settings.SupportPerson, 16, true);
                name.SetBounds(30, 79, 628, 35); dialog.Controls.Add(name);

                var phone = Theme.Label(string.IsNullOrWhiteSpace(settings.SupportPhone) ? "Telefon na pomoc není zatím nastaven." : "Telefon: " + settings.SupportPhone, 12.5f, false);
                phone.SetBounds(30, 126, 625, 35); dialog.Controls.Add(phone);

                var safety = Theme.Label("Vzdálenou pomoc spouštějte pouze po domluvě s vaším technikem.\nNikomu cizímu nesdělujte přístupový kód.", 11, false, Theme.Muted);
                safety.SetBounds(30, 181, 610, 62); dialog.Controls.Add(safety);

                var splashtop = Theme.Button("Vzdálená pomoc Splashtop", true, 340);
                splashtop.SetBounds(30, 267, 340, 56); dialog.Controls.Add(splashtop);
                // Uses the help dialog as owner, so any window the support action opens sits above
                // it rather than the main form.
                splashtop.Click += delegate { SupportActions.OpenSplashtop(dialog); };

                var quick = Theme.Button("Rychlý pomocník Windows", false, 266);
                quick.SetBounds(390, 267, 266, 56); dialog.Controls.Add(quick);
                quick.Click += delegate
                {
                    // Tries the quick-assist protocol URI first, then the executable, then a
                    // message saying it is not available.
                    try { Process.Start(new ProcessStartInfo("ms-quick-assist:") { UseShellExecute = true }); }
                    catch { try { Process.Start(new ProcessStartInfo("quickassist.exe") { UseShellExecute = true }); } catch { MessageBox.Show(dialog, "Rychlý pomocník není dostupný.", "KlidKlik"); } }
                };

                var feedback = Theme.Button("Napsat autorovi", false, 220);
                feedback.SetBounds(30, 361, 220, 53); dialog.Controls.Add(feedback);
                feedback.Click += delegate { using (var f = new FeedbackDialog()) f.ShowDialog(dialog); };

                var call = Theme.Button("Telefon pomocníka", false, 200);
                call.SetBounds(265, 361, 200, 53); dialog.Controls.Add(call);
                call.Click += delegate
                {
                    if (string.IsNullOrWhiteSpace(settings.SupportPhone)) { MessageBox.Show(dialog, "Telefon pomocníka zatím není nastaven.", "KlidKlik"); return; }
                    // Copies the support phone number to the clipboard and says so. A clipboard
                    // failure is logged and reported.
                    try { Clipboard.SetText(settings.SupportPhone); MessageBox.Show(dialog, "Telefon pomocníka byl zkopírován. Nyní můžete číslo vložit do telefonu nebo aplikace pro volání.", "KlidKlik"); }
                    catch (Exception ex) { AppDiagnostics.Write("Kopírování telefonu", ex); MessageBox.Show(dialog, "Telefon nelze zkopírovat.", "KlidKlik"); }
                };

                var close = Theme.Button("Zavřít", false, 175);
                close.SetBounds(481, 361, 175, 53); dialog.Controls.Add(close);
                close.Click += delegate { dialog.Close(); };
                dialog.ShowDialog(this);
            }
        }


        /// <summary>
        /// Disposes the refresh timer and both menus here; the other timers and the power event are
        /// released in the FormClosed handlers added in the constructor.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (refresh != null) { refresh.Stop(); refresh.Dispose(); }
            if (settingsMenu != null) settingsMenu.Dispose();
            if (powerMenu != null) powerMenu.Dispose();
            base.OnFormClosed(e);
        }
    }
}
