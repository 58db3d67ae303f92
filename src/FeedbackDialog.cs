/*
 * Two support paths live here: a confirm-then-launch step for remote help, and a feedback form
 * whose text is sent to a web service in the background. The form checks its input on the UI
 * thread, disables its send button, then runs FeedbackClient.Deliver on a pool thread. The outcome
 * comes back to the window through BeginInvoke. On success the form closes; on failure it stays
 * open with the typed text intact.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace VelneNo {
    internal static class SupportActions {
        public const string Email = "app@velnera.eu";
        public const string SplashtopUrl = "https://my.splashtop.eu/sos/packages/download/YOUR_SOS_PACKAGE_ID";

        /// <summary>
        /// A file named SplashtopSOS.exe in the application's base directory decides two things:
        /// the wording of the prompt, and whether that file or the download URL is launched.
        /// </summary>
        public static void OpenSplashtop(IWin32Window owner) {
            string local = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SplashtopSOS.exe");
            bool portable = System.IO.File.Exists(local);
            string intro = portable
                ? "Spustíme připravenou aplikaci Splashtop SOS. Není potřeba nic stahovat.\n\n"
                : "Otevřeme stránku IT Active pro stažení Splashtop SOS.\n\n";
            // The default button is Button2 (No), so pressing Enter dismisses the prompt without
            // launching anything.
            DialogResult answer = MessageBox.Show(owner, intro + "1. Po spuštění SOS se zobrazí jednorázový kód.\n2. Kód sdělte pouze technikovi, kterého jste sami kontaktovali.\n3. Ukončením SOS vzdálenou pomoc vypnete.\n\n" + (portable ? "Chcete spustit vzdálenou pomoc?" : "Chcete pokračovat ke stažení?"), "KlidKlik – vzdálená pomoc", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2);
            if (answer != DialogResult.Yes) {
                return;
            }
            try {
                // UseShellExecute = true lets one call start either a local executable or a URL in
                // the default browser. A launch error is caught below and shown to the user
                // instead of reaching the caller.
                if (portable)
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(local) { UseShellExecute = true });
                else
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(SplashtopUrl) { UseShellExecute = true });
            } catch (Exception error) {
                MessageBox.Show(owner, "Vzdálenou pomoc se nepodařilo spustit: " + error.Message, "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }

    /// <summary>
    /// The controls Send reads or updates after construction are kept as fields; labels and the
    /// cancel button are locals.
    /// </summary>
    internal class FeedbackDialog : Form {
        private readonly ComboBox type;
        private readonly TextBox message;
        private readonly TextBox replyTo;
        private readonly Button send;
        private readonly Label note;
        public FeedbackDialog() {
            Text = "Napsat autorovi – KlidKlik";
            ClientSize = new Size(680, 600);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = Theme.Background;
            Font = new Font("Segoe UI", 12F * Theme.TextScale);
            Label title = Theme.Label("Napsat autorovi", 22, true);
            title.SetBounds(27, 20, 620, 48);
            Controls.Add(title);
            Label help = Theme.Label("Nahlaste chybu, navrhněte vylepšení nebo nám napište dotaz.", 11.5F, false, Theme.Muted);
            help.SetBounds(30, 70, 620, 46);
            Controls.Add(help);
            Label typeLabel = Theme.Label("Druh zprávy", 11.4F, true);
            typeLabel.SetBounds(30, 121, 620, 27);
            Controls.Add(typeLabel);
            // DropDownList forbids free text, and SelectedIndex = 0 means SelectedItem is already
            // set when Send calls ToString on it.
            type = new ComboBox();
            type.DropDownStyle = ComboBoxStyle.DropDownList;
            type.Font = new Font("Segoe UI", 12F * Theme.TextScale);
            type.Items.AddRange(new object[] { "Nahlásit chybu", "Navrhnout zlepšení", "Jiný dotaz" });
            type.SelectedIndex = 0;
            type.SetBounds(30, 149, 620, 36);
            Controls.Add(type);
            Label messageLabel = Theme.Label("Vaše zpráva", 11.4F, true);
            messageLabel.SetBounds(30, 198, 620, 29);
            Controls.Add(messageLabel);
            message = new TextBox();
            message.Multiline = true;
            message.ScrollBars = ScrollBars.Vertical;
            message.MaxLength = 1500;
            message.Font = new Font("Segoe UI", 12F * Theme.TextScale);
            message.SetBounds(30, 230, 620, 158);
            Controls.Add(message);
            Label replyLabel = Theme.Label("Váš e-mail (nepovinné, pokud chcete odpověď)", 11F, true);
            replyLabel.SetBounds(30, 399, 620, 28);
            Controls.Add(replyLabel);
            replyTo = Theme.Entry("");
            replyTo.MaxLength = 200;
            replyTo.SetBounds(30, 429, 620, 39);
            Controls.Add(replyTo);
            note = Theme.Label("Zprávu odešleme přímo autorovi. E-mailový program nepotřebujete.", 10F, false, Theme.Muted);
            note.SetBounds(30, 480, 620, 37);
            Controls.Add(note);
            Button cancel = Theme.Button("Zrušit", false, 148);
            cancel.SetBounds(326, 535, 148, 48);
            cancel.Click += delegate { Close(); };
            Controls.Add(cancel);
            send = Theme.Button("Odeslat zprávu", true, 176);
            send.SetBounds(483, 535, 173, 48);
            send.Click += Send;
            Controls.Add(send);
            // message keeps the default AcceptsReturn of false, so Enter pressed inside it
            // activates send instead of inserting a line break.
            AcceptButton = send;
            CancelButton = cancel;
        }
        /// <summary>
        /// Send needs the trimmed message to be at least 8 characters: "  ahoj  " trims to 4 and is
        /// rejected with focus returned to the box.
        /// </summary>
        private void Send(object sender, EventArgs e) {
            string content = message.Text.Trim();
            if (content.Length < 8) {
                MessageBox.Show(this, "Napište prosím alespoň osm znaků.", "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Information);
                message.Focus();
                return;
            }
            string email = replyTo.Text.Trim();
            if (email.Length > 0) {
                try {
                    if (!new MailAddress(email).Address.Equals(email, StringComparison.OrdinalIgnoreCase)) throw new Exception();
                } catch {
                    MessageBox.Show(this, "E-mail pro odpověď není platný.", "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    replyTo.Focus();
                    return;
                }
            }
            // Disabling send first stops a second click or Enter from starting a parallel
            // delivery. Only the failure path enables it again, because success closes the form.
            send.Enabled = false;
            note.Text = "Odesílám zprávu...";
            // kind is read here on the UI thread; the task below reaches controls only through
            // BeginInvoke.
            string kind = type.SelectedItem.ToString();
            Task.Run(delegate {
                try {
                    FeedbackClient.Deliver(kind, content, email);
                    // The user may close the form while the request runs (each timeout is 20 s).
                    // This check skips BeginInvoke on a window that no longer exists.
                    if (!IsDisposed && IsHandleCreated) {
                        BeginInvoke((MethodInvoker)delegate {
                            MessageBox.Show(this, "Děkujeme! Server převzal zprávu a předal ji e-mailové službě.\nV případě uvedení e-mailu vám můžeme odpovědět.", "KlidKlik – zpráva přijata", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            Close();
                        });
                    }
                } catch (Exception error) {
                    // The error text is copied to a local before marshalling, and message.Text is
                    // left untouched so the user can retry.
                    AppDiagnostics.Write("Přímé odeslání zprávy", error);
                    string failureDescription = error.Message;
                    if (!IsDisposed && IsHandleCreated) {
                        BeginInvoke((MethodInvoker)delegate {
                            send.Enabled = true;
                            note.Text = "Nepodařilo se odeslat. Text zůstal uložený ve formuláři.";
                            MessageBox.Show(this, "Zpráva NEBYLA odeslána. Text ve formuláři zůstal zachovaný.\n\n" + failureDescription + "\n\nSprávce může zkontrolovat /health a nastavení SMTP na serveru.", "KlidKlik – nelze odeslat", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        });
                    }
                }
            });
        }
    }

    /// <summary>
    /// Posts a message to the licence service, which hands it to its mail service. Returns on a
    /// 2xx answer; anything else throws with text that the dialog shows as it is.
    /// </summary>
    internal static class FeedbackClient {
        /// <summary>
        /// JavaScriptSerializer takes the JSON field names kind, message, email and version from
        /// the anonymous type's property names. A blank reply address arrives as an empty string.
        /// </summary>
        public static void Deliver(string kind, string message, string email) {
            byte[] body = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(new { kind = kind, message = message, email = email, version = AppVersion.Display }));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(OnlineLicensing.Endpoint + "/api/feedback");
            request.Method = "POST";
            // Timeout bounds GetRequestStream and GetResponse; ReadWriteTimeout bounds writing the
            // body. Both are 20 s.
            request.Timeout = 20000;
            request.ReadWriteTimeout = 20000;
            request.ContentType = "application/json; charset=utf-8";
            // ContentLength is the UTF-8 byte count, not the character count: "čas" is 3
            // characters but 4 bytes.
            request.ContentLength = body.Length;
            try {
                using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                    // This range check covers statuses that GetResponse returns without throwing a
                    // WebException.
                    int code = (int)response.StatusCode;
                    if (code < 200 || code > 299) throw new InvalidOperationException("Server zprávu nepřijal (kód " + code + ").");
                }
            } catch (WebException error) {
                // A WebException that carries an HTTP response, such as a 4xx or 5xx status,
                // becomes the status-code message. Without a response (no connection or a
                // timeout), `as` yields null and control falls to the "not responding" message.
                // The InvalidOperationException from the status check is not a WebException, so it
                // passes through unchanged.
                using (HttpWebResponse refused = error.Response as HttpWebResponse) {
                    if (refused != null) throw new InvalidOperationException("Server zprávu nepřijal (kód " + (int)refused.StatusCode + ").", error);
                }
                throw new InvalidOperationException("Server pro zprávy nyní neodpovídá. Zkontrolujte internet nebo to zkuste později.", error);
            }
        }
    }
}
