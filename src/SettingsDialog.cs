using System;
using System.Drawing;
using System.Windows.Forms;

namespace VelneNo {
    /// <summary>
    /// Edits the name, the display and the helper's settings. OK means the values are in settings
    /// and saved; Cancel changes nothing.
    /// </summary>
    internal class SettingsDialog : Form {
        private readonly AppSettings settings;

        public SettingsDialog(AppSettings settings) {
            this.settings = settings;
            Text = "Nastavení – KlidKlik";
            ClientSize = new Size(700, 590);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = Theme.Background;
            Font = new Font("Segoe UI", 11F * Theme.TextScale);
            Label heading = Theme.Label("Nastavení", 21, true);
            heading.SetBounds(26, 16, 640, 47);
            Controls.Add(heading);
            TextBox name = Field("Oslovení (např. Karle)", settings.DisplayName, 28, 70, 300);
            TextBox city = Field("Město pro počasí", settings.WeatherCity, 360, 70, 310);
            CheckBox formal = Check("Vykat (Vítejte…)", settings.FormalAddress, 28, 140);
            CheckBox large = Check("Velké písmo", settings.LargeText, 360, 140);
            CheckBox kiosk = Check("Celá obrazovka (kiosk)", settings.KioskMode, 28, 176);
            CheckBox startup = Check("Spouštět KlidKlik po přihlášení", StartupControl.Enabled(), 360, 176);
            TextBox call = Field("Odkaz na videohovor s rodinou (https://…)", settings.FamilyCallUrl, 28, 220, 642);
            TextBox person = Field("Pomocník", settings.SupportPerson, 28, 290, 300);
            TextBox phone = Field("Telefon pomocníka", settings.SupportPhone, 360, 290, 310);
            // The field always starts empty and the stored hash is never shown. The caption tells
            // whether a PIN already exists.
            TextBox pin = Field(string.IsNullOrEmpty(settings.HelperPinHash) ? "PIN pomocníka (4–8 číslic)" : "Nový PIN (jinak beze změny)", "", 28, 360, 300);
            pin.PasswordChar = '●';
            // The 8-character limit matches the 4–8 digit rule. HelperPin.Hash checks the rest.
            pin.MaxLength = 8;
            CheckBox removePin = Check("Odebrat PIN", false, 360, 388);
            // Removal can be chosen only when a PIN exists.
            removePin.Enabled = !string.IsNullOrEmpty(settings.HelperPinHash);
            Label note = Theme.Label("PIN chrání správu dlaždic a nastavení před omylem.", 10.5F, false, Theme.Muted);
            note.SetBounds(28, 436, 640, 30);
            Controls.Add(note);
            Button cancel = Theme.Button("Zrušit", false, 140);
            cancel.SetBounds(360, 510, 140, 52);
            cancel.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
            Controls.Add(cancel);
            Button save = Theme.Button("Uložit", true, 160);
            save.SetBounds(510, 510, 160, 52);
            Controls.Add(save);
            AcceptButton = save;
            CancelButton = cancel;
            save.Click += delegate {
                // Starting from the stored salt and hash means an empty PIN field keeps the
                // current PIN.
                string salt = settings.HelperPinSalt, hash = settings.HelperPinHash;
                // Removal wins over a newly typed PIN.
                if (removePin.Checked) {
                    salt = "";
                    hash = "";
                } else if (pin.Text.Length > 0) {
                    // An invalid PIN throws ArgumentException. The dialog then stays open with
                    // nothing stored.
                    try { HelperPin.Hash(pin.Text, out salt, out hash); }
                    catch (ArgumentException error) {
                        MessageBox.Show(this, error.Message, "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        pin.Focus();
                        return;
                    }
                }
                // Store runs only after the PIN is accepted, so a refused PIN leaves settings
                // untouched.
                Action undo = Store(name.Text.Trim(), formal.Checked, large.Checked, kiosk.Checked, city.Text.Trim(), call.Text.Trim(), person.Text.Trim(), phone.Text.Trim(), salt, hash);
                try {
                    settings.Save();
                } catch (Exception error) {
                    // What is in memory goes back to what is on disk, so a later save does not
                    // write values the helper did not get to keep.
                    undo();
                    AppDiagnostics.Write("Uložení nastavení", error);
                    MessageBox.Show(this, "Nastavení nelze uložit: " + error.Message, "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                try {
                    // Startup is changed only after the save has succeeded, and only when it
                    // differs. If it fails here, the dialog still closes with OK, because the
                    // settings are already saved.
                    if (startup.Checked != StartupControl.Enabled()) StartupControl.SetEnabled(startup.Checked);
                } catch (Exception error) {
                    AppDiagnostics.Write("Spouštění po přihlášení", error);
                    MessageBox.Show(this, "Spouštění po přihlášení nelze změnit: " + error.Message, "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                DialogResult = DialogResult.OK;
                Close();
            };
            // Focus is set once the form is shown, so typing starts in the name field.
            Shown += delegate { name.Focus(); };
        }

        /// <summary>
        /// Writes the values into settings; the returned action puts back the values it replaced.
        /// </summary>
        private Action Store(string name, bool formal, bool large, bool kiosk, string city, string call, string person, string phone, string salt, string hash) {
            // The old values are captured before any are overwritten, so undo restores every field
            // as it was.
            string oldName = settings.DisplayName, oldCity = settings.WeatherCity, oldCall = settings.FamilyCallUrl, oldPerson = settings.SupportPerson,
                oldPhone = settings.SupportPhone, oldSalt = settings.HelperPinSalt, oldHash = settings.HelperPinHash;
            bool oldFormal = settings.FormalAddress, oldLarge = settings.LargeText, oldKiosk = settings.KioskMode;
            settings.DisplayName = name; settings.FormalAddress = formal; settings.LargeText = large; settings.KioskMode = kiosk; settings.WeatherCity = city;
            settings.FamilyCallUrl = call; settings.SupportPerson = person; settings.SupportPhone = phone; settings.HelperPinSalt = salt; settings.HelperPinHash = hash;
            // Undo calls Store with the old values. The action that call returns is not used.
            return delegate { Store(oldName, oldFormal, oldLarge, oldKiosk, oldCity, oldCall, oldPerson, oldPhone, oldSalt, oldHash); };
        }

        private TextBox Field(string caption, string value, int x, int y, int width) {
            Label label = Theme.Label(caption, 11F, true);
            label.SetBounds(x, y, width, 25);
            Controls.Add(label);
            TextBox entry = Theme.Entry(value);
            entry.SetBounds(x, y + 26, width, 36);
            Controls.Add(entry);
            return entry;
        }

        private CheckBox Check(string text, bool value, int x, int y) {
            CheckBox box = new CheckBox { Text = text, Checked = value, Font = new Font("Segoe UI", 11.5F * Theme.TextScale), ForeColor = Theme.Text, AutoSize = false };
            box.SetBounds(x, y, 320, 32);
            Controls.Add(box);
            return box;
        }
    }
}
