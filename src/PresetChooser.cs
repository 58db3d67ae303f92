/*
 * Offers a filterable catalogue of ready-made tiles and reports the choice through SelectedTile or
 * the Custom flag. Changing the category or the search text calls RefreshCatalog, which rebuilds
 * the owner-drawn list from the catalogue and selects the first row. Each row is painted by
 * DrawPresetRow. The category name is shown in the detail line only while the all-areas entry is
 * selected. Picking a row by button, double-click or Enter clones its tile and closes with OK. The
 * custom button instead sets Custom and closes with OK, and it does so only when
 * LicenseManager.Full is true.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VelneNo {
    internal class PresetChooser : Form {
        /// <summary>
        /// Both paths set DialogResult.OK, so the OK result alone does not say whether SelectedTile
        /// or Custom applies.
        /// </summary>
        public TileItem SelectedTile { get; private set; }
        public bool Custom { get; private set; }
        private readonly ListBox templates;
        private readonly ComboBox category;
        private readonly TextBox search;
        private readonly Button addButton;
        private readonly Label summary;
        /// <summary>
        /// The catalogue is loaded once in the constructor. RefreshCatalog only filters it and
        /// never changes it.
        /// </summary>
        private readonly List<SeniorPreset> catalog;

        public PresetChooser() {
            Text = "Přidat dlaždici – KlidKlik";
            ClientSize = new Size(760, 665);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = Theme.Background;
            Font = new Font("Segoe UI", 11F * Theme.TextScale);

            Label heading = Theme.Label("Co chcete mít na ploše?", 21, true);
            heading.SetBounds(26, 19, 710, 47);
            heading.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(heading);
            Label help = Theme.Label(LicenseManager.Full
                ? "Vyberte připravenou dlaždici, nebo vytvořte vlastní s obrázkem."
                : "Demoverze: vybírejte připravené dlaždice. Vlastní zástupce jsou v plné verzi.", 11.5F, false,
                Theme.Muted);
            help.SetBounds(28, 71, 710, 37);
            help.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(help);

            Label categoryLabel = Theme.Label("Oblast", 10.5F, true);
            categoryLabel.SetBounds(28, 116, 250, 25);
            Controls.Add(categoryLabel);
            category = new ComboBox();
            category.DropDownStyle = ComboBoxStyle.DropDownList;
            category.FlatStyle = FlatStyle.Flat;
            category.Font = new Font("Segoe UI", 11F);
            category.BackColor = Theme.Surface;
            category.SetBounds(28, 145, 312, 35);
            Controls.Add(category);
            Label searchLabel = Theme.Label("Co hledáte?", 11F, true);
            searchLabel.SetBounds(361, 116, 368, 25);
            searchLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            Controls.Add(searchLabel);
            search = Theme.Entry("");
            search.AccessibleName = "Vyhledat připravenou dlaždici podle názvu";
            search.SetBounds(361, 145, 369, 35);
            search.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(search);
            templates = new ListBox();
            templates.DrawMode = DrawMode.OwnerDrawFixed;
            // Row height 78 fits the drawing: the icon spans top+10 to top+65 and the detail text
            // ends at top+67.
            templates.ItemHeight = 78;
            templates.Font = new Font("Segoe UI", 12F * Theme.TextScale);
            templates.AccessibleName = "Připravené dlaždice s obrázky";
            templates.BorderStyle = BorderStyle.FixedSingle;
            templates.BackColor = Theme.Surface;
            // With IntegralHeight off, the anchored list keeps its exact bounds when the window
            // resizes instead of snapping to whole rows.
            templates.IntegralHeight = false;
            templates.SetBounds(27, 196, 703, 348);
            templates.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            templates.DrawItem += delegate(object sender, DrawItemEventArgs e) {
                // DrawItem can arrive with index -1 when the list is empty, so such calls draw
                // nothing.
                if (e.Index < 0) return;
                SeniorPreset item = templates.Items[e.Index] as SeniorPreset;
                if (item == null) return;
                // Index 0 is "Všechny oblasti". While it is selected, each row's detail starts
                // with the category, because the list then mixes groups.
                string detail = category.SelectedIndex == 0 ? item.Category + "  ·  " + item.Tile.Detail : item.Tile.Detail;
                DrawPresetRow(e, item, detail);
            };
            // Invalidate repaints every row, so both the old and the new selection redraw their
            // highlight. addButton is assigned further down; that works because the handler reads
            // the field only when the event fires, after the constructor has finished.
            templates.SelectedIndexChanged += delegate { templates.Invalidate(); addButton.Enabled = templates.SelectedItem != null; };
            Controls.Add(templates);
            summary = Theme.Label("", 9.5F, false, Theme.Muted);
            summary.SetBounds(28, 553, 700, 28);
            summary.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(summary);
            Button custom = Theme.Button(LicenseManager.Full ? "Vlastní dlaždice..." : "Vlastní – plná verze", false, 221);
            custom.SetBounds(27, 594, 221, 54);
            custom.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            Controls.Add(custom);
            // Disabling the button and re-checking Full inside the handler both keep Custom false
            // outside the full licence.
            custom.Enabled = LicenseManager.Full;
            custom.Click += delegate {
                if (!LicenseManager.Full) return;
                Custom = true;
                DialogResult = DialogResult.OK;
                Close();
            };
            Button cancel = Theme.Button("Zrušit", false, 130);
            cancel.SetBounds(432, 594, 130, 54);
            cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            Controls.Add(cancel);
            cancel.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
            addButton = Theme.Button("Přidat vybranou", true, 168);
            addButton.SetBounds(567, 594, 168, 54);
            addButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            Controls.Add(addButton);
            addButton.Click += delegate { SelectTile(); };
            templates.DoubleClick += delegate { SelectTile(); };
            AcceptButton = addButton;
            CancelButton = cancel;

            catalog = SeniorPresets.All();
            category.Items.Add("Všechny oblasti");
            // These names must match SeniorPreset.Category exactly, because RefreshCatalog
            // compares them with ==. A preset whose category is not listed here appears only under
            // all areas.
            foreach (string group in new string[] {
                "Zábava a kultura", "Rodina", "Zdraví a služby",
                "Každý den", "Internet a komunikace", "Počítač a pomoc"}) {
                category.Items.Add(group);
            }
            // Handlers are wired before SelectedIndex = 0, so setting the index triggers the first
            // RefreshCatalog and fills the list. In the other order the list would open empty.
            category.SelectedIndexChanged += delegate { RefreshCatalog(); };
            search.TextChanged += delegate { RefreshCatalog(); };
            category.SelectedIndex = 0;
            ActiveControl = category;
            // After the form appears, it shrinks to fit the screen's working area, but never below
            // 650×510. Example: a 1024×600 work area gives maxHeight 545, so 665 shrinks to 545
            // while the width stays at 760, and the anchors keep the buttons visible.
            Shown += delegate {
                Rectangle screen = Screen.FromControl(this).WorkingArea;
                int maxWidth = Math.Max(650, screen.Width - 38);
                int maxHeight = Math.Max(510, screen.Height - 55);
                if (ClientSize.Width > maxWidth || ClientSize.Height > maxHeight) {
                    ClientSize = new Size(Math.Min(ClientSize.Width, maxWidth), Math.Min(ClientSize.Height, maxHeight));
                }
            };
        }

        /// <summary>
        /// Layout: a 55 px rounded square inset 15,10 holds a 39 px glyph inset 8 on each side.
        /// Text starts at Left+88. textWidth has a floor of 100; a 701 px row gives 701−88−20 =
        /// 593.
        /// </summary>
        private static void DrawPresetRow(DrawItemEventArgs e, SeniorPreset preset, string detail) {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            bool selected = (e.State & DrawItemState.Selected) != 0;
            using (SolidBrush bg = new SolidBrush(selected ? Theme.BlueSoft : Theme.Surface)) {
                g.FillRectangle(bg, e.Bounds);
            }
            Rectangle icon = new Rectangle(e.Bounds.Left + 15, e.Bounds.Top + 10, 55, 55);
            string style = TileButton.StyleKey(preset.Tile);
            Color iconColor = TileButton.Ink(style);
            using (GraphicsPath graphic = GraphicTools.Rounded(icon, 12))
            using (SolidBrush brush = new SolidBrush(iconColor)) g.FillPath(brush, graphic);
            TileButton.DrawLargeIcon(g, new Rectangle(icon.X + 8, icon.Y + 8, 39, 39), style, Color.White, iconColor);
            int textLeft = icon.Right + 18;
            int textWidth = Math.Max(100, e.Bounds.Right - textLeft - 20);
            using (Font titleFont = new Font("Segoe UI Semibold", 13.5F * Theme.TextScale))
                TextRenderer.DrawText(g, preset.Tile.Name, titleFont, new Rectangle(textLeft, e.Bounds.Top + 10, textWidth, 29), Theme.Text,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
            using (Font detailFont = new Font("Segoe UI", 11F * Theme.TextScale))
                TextRenderer.DrawText(g, detail, detailFont, new Rectangle(textLeft, e.Bounds.Top + 42, textWidth, 25), Theme.Muted,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
            if (selected) {
                // The 2 px pen is inset by 1 and sized Width−3 so the border stays inside the
                // row's bounds.
                using (Pen border = new Pen(Theme.Blue, 2F)) g.DrawRectangle(border, e.Bounds.Left + 1, e.Bounds.Top + 1, e.Bounds.Width - 3, e.Bounds.Height - 3);
            }
        }

        /// <summary>
        /// The method returns early until the category has a selection. A preset is kept when its
        /// name or its detail contains the keyword, ignoring case: "zásil" matches two presets in
        /// the services group, one by name and one by detail.
        /// </summary>
        private void RefreshCatalog() {
            if (catalog == null || templates == null || category.SelectedItem == null) return;
            string group = category.SelectedItem.ToString();
            string keyword = (search.Text ?? "").Trim();
            // EndUpdate sits in finally so that painting resumes even if filling the list throws.
            templates.BeginUpdate();
            try {
                templates.Items.Clear();
                foreach (SeniorPreset item in catalog) {
                    if (group != "Všechny oblasti" && item.Category != group) continue;
                    if (keyword.Length > 0 && item.Tile.Name.IndexOf(keyword, StringComparison.CurrentCultureIgnoreCase) < 0
                        && item.Tile.Detail.IndexOf(keyword, StringComparison.CurrentCultureIgnoreCase) < 0) continue;
                    templates.Items.Add(item);
                }
                // Selecting row 0 keeps Enter and the add button useful right away. The explicit
                // Enabled assignment below covers the empty result, where nothing gets selected.
                if (templates.Items.Count > 0) templates.SelectedIndex = 0;
            } finally {
                templates.EndUpdate();
            }
            addButton.Enabled = templates.SelectedItem != null;
            // Count and licence note only; this method lists every match whatever the licence.
            summary.Text = templates.Items.Count == 0
                ? "Nic nenalezeno. Zkuste jiný název."
                : "Nalezeno: " + templates.Items.Count + (LicenseManager.Full
                    ? "  •  Vlastní dlaždice mohou mít váš vlastní obrázek."
                    : "  •  Demo: nejvýše 8 připravených dlaždic.");
        }

        private void SelectTile() {
            SeniorPreset preset = templates.SelectedItem as SeniorPreset;
            if (preset == null) return;
            // A clone is returned rather than the catalogue's own TileItem instance.
            SelectedTile = preset.Tile.Clone();
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
