using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace VelneNo {
    /// <summary>
    /// Reorders, edits and removes tiles. Every change edits settings.Tiles in place and sets
    /// Changed; the caller saves the settings and rebuilds the tiles.
    /// </summary>
    internal class ManageTiles : Form {
        public bool Changed { get; private set; }
        private readonly AppSettings settings;
        private readonly ListBox list;

        public ManageTiles(AppSettings settings) {
            this.settings = settings;
            Text = "Správa dlaždic – KlidKlik";
            ClientSize = new Size(760, 620);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = Theme.Background;
            Font = new Font("Segoe UI", 11F * Theme.TextScale);
            Label heading = Theme.Label("Správa dlaždic", 21, true);
            heading.SetBounds(26, 19, 710, 47);
            Controls.Add(heading);
            Label help = Theme.Label("Vyberte dlaždici a změňte její pořadí, upravte ji nebo ji odeberte.", 11.5F, false, Theme.Muted);
            help.SetBounds(28, 71, 710, 37);
            Controls.Add(help);
            list = new ListBox();
            list.DrawMode = DrawMode.OwnerDrawFixed;
            list.ItemHeight = 64;
            list.AccessibleName = "Dlaždice na ploše";
            list.BorderStyle = BorderStyle.FixedSingle;
            list.BackColor = Theme.Surface;
            list.IntegralHeight = false;
            list.SetBounds(27, 116, 703, 400);
            list.DrawItem += delegate(object sender, DrawItemEventArgs e) {
                // WinForms can raise DrawItem with index -1 for an empty list. The bound against
                // settings.Tiles also skips a row whose tile is gone before Fill has rebuilt the
                // items.
                if (e.Index < 0 || e.Index >= settings.Tiles.Count) return;
                TileItem tile = settings.Tiles[e.Index];
                // A tile with no detail shows only its kind label, without the separator.
                string detail = string.IsNullOrEmpty(tile.Detail) ? tile.KindLabel : tile.KindLabel + "  ·  " + tile.Detail;
                // Rows are numbered from 1: the tile at index 0 shows "1".
                Theme.DrawListRow(e, tile.Name, detail, (e.Index + 1).ToString());
            };
            // The whole list is repainted, so the row losing the selection and the row gaining it
            // are both drawn again by DrawListRow.
            list.SelectedIndexChanged += delegate { list.Invalidate(); };
            Controls.Add(list);
            AddButton("Nahoru", false, 27, 120, delegate { MoveSelected(-1); });
            AddButton("Dolů", false, 155, 120, delegate { MoveSelected(1); });
            AddButton("Upravit", false, 283, 130, Edit);
            AddButton("Odebrat", false, 421, 130, Remove);
            // Escape closes the dialog through this button. Changed still reports every change
            // made before closing.
            CancelButton = AddButton("Zavřít", true, 570, 160, Close);
            Fill(0);
        }

        private Button AddButton(string title, bool primary, int x, int width, Action action) {
            Button button = Theme.Button(title, primary, width);
            button.SetBounds(x, 540, width, 54);
            // Wraps the Action so it fits the Click event's signature.
            button.Click += delegate { action(); };
            Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Rebuilds the items from settings.Tiles and clamps the selection into range. With 4 tiles
        /// left, Fill(4) selects index 3. With no tiles, nothing is selected.
        /// </summary>
        private void Fill(int selected) {
            list.BeginUpdate();
            list.Items.Clear();
            // Rows are drawn by index from settings.Tiles, so the items must match that list in
            // order. Every change calls Fill to keep them in step.
            foreach (TileItem tile in settings.Tiles) list.Items.Add(tile);
            if (list.Items.Count > 0) list.SelectedIndex = Math.Max(0, Math.Min(selected, list.Items.Count - 1));
            list.EndUpdate();
        }

        private void MoveSelected(int step) {
            int from = list.SelectedIndex, to = from + step;
            // Moving the top tile up (to = -1), moving the bottom tile down, or having nothing
            // selected does nothing and leaves Changed alone.
            if (from < 0 || to < 0 || to >= settings.Tiles.Count) return;
            TileItem tile = settings.Tiles[from];
            settings.Tiles[from] = settings.Tiles[to];
            settings.Tiles[to] = tile;
            Changed = true;
            // The selection follows the moved tile, so pressing the same button again keeps moving
            // it.
            Fill(to);
        }

        private void Edit() {
            int index = list.SelectedIndex;
            if (index < 0) return;
            // An edited tile is a custom tile, which only the full version has.
            if (!LicenseManager.Full) {
                MessageBox.Show(this, "Vlastní dlaždice jsou dostupné jen v plné verzi.", "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The editor works on a clone, so cancelling leaves the stored tile untouched. An
            // accepted result replaces it at the same index.
            using (TileEditor editor = new TileEditor(settings.Tiles[index].Clone())) {
                // Cancel returns before Changed is set.
                if (editor.ShowDialog(this) != DialogResult.OK) return;
                settings.Tiles[index] = editor.Result;
            }
            Changed = true;
            Fill(index);
        }

        private void Remove() {
            int index = list.SelectedIndex;
            if (index < 0) return;
            // No is the default button, so pressing Enter on the question never removes a tile.
            if (MessageBox.Show(this, "Opravdu odebrat dlaždici „" + settings.Tiles[index].Name + "“?", "KlidKlik", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            settings.Tiles.RemoveAt(index);
            Changed = true;
            // The selection lands on the tile that moved up into the freed slot. If the last tile
            // was removed, it lands on the new last tile.
            Fill(index);
        }
    }

    /// <summary>
    /// Edits a custom tile; null starts a new one. After OK, Result is a new TileItem; Cancel leaves
    /// it null.
    /// </summary>
    internal class TileEditor : Form {
        /// <summary>
        /// The combo box items are added in this order, so a combo index is an index into Kinds.
        /// </summary>
        private static readonly string[] Kinds = { "web", "app", "folder", "familycall", "photos", "documents", "help" };
        public TileItem Result { get; private set; }
        private readonly TextBox name;
        private readonly TextBox detail;
        private readonly TextBox target;
        private readonly ComboBox kind;
        private readonly Button browse;
        private readonly PictureBox preview;
        private string imageFile;

        public TileEditor(TileItem tile) {
            Text = tile == null ? "Nová dlaždice – KlidKlik" : "Upravit dlaždici – KlidKlik";
            ClientSize = new Size(700, 560);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = Theme.Background;
            Font = new Font("Segoe UI", 11F * Theme.TextScale);
            Label heading = Theme.Label("Vlastní dlaždice", 21, true);
            heading.SetBounds(26, 19, 650, 47);
            Controls.Add(heading);
            name = Field("Název", tile == null ? "" : tile.Name, 80, 640);
            detail = Field("Popis", tile == null ? "" : tile.Detail, 152, 640);
            Controls.Add(Caption("Druh", 224));
            kind = new ComboBox();
            kind.DropDownStyle = ComboBoxStyle.DropDownList;
            kind.Font = new Font("Segoe UI", 11F * Theme.TextScale);
            // Photos and documents share the folder label, so their own folder is named beside it.
            foreach (string key in Kinds) kind.Items.Add(new TileItem("", "", key, "").KindLabel + (key == "photos" ? " – obrázky" : key == "documents" ? " – dokumenty" : ""));
            // A kind not in Kinds gives IndexOf -1, and Math.Max turns that into index 0, "web".
            kind.SelectedIndex = Math.Max(0, Array.IndexOf(Kinds, tile == null ? "web" : tile.Kind));
            kind.SetBounds(28, 250, 640, 36);
            // The handler is attached only after the initial selection, because browse is still
            // null at that point. Browse stays enabled only for "app" and "folder".
            kind.SelectedIndexChanged += delegate { browse.Enabled = Kind == "app" || Kind == "folder"; };
            Controls.Add(kind);
            target = Field("Adresa, program nebo složka", tile == null ? "" : tile.Target, 296, 480);
            browse = Theme.Button("Procházet…", false, 150);
            browse.SetBounds(518, 320, 150, 40);
            // Sets the starting state by hand, since the handler missed the initial selection.
            browse.Enabled = Kind == "app" || Kind == "folder";
            browse.Click += delegate { Browse(); };
            Controls.Add(browse);
            Controls.Add(Caption("Obrázek dlaždice", 370));
            preview = new PictureBox { SizeMode = PictureBoxSizeMode.Zoom, BackColor = Theme.Surface, BorderStyle = BorderStyle.FixedSingle };
            preview.SetBounds(28, 398, 64, 64);
            Controls.Add(preview);
            Button choose = Theme.Button("Vybrat obrázek…", false, 190);
            choose.SetBounds(108, 406, 190, 48);
            choose.Click += delegate {
                using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Obrázky|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.ico" })
                    if (dialog.ShowDialog(this) == DialogResult.OK) ImportImage(dialog.FileName);
            };
            Controls.Add(choose);
            Button clear = Theme.Button("Bez obrázku", false, 160);
            clear.SetBounds(308, 406, 160, 48);
            // An empty file name means no picture. ShowImage clears the preview to match.
            clear.Click += delegate { ShowImage(""); };
            Controls.Add(clear);
            Button cancel = Theme.Button("Zrušit", false, 130);
            cancel.SetBounds(378, 490, 130, 50);
            // Result stays null on cancel.
            cancel.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
            Controls.Add(cancel);
            Button ok = Theme.Button("Uložit", true, 160);
            ok.SetBounds(518, 490, 160, 50);
            ok.Click += delegate { Accept(); };
            Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;
            ShowImage(tile == null ? "" : tile.ImageFile);
            // Disposes the image still shown when the form closes. ShowImage disposes each earlier
            // one.
            FormClosed += delegate { if (preview.Image != null) preview.Image.Dispose(); };
        }

        /// <summary>
        /// With no selection (-1), this reads as "web".
        /// </summary>
        private string Kind { get { return Kinds[Math.Max(0, kind.SelectedIndex)]; } }

        private static Label Caption(string text, int y) {
            Label caption = Theme.Label(text, 11F, true);
            caption.SetBounds(28, y, 640, 25);
            return caption;
        }

        private TextBox Field(string caption, string value, int y, int width) {
            Controls.Add(Caption(caption, y));
            TextBox entry = Theme.Entry(value);
            entry.SetBounds(28, y + 26, width, 36);
            Controls.Add(entry);
            return entry;
        }

        private void Browse() {
            if (Kind == "app") {
                using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Programy a zástupci|*.lnk;*.exe;*.url" })
                    if (dialog.ShowDialog(this) == DialogResult.OK) target.Text = dialog.FileName;
            } else {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                    if (dialog.ShowDialog(this) == DialogResult.OK) target.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Copies the picture into the icon store; a file it refuses keeps the previous picture.
        /// </summary>
        internal void ImportImage(string path) {
            try {
                // ShowImage runs only if Import returns, so a refused file keeps the previous
                // imageFile and preview.
                ShowImage(TileImageStore.Import(path));
            } catch (Exception error) {
                AppDiagnostics.Write("Obrázek dlaždice", error);
                // The message of an InvalidDataException is shown as is. Any other failure gets a
                // generic text, and the details go only to diagnostics.
                MessageBox.Show(this, error is InvalidDataException ? error.Message : "Obrázek nelze přečíst.", "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void ShowImage(string file) {
            // A null file is stored as an empty one, so imageFile is never null.
            imageFile = file ?? "";
            Image old = preview.Image;
            // The new image is set before the old one is disposed, so the PictureBox never holds a
            // disposed image.
            preview.Image = TileImageStore.Load(imageFile);
            if (old != null) old.Dispose();
        }

        private void Accept() {
            // Both values are trimmed, so a name of only spaces counts as empty.
            string title = name.Text.Trim(), address = target.Text.Trim();
            if (title.Length == 0) {
                MessageBox.Show(this, "Vyplňte název dlaždice.", "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Information);
                name.Focus();
                return;
            }
            // Only web tiles need an http address. Other kinds accept any target, even an empty
            // one.
            if (Kind == "web" && !Theme.IsHttp(address)) {
                MessageBox.Show(this, "Zadejte celou internetovou adresu, například https://www.seznam.cz/.", "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Information);
                target.Focus();
                return;
            }
            // Result is set only here, after both checks have passed.
            Result = new TileItem(title, detail.Text.Trim(), Kind, address) { ImageFile = imageFile };
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
