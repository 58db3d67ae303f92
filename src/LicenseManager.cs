/*
 * Manages an online licence: a device identifier and a signed receipt from a licence web service
 * are kept in the per-user data directory, with the receipt encrypted by Windows DPAPI.
 * OnlineLicensing talks to the service in JSON over HTTPS and checks each receipt's RSA signature
 * and device binding. It sets the shared Active flag either at startup through Initialize or after
 * a purchase or redemption through ActivateFromResponse. PurchaseDialog creates an order, opens
 * checkout and polls until the order is paid. OnlineRedeemDialog trades an e-mail and serial code
 * for a receipt, and ActivationDialog tries LicenseManager offline before falling back to it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Xml.Linq;

namespace VelneNo
{
    /// <summary>
    /// active is set only by Initialize and ActivateFromResponse, and is read through Active; no
    /// locking guards it.
    /// </summary>
    internal static class OnlineLicensing
    {
        /// <summary>
        /// Verify parses this XML on every call and checks receipt signatures against the key it
        /// holds.
        /// </summary>
        private const string PublicKeyXml = "<RSAKeyValue><Modulus>p1cs1NpJSGkY6wZVC5r8UvICwJ81ZPpOdAR+KE0aH3dRgqNlO+kGXbS1YlddBn7EjJe72PRBesKnjIQspfMRlyso0VfEcwXpS96kUDiHpCgWIQNiA7+s5/maJqpjCF5XM4D03KlhAWUjwKSQD4dRtKbBL7xA2NuGpJBLhmjA54oEvRblQuBKojKS8Ie58A33tUsCtMp3yuRuCOzcJSq91cOIyXMyfGhf1ulSrIt2qpQJD1rgzsVHHZZw0m0hTjtc/edUqASzW/WlncJSpArcnw5jqe/B7xpF4ytmF8yR8HtBYVABhGOwBizVZHGNbkOnaLr1kMD+snqHVlspBwdFMUAuwHnNwr+NHvaD7E8+4PbrUSm9aUW8XncbIncbYoei1eHw5444zasAkt+yzc9GBgTXDiaKufRRvxD2a2RPsOMnsN+bBrqVaUq3HPYUBRquRn7ZvNDvR+H0/N4TXZC6fFD1C1jIMA6rZTLotRgrk9IiPTvbpIMewwiUc4COSuDN</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// Passed as the optional entropy to ProtectedData, so a receipt file can be unprotected
        /// only with these same bytes as well as by the same Windows user.
        /// </summary>
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("VelneNo-OnlineLicense-v1");
        /// <summary>
        /// Default service base address, used unless a valid override file exists (see Endpoint).
        /// </summary>
        private static string endpoint = "https://license.example";
        private static bool active;

        public static bool Active { get { return active; } }
        private static string PathForReceipt { get { return Path.Combine(AppSettings.DataDir, "online-licence.bin"); } }
        private static string PathForDevice { get { return Path.Combine(AppSettings.DataDir, "device.id"); } }

        /// <summary>
        /// The override file is read on every access. Its text is trimmed of whitespace and
        /// trailing slashes, so Request can append paths that begin with '/' without doubling the
        /// slash. It is accepted only as an absolute https URL; http or unparseable text falls back
        /// to the default.
        /// </summary>
        public static string Endpoint
        {
            get
            {
                string custom = Path.Combine(AppSettings.DataDir, "license-api-url.txt");
                if (File.Exists(custom))
                {
                    string url = File.ReadAllText(custom).Trim().TrimEnd('/');
                    Uri parsed;
                    if (Uri.TryCreate(url, UriKind.Absolute, out parsed) && parsed.Scheme == Uri.UriSchemeHttps) return url;
                }
                return endpoint;
            }
        }

        /// <summary>
        /// A stored GUID is returned in Guid's default lowercase hyphenated form, whatever casing
        /// or braces it was stored with. If the file is missing or does not parse, a new GUID
        /// overwrites it, and receipts bound to the old id then fail Verify. Every access touches
        /// the disk and may create the data directory.
        /// </summary>
        public static string DeviceId
        {
            get
            {
                Directory.CreateDirectory(AppSettings.DataDir);
                if (File.Exists(PathForDevice))
                {
                    string value = File.ReadAllText(PathForDevice).Trim();
                    Guid parsed;
                    if (Guid.TryParse(value, out parsed)) return parsed.ToString();
                }
                string created = Guid.NewGuid().ToString();
                File.WriteAllText(PathForDevice, created, Encoding.UTF8);
                return created;
            }
        }

        /// <summary>
        /// JavaScriptSerializer yields a Dictionary&lt;string, object&gt; for a JSON object, so an
        /// array, a string or null here throws InvalidDataException.
        /// </summary>
        private static Dictionary<string, object> AsObject(object o)
        {
            Dictionary<string, object> d = o as Dictionary<string, object>;
            if (d == null) throw new InvalidDataException("Odpověď licenční služby není platná.");
            return d;
        }

        /// <summary>
        /// A missing or null member becomes an empty string instead of throwing, and
        /// Convert.ToString renders numbers and booleans as text.
        /// </summary>
        private static string Field(Dictionary<string, object> obj, string name)
        {
            return obj.ContainsKey(name) && obj[name] != null ? Convert.ToString(obj[name]) : "";
        }

        /// <summary>
        /// A receipt passes only if payload and signature are valid Base64 and the payload text
        /// splits on '|' into exactly four parts. The first part must be "PPC1" and the last must
        /// equal this device's id, ignoring case. The signature must then verify against
        /// PublicKeyXml over the SHA-256 hash of the raw payload bytes. Any exception, such as bad
        /// Base64, yields false.
        /// </summary>
        private static bool Verify(Dictionary<string, object> receipt)
        {
            try
            {
                byte[] payload = Convert.FromBase64String(Field(receipt, "payload"));
                byte[] signature = Convert.FromBase64String(Field(receipt, "signature"));
                string[] parts = Encoding.UTF8.GetString(payload).Split('|');
                // An empty or absent payload decodes to no bytes and splits into one part, so it
                // fails here before any cryptography runs.
                if (parts.Length != 4 || parts[0] != "PPC1" || !string.Equals(parts[3], DeviceId, StringComparison.OrdinalIgnoreCase)) return false;
                XElement xml = XElement.Parse(PublicKeyXml);
                RSAParameters p = new RSAParameters();
                p.Modulus = Convert.FromBase64String(xml.Element("Modulus").Value);
                p.Exponent = Convert.FromBase64String(xml.Element("Exponent").Value);
                // PersistKeyInCsp = false below means the imported public key is used only for
                // this check and is not kept in a key container.
                CspParameters csp = new CspParameters(0x18);
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(csp))
                {
                    rsa.PersistKeyInCsp = false;
                    rsa.ImportParameters(p);
                    // VerifyHash on RSACryptoServiceProvider checks a PKCS#1 v1.5 signature, and
                    // the OID makes SHA-256 the required hash algorithm.
                    using (SHA256 sha = SHA256.Create()) return rsa.VerifyHash(sha.ComputeHash(payload), CryptoConfig.MapNameToOID("SHA256"), signature);
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Starts from inactive, so any failure leaves the licence off, and returns quietly when no
        /// receipt file exists. Otherwise the file is DPAPI-decrypted for the current user with
        /// Salt, parsed as a JSON object and verified again. A file from another user or device, or
        /// an edited one, therefore ends inactive, and the error goes to the diagnostics log.
        /// </summary>
        public static void Initialize()
        {
            active = false;
            try
            {
                if (!File.Exists(PathForReceipt)) return;
                byte[] protectedBytes = File.ReadAllBytes(PathForReceipt);
                byte[] receiptBytes = ProtectedData.Unprotect(protectedBytes, Salt, DataProtectionScope.CurrentUser);
                JavaScriptSerializer json = new JavaScriptSerializer();
                Dictionary<string, object> receipt = AsObject(json.DeserializeObject(Encoding.UTF8.GetString(receiptBytes)));
                active = Verify(receipt);
            }
            catch (Exception exc)
            {
                AppDiagnostics.Write("Online licence", exc);
            }
        }

        /// <summary>
        /// Sends one JSON request to Endpoint + relative and returns the response as a JSON object.
        /// A body is written only for POST, so a POST with a null body goes out with length zero.
        /// The token travels in X-Order-Token only when it is non-empty, and both timeouts are
        /// 20000 ms. A WebException from GetResponse, which includes HTTP error statuses, becomes
        /// an InvalidOperationException carrying a user-facing message.
        /// </summary>
        private static Dictionary<string, object> Request(string relative, string method, object body, string token)
        {
            string payload = body == null ? "" : new JavaScriptSerializer().Serialize(body);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Endpoint + relative);
            request.Method = method;
            request.Timeout = 20000;
            request.ReadWriteTimeout = 20000;
            request.Accept = "application/json";
            if (!string.IsNullOrEmpty(token)) request.Headers.Add("X-Order-Token", token);
            if (method == "POST")
            {
                byte[] bytes = Encoding.UTF8.GetBytes(payload);
                request.ContentType = "application/json; charset=utf-8";
                request.ContentLength = bytes.Length;
                using (Stream s = request.GetRequestStream()) s.Write(bytes, 0, bytes.Length);
            }
            try
            {
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return AsObject(new JavaScriptSerializer().DeserializeObject(reader.ReadToEnd()));
                }
            }
            catch (WebException exc)
            {
                throw new InvalidOperationException("Licenční služba nyní neodpovídá. Zkontrolujte internet nebo to zkuste později.", exc);
            }
        }

        /// <summary>
        /// Starts an order for the e-mail on this device; PurchaseDialog reads order_id,
        /// order_token and checkout_url from the reply.
        /// </summary>
        public static Dictionary<string, object> CreateOrder(string email)
        {
            return Request("/api/orders", "POST", new { email = email, device_id = DeviceId }, "");
        }

        /// <summary>
        /// Without force this is a plain GET; with force it is a POST with an empty body to the
        /// /refresh sub-path. The id is URL-escaped so it stays a single path segment, and the
        /// token is sent as the order header.
        /// </summary>
        public static Dictionary<string, object> GetOrder(string id, string token, bool force)
        {
            return Request("/api/orders/" + Uri.EscapeDataString(id) + (force ? "/refresh" : ""), force ? "POST" : "GET", null, token);
        }

        /// <summary>
        /// Trades a purchase e-mail and serial code for a response whose receipt
        /// ActivateFromResponse then checks and stores.
        /// </summary>
        public static Dictionary<string, object> Redeem(string email, string code)
        {
            return Request("/api/licenses/redeem", "POST", new { email = email, code = code, device_id = DeviceId }, "");
        }

        /// <summary>
        /// Needs a receipt object in result; a missing key throws KeyNotFoundException. The receipt
        /// is stored only after Verify passes, so a failed check returns false and leaves the saved
        /// file and active unchanged. What is stored is the receipt serialized again to JSON and
        /// DPAPI-encrypted with Salt, the same form Initialize reads back.
        /// </summary>
        public static bool ActivateFromResponse(Dictionary<string, object> result)
        {
            Dictionary<string, object> receipt = AsObject(result["receipt"]);
            if (!Verify(receipt)) return false;
            JavaScriptSerializer json = new JavaScriptSerializer();
            string receiptJson = json.Serialize(receipt);
            byte[] encrypted = ProtectedData.Protect(Encoding.UTF8.GetBytes(receiptJson), Salt, DataProtectionScope.CurrentUser);
            // Writing to a .tmp file first and then copying it over means a failed write leaves
            // any existing receipt intact.
            string tempPath = PathForReceipt + ".tmp";
            File.WriteAllBytes(tempPath, encrypted);
            File.Copy(tempPath, PathForReceipt, true);
            File.Delete(tempPath);
            active = true;
            return true;
        }
    }

    /// <summary>
    /// StartPurchase creates an order and opens checkout, and Check then polls until the order
    /// reports PAID with a receipt. Check runs only once orderId and token are set, and
    /// ActivatedLicense tells the caller that a receipt was stored.
    /// </summary>
    internal sealed class PurchaseDialog : Form
    {
        private readonly TextBox email;
        private readonly Label state;
        private readonly Button buy;
        private readonly Button verify;
        private string orderId;
        private string token;
        /// <summary>
        /// Windows Forms timer, so Tick runs on the UI thread; it polls every 17000 ms without
        /// refresh, while the Verify button forces a refresh.
        /// </summary>
        private readonly Timer checkTimer;
        /// <summary>
        /// Set while a check is in flight so timer ticks and button clicks do not overlap; it is
        /// read and written only on the UI thread.
        /// </summary>
        private bool busy;
        public bool ActivatedLicense { get; private set; }

        public PurchaseDialog()
        {
            Text = "Zakoupit KlidKlik – 590 Kč";
            ClientSize = new Size(635, 390);
            MinimumSize = new Size(550, 390);
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Theme.Background;
            AutoScaleMode = AutoScaleMode.Dpi;
            Font = new Font("Segoe UI", 11F * Theme.TextScale);
            Controls.Add(Place(Theme.Label("KlidKlik bez omezení", 23F, true), 25, 22, 570, 48));
            Controls.Add(Place(Theme.Label("Jednorázově 590 Kč. Bez předplatného.", 12F), 27, 74, 566, 33));
            Controls.Add(Place(Theme.Label("E-mail, na který vám doručíme licenci:", 11F, true), 27, 125, 568, 30));
            email = Theme.Entry("");
            email.SetBounds(27, 162, 570, 39);
            Controls.Add(email);
            state = Theme.Label("Platba proběhne bezpečně na stránce Barionu (karta nebo QR Platba).", 10.3F, false, Theme.Muted);
            state.SetBounds(27, 218, 570, 74);
            Controls.Add(state);
            buy = Theme.Button("Zaplatit 590 Kč", true, 228);
            buy.SetBounds(27, 307, 224, 53);
            verify = Theme.Button("Ověřit platbu", false, 170);
            verify.SetBounds(265, 307, 170, 53);
            // Stays disabled until an order exists, because Check does nothing without an orderId.
            verify.Enabled = false;
            Button close = Theme.Button("Zavřít", false, 142);
            close.SetBounds(449, 307, 142, 53);
            Controls.Add(buy); Controls.Add(verify); Controls.Add(close);
            buy.Click += delegate { StartPurchase(); };
            verify.Click += delegate { Check(true); };
            close.Click += delegate { Close(); };
            checkTimer = new Timer();
            checkTimer.Interval = 17000;
            checkTimer.Tick += delegate { Check(false); };
            // Stops polling when the window closes so no further ticks reach a closed form.
            FormClosed += delegate { checkTimer.Stop(); checkTimer.Dispose(); };
        }

        /// <summary>
        /// The trimmed text is accepted only if MailAddress parses it and its Address equals the
        /// whole input, ignoring case. This rejects forms such as a display name with the address
        /// in angle brackets.
        /// </summary>
        private void StartPurchase()
        {
            string value = email.Text.Trim();
            try
            {
                System.Net.Mail.MailAddress parsed = new System.Net.Mail.MailAddress(value);
                if (!parsed.Address.Equals(value, StringComparison.OrdinalIgnoreCase)) throw new Exception();
            }
            catch
            {
                MessageBox.Show(this, "Zadejte platnou e-mailovou adresu.", "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The buy button is re-enabled only if order creation fails, so a successful order
            // cannot be followed by a second one from this dialog.
            buy.Enabled = false;
            state.Text = "Připravuji zabezpečenou platbu…";
            Task.Run(delegate
            {
                try
                {
                    Dictionary<string, object> order = OnlineLicensing.CreateOrder(value);
                    SafeUI(delegate
                    {
                        orderId = Convert.ToString(order["order_id"]);
                        token = Convert.ToString(order["order_token"]);
                        verify.Enabled = true;
                        state.Text = "Platba se otevře v internetovém prohlížeči. Po zaplacení se vraťte sem.";
                        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Convert.ToString(order["checkout_url"])) { UseShellExecute = true }); }
                        catch (Exception exc) { state.Text = "Nelze otevřít prohlížeč: " + exc.Message; }
                        // Polling starts even when the browser launch failed, so Check still runs
                        // afterwards.
                        checkTimer.Start();
                    });
                }
                catch (Exception exc) { SafeUI(delegate { buy.Enabled = true; state.Text = exc.Message; }); }
            });
        }

        /// <summary>
        /// refresh chooses GetOrder's forced POST path, and the call returns at once while a check
        /// is running or before any order exists. Both result callbacks restore busy and the Verify
        /// button before handling the outcome. A receipt that fails Verify leaves the dialog open
        /// with a support message. Any other status just asks the user to retry while polling goes
        /// on.
        /// </summary>
        private void Check(bool refresh)
        {
            if (busy || string.IsNullOrEmpty(orderId)) return;
            busy = true;
            verify.Enabled = false;
            Task.Run(delegate
            {
                try
                {
                    Dictionary<string, object> result = OnlineLicensing.GetOrder(orderId, token, refresh);
                    SafeUI(delegate
                    {
                        busy = false;
                        verify.Enabled = true;
                        if (Convert.ToString(result["status"]) == "PAID" && result.ContainsKey("receipt"))
                        {
                            if (OnlineLicensing.ActivateFromResponse(result))
                            {
                                ActivatedLicense = true;
                                checkTimer.Stop();
                                // Setting DialogResult before Close makes ShowDialog return OK to
                                // the caller.
                                DialogResult = DialogResult.OK;
                                Close();
                            }
                            else state.Text = "Platba potvrzena, ale licenční potvrzení nelze ověřit. Kontaktujte podporu.";
                        }
                        else state.Text = "Platba ještě není potvrzena. Po dokončení platby klikněte znovu na Ověřit platbu.";
                    });
                }
                catch (Exception exc) { SafeUI(delegate { busy = false; verify.Enabled = true; state.Text = exc.Message; }); }
            });
        }

        /// <summary>
        /// Marshals a callback from a background task onto the UI thread, dropping it if the form
        /// is disposed or has no handle yet. Disposal is checked again when the queued call runs,
        /// since the form may close in between. The InvalidOperationException that BeginInvoke
        /// throws if the handle disappears first is ignored.
        /// </summary>
        private void SafeUI(Action action)
        {
            if (IsDisposed || !IsHandleCreated) return;
            try { BeginInvoke(new Action(delegate { if (!IsDisposed) action(); })); }
            catch (InvalidOperationException) { }
        }

        /// <summary>
        /// Sets the bounds and returns the same control so it can be added inline.
        /// </summary>
        private static T Place<T>(T c, int x, int y, int w, int h) where T : Control { c.SetBounds(x, y, w, h); return c; }
    }

    /// <summary>
    /// Collects the purchase e-mail and serial code and redeems them with the service on a
    /// background task, then stores the returned receipt. initialCode pre-fills the code box, and
    /// ActivatedLicense with DialogResult.OK reports success.
    /// </summary>
    internal sealed class OnlineRedeemDialog : Form
    {
        public bool ActivatedLicense { get; private set; }

        public OnlineRedeemDialog(string initialCode)
        {
            Text = "Online aktivace licence KlidKlik";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(580, 320);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = Theme.Background;
            Controls.Add(Place(Theme.Label("Aktivovat zakoupenou licenci", 20F, true), 20, 20, 540, 50));
            Controls.Add(Place(Theme.Label("E-mail použitý při nákupu:", 11F), 20, 88, 530, 25));
            TextBox email = Theme.Entry("");
            email.SetBounds(20, 113, 535, 36);
            Controls.Add(email);
            Controls.Add(Place(Theme.Label("Sériové číslo z e-mailu:", 11F), 20, 158, 530, 26));
            TextBox code = Theme.Entry(initialCode);
            code.SetBounds(20, 187, 535, 36);
            Controls.Add(code);
            Label state = Theme.Label("", 10F, false, Theme.Warning);
            state.SetBounds(20, 226, 530, 32);
            Controls.Add(state);
            Button activate = Theme.Button("Aktivovat", true, 150);
            activate.SetBounds(397, 265, 157, 48);
            Controls.Add(activate);
            activate.Click += delegate
            {
                activate.Enabled = false;
                state.Text = "Ověřuji licenci…";
                // Both inputs are read on the UI thread before Task.Run, since Windows Forms
                // controls must not be accessed from the pool thread.
                string e = email.Text.Trim();
                string c = code.Text.Trim();
                Task.Run(delegate
                {
                    try
                    {
                        Dictionary<string, object> result = OnlineLicensing.Redeem(e, c);
                        SafeUI(delegate
                        {
                            // Every failure path re-enables the button so the user can correct the
                            // input and try again.
                            if (OnlineLicensing.ActivateFromResponse(result)) { ActivatedLicense = true; DialogResult = DialogResult.OK; Close(); }
                            else { state.Text = "Neplatné potvrzení licence."; activate.Enabled = true; }
                        });
                    }
                    catch (Exception exc) { SafeUI(delegate { state.Text = exc.Message; activate.Enabled = true; }); }
                });
            };
        }
        /// <summary>
        /// Same marshalling rules as PurchaseDialog.SafeUI: skip when disposed or without a handle,
        /// check again before running.
        /// </summary>
        private void SafeUI(Action action)
        {
            if (IsDisposed || !IsHandleCreated) return;
            try { BeginInvoke(new Action(delegate { if (!IsDisposed) action(); })); }
            catch (InvalidOperationException) { }
        }
        private static T Place<T>(T c, int x, int y, int w, int h) where T : Control { c.SetBounds(x, y, w, h); return c; }
    }

    /// <summary>
    /// Offline activation with a serial code; a code that LicenseManager does not know goes on to
    /// the licence service through OnlineRedeemDialog. DialogResult.OK means the full version is
    /// now active.
    /// </summary>
    internal sealed class ActivationDialog : Form
    {
        public ActivationDialog()
        {
            Text = "Aktivace plné verze KlidKlik";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(580, 330);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = Theme.Background;
            Label title = Theme.Label("Aktivovat plnou verzi", 20F, true);
            title.SetBounds(20, 20, 540, 50);
            // LicenseManager.Status is read once when the dialog is built and is not refreshed
            // after a failed attempt.
            Label status = Theme.Label(LicenseManager.Status, 10.5F, false, Theme.Muted);
            status.SetBounds(20, 74, 540, 30);
            Label prompt = Theme.Label("Sériové číslo z e-mailu:", 11F);
            prompt.SetBounds(20, 118, 530, 26);
            TextBox code = Theme.Entry("");
            code.SetBounds(20, 147, 535, 36);
            Label state = Theme.Label("", 10F, false, Theme.Warning);
            state.SetBounds(20, 192, 535, 50);
            Button close = Theme.Button("Zavřít", false, 142);
            close.SetBounds(240, 262, 142, 48);
            close.Click += delegate { Close(); };
            Button activate = Theme.Button("Aktivovat", true, 157);
            activate.SetBounds(397, 262, 157, 48);
            Controls.AddRange(new Control[] { title, status, prompt, code, state, close, activate });
            // Enter triggers Aktivovat and Esc triggers Zavřít.
            AcceptButton = activate;
            CancelButton = close;
            activate.Click += delegate
            {
                // A blank or whitespace-only code is rejected before any check runs.
                if (code.Text.Trim().Length == 0)
                {
                    MessageBox.Show(this, "Zadejte sériové číslo.", "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // LicenseManager.Activate receives the text as typed, while the online dialog gets
                // it trimmed; an online success also closes this dialog with OK.
                if (LicenseManager.Activate(code.Text)) { DialogResult = DialogResult.OK; Close(); return; }
                using (OnlineRedeemDialog online = new OnlineRedeemDialog(code.Text.Trim()))
                {
                    online.ShowDialog(this);
                    if (online.ActivatedLicense) { DialogResult = DialogResult.OK; Close(); }
                    else state.Text = "Sériové číslo se nepodařilo ověřit.";
                }
            };
        }
    }

    internal sealed class ThankYouDialog : Form
    {
        public ThankYouDialog()
        {
            Text = "Děkujeme – KlidKlik";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(540, 250);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = Theme.Background;
            Label title = Theme.Label("Děkujeme!", 22F, true);
            title.SetBounds(24, 20, 490, 50);
            Label text = Theme.Label("Plná verze KlidKlik je aktivní. Můžete mít libovolný počet dlaždic i vlastní dlaždice s obrázkem.", 12F, false, Theme.Muted);
            text.SetBounds(26, 80, 490, 80);
            Button close = Theme.Button("Zavřít", true, 150);
            close.SetBounds(364, 180, 150, 48);
            close.Click += delegate { Close(); };
            Controls.AddRange(new Control[] { title, text, close });
            // Zavřít serves as both accept and cancel button, so Enter and Esc both dismiss the
            // dialog.
            AcceptButton = close;
            CancelButton = close;
        }
    }
}
