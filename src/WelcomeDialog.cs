/*
 * Modal dialog that asks for a form of address and passes it to the caller through DisplayName and
 * DialogResult. Continue, also reached with Enter, accepts only a name that is not blank after
 * trimming; otherwise it shows a message and refocuses the text box. Skip, also reached with Esc,
 * clears the entry and closes with Ignore.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VelneNo;

internal class WelcomeDialog : Form
{
    private readonly TextBox entry;
    /// <summary>
    /// Trims whitespace, then commas, periods and spaces at either end: "  Karle, " becomes "Karle"
    /// and "..." becomes empty.
    /// </summary>
    public string DisplayName => entry.Text.Trim().Trim(',', '.', ' ');
    public WelcomeDialog()
    {
        Text = "Vítejte v KlidKlik"; ClientSize = new Size(660, 465); FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false; StartPosition = FormStartPosition.CenterParent; AutoScaleMode = AutoScaleMode.Dpi; BackColor = Color.White;
        Font = new Font("Segoe UI", 12f * Theme.TextScale);
        var header = new GradientPanel(); header.Dock = DockStyle.Top; header.Height = 103; Controls.Add(header);
        var logo = new PrimaLogo(); logo.SetBounds(24, 18, 66, 66); header.Controls.Add(logo);
        var title = Theme.Label("KLIDKLIK", 25f, true, Color.White); title.BackColor = Color.Transparent; title.SetBounds(106, 25, 420, 52); header.Controls.Add(title);
        var prompt = Theme.Label("Jak vám máme říkat?", 23f, true); prompt.SetBounds(40, 136, 590, 52); Controls.Add(prompt);
        var hint = Theme.Label("Vaše oslovení použijeme v přátelském pozdravu.", 12.3f, false, Theme.Muted); hint.SetBounds(43, 201, 570, 34); Controls.Add(hint);
        var sub = Theme.Label("Napište například: Karle, Jardo nebo Marie", 11.4f, false, Theme.Muted); sub.SetBounds(43, 242, 570, 30); Controls.Add(sub);
        // Input is limited to 40 characters.
        entry = Theme.Entry(""); entry.MaxLength = 40; entry.Font = new Font("Segoe UI", 18f * Theme.TextScale); entry.SetBounds(43, 282, 571, 46); Controls.Add(entry);
        var skip = Theme.Button("Teď ne", false, 177); skip.SetBounds(245, 377, 170, 55); Controls.Add(skip);
        // Clearing the entry makes DisplayName empty after a skip; Ignore lets the caller tell
        // skipping apart from OK or from closing the window.
        skip.Click += (_, _) => { entry.Text = ""; DialogResult = DialogResult.Ignore; Close(); };
        var next = Theme.Button("Pokračovat", true, 191); next.SetBounds(423, 377, 191, 55); Controls.Add(next);
        next.Click += (_, _) =>
        {
            if (string.IsNullOrWhiteSpace(DisplayName))
            {
                // A failed check keeps the dialog open.
                MessageBox.Show(this, "Napište své oslovení, nebo zvolte Teď ne.", "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Information);
                entry.Focus();
            }
            else
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        };
        // Enter goes through the same check as a click, and Esc clicks skip, whose handler closes
        // with Ignore.
        AcceptButton = next;
        CancelButton = skip;
        // Focus is set once the form is shown, so typing can start at once.
        Shown += (_, _) => entry.Focus();
    }
}
