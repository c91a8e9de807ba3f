/*
 * A modal sign-in dialog that lists the configured TSunucu entries from the TAyar settings in a
 * search box, and fills the e-mail combo with the saved accounts for whichever server is chosen.
 * It also fills a stored password when the typed e-mail matches a saved account. Login validates
 * the fields and signs in on a thread-pool thread, then marshals back to the UI to show an error,
 * reveal a code field, offer an alternate server, or save settings and close with OK. Server
 * branding (logo, title, icon) loads in the background, and brandingKey and brandingRequest
 * discard stale or repeated loads. The Load handler picks the initial server and the Shown handler
 * may start a login automatically.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using App;
using Resources;

namespace Charting
{
    /// <summary>Giriş / kayıtlı hesap seçim penceresi.</summary>
    public class LoginForm : Form
    {
        /// <summary>
        /// Set only on a successful sign-in, just before the dialog closes with DialogResult.OK, so
        /// callers should read them after ShowDialog returns OK.
        /// </summary>
        public ApiSession CurrentSession;
        public ZalvaRa.Terminal.TSunucu CurrentServer;
        /// <summary>
        /// Written by the background branding load and reset to null on success when it was loaded
        /// for a different Url/Tenant than the server actually signed in to.
        /// </summary>
        public ServerBranding ServerIcon;
        /// <summary>
        /// PreferredServerName takes precedence over settings.SonSunucu when Load picks the first
        /// server; PreferredEmail takes precedence over settings.SonEmail in ShowServer.
        /// </summary>
        public string PreferredServerName;
        public string PreferredEmail;
        private readonly ZalvaRa.Terminal.TAyar settings;
        private readonly PictureBox logoBox;
        private readonly Label headerLabel;
        private readonly ComboBox emailBox;
        private readonly TextBox passwordBox;
        private readonly CheckBox rememberBox;
        private readonly SearchBox serverBox;
        private readonly Label codeLabel;
        private readonly TextBox codeBox;
        private readonly Label statusLabel;
        private readonly Panel buttonPanel;
        private readonly Button loginButton;
        private readonly Button cancelButton;
        /// <summary>
        /// Incremented for every branding load; each callback compares its captured id with this
        /// counter and drops itself if a newer load has started.
        /// </summary>
        private int brandingRequest;
        /// <summary>
        /// Url, separator and Tenant of the last server whose branding was requested; an equal key
        /// skips reloading.
        /// </summary>
        private string brandingKey;
        /// <summary>
        /// When set before the form is shown, the Shown handler copies it into the password box and
        /// queues Login automatically.
        /// </summary>
        public string PendingPassword;
        /// <summary>
        /// When non-null, the alternate-server prompt is screenshotted to this target and confirmed
        /// automatically by ScheduleDialogConfirm.
        /// </summary>
        public string StartupTarget;
        /// <summary>
        /// Static, so it holds the last alternate-server prompt text across instances.
        /// </summary>
        public static string LastMessage;

        public LoginForm(ZalvaRa.Terminal.TAyar aa)
        {
            logoBox = new PictureBox { SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(48, 48), Location = new Point(18, 16) };

            headerLabel = new Label
            {
                AutoSize = false,
                Location = new Point(90, 16),
                Size = new Size(310, 48),
                TextAlign = ContentAlignment.MiddleLeft
            };

            emailBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown, Location = new Point(146, 91), Width = 245 };

            passwordBox = new TextBox { Location = new Point(146, 121), Width = 125, UseSystemPasswordChar = true };

            rememberBox = new CheckBox { Location = new Point(281, 121), AutoSize = true };

            // The code label and box stay hidden until a sign-in response asks for a code; the
            // form then grows to make room for them.
            codeLabel = new Label { AutoSize = false, Location = new Point(18, 184), Size = new Size(122, 20), TextAlign = ContentAlignment.MiddleRight, Visible = false };

            codeBox = new TextBox { Location = new Point(146, 183), Width = 125, Visible = false };

            // Shared by the progress text (muted colour) and error text (error colour); Login
            // switches the colour before each use.
            statusLabel = new Label { AutoSize = false, ForeColor = ThemeManager.Palette.Error, Location = new Point(18, 70), Size = new Size(385, 18) };

            buttonPanel = new Panel { Dock = DockStyle.Bottom, Height = 40, BackColor = ThemeManager.Palette.Surface };

            loginButton = new Button { Size = new Size(90, 23) };
            cancelButton = new Button { Size = new Size(90, 23) };

            settings = aa;
            Text = Translations.Translate(StringTable.gv());
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = true;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(405, 222);
            Font = new Font(StringTable.GetString13(), 9f);
            BackColor = Color.White;
            // Enter → Giriş Yap; Esc → Kapat
            AcceptButton = loginButton;
            CancelButton = cancelButton;

            // Created after settings is assigned because the search box is constructed from the
            // same settings object.
            serverBox = new SearchBox(settings) { Location = new Point(146, 151), Size = new Size(245, 23) };

            headerLabel.Text = Translations.Translate(StringTable.Tt());

            // Field labels sit at tops 92, 122 and 152, one pixel below their inputs at 91, 121
            // and 151, so the text lines up with each box.
            Func<string, int, Label> createLabel = CreateFieldLabel;

            Controls.Add(logoBox);
            Controls.Add(headerLabel);
            Controls.Add(statusLabel);
            Controls.Add(createLabel(StringTable.TU(), 92));
            Controls.Add(emailBox);
            Controls.Add(createLabel(StringTable.Tu(), 122));
            Controls.Add(passwordBox);
            Controls.Add(rememberBox);
            Controls.Add(createLabel(StringTable.gu(), 152));
            Controls.Add(serverBox);
            Controls.Add(codeLabel);
            Controls.Add(codeBox);
            buttonPanel.Controls.Add(loginButton);
            buttonPanel.Controls.Add(cancelButton);
            Controls.Add(buttonPanel);

            // Draws a one-pixel separator along the top edge of the button panel.
            buttonPanel.Paint += (sender, e) =>
            {
                e.Graphics.DrawLine(SystemPens.ControlLight, 0, 0, buttonPanel.Width, 0);
            };
            // Right-aligns both buttons: with a 405-pixel panel the login button lands at x = 405
            // - 90 - 12 = 303 and cancel at 303 - 90 - 6 = 207.
            EventHandler layoutButtons = (sender, e) =>
            {
                loginButton.Location = new Point(buttonPanel.ClientSize.Width - loginButton.Width - 12, 9);
                cancelButton.Location = new Point(buttonPanel.ClientSize.Width - loginButton.Width - 12 - cancelButton.Width - 6, 9);
            };
            buttonPanel.Resize += layoutButtons;
            // Run once directly so the buttons have a position before any Resize event arrives.
            layoutButtons(null, EventArgs.Empty);

            loginButton.Text = Translations.Translate(StringTable.GetString330());
            cancelButton.Text = Translations.Translate(StringTable.gO());
            rememberBox.Text = Translations.Translate(StringTable.TV());
            rememberBox.Checked = true;
            codeLabel.Text = Translations.Translate(StringTable.Tv()) + StringTable.gn();
            logoBox.Image = ServerBranding.LoadDefaultLogo();

            // The overload taking a TSunucu shows that server's accounts and moves focus to the
            // e-mail box; the parameterless overload starts a login.
            serverBox.AddItemSelected((ZalvaRa.Terminal.TSunucu server) =>
            {
                ShowServer(server);
                emailBox.Focus();
            });
            serverBox.AddItemSelected(() => Login());
            // Both events refill the password, so choosing from the list and typing an address
            // both pick up a saved password.
            emailBox.SelectedIndexChanged += (sender, e) => FillSavedPassword();
            emailBox.TextChanged += (sender, e) => FillSavedPassword();
            loginButton.Click += (sender, e) => Login();
            cancelButton.Click += (sender, e) => { DialogResult = DialogResult.Cancel; Close(); };
            // The search popup is hidden whenever the form moves or loses activation, so it is not
            // left open away from the box.
            this.Move += (sender, e) => serverBox.HidePopup();
            Deactivate += (sender, e) => serverBox.HidePopup();
            Load += (sender, e) =>
            {
                // Exact name match against PreferredServerName or SonSunucu first, then the first
                // configured server; with an empty list nothing is selected.
                ZalvaRa.Terminal.TSunucu server = settings.Sunucular.Find(IsPreferredServer) ?? (settings.Sunucular.Count > 0 ? settings.Sunucular[0] : null);
                if (server != null)
                {
                    serverBox.SelectItem(server, false);
                    ShowServer(server);
                }
            };
            Shown += (sender, e) =>
            {
                // If ShowServer already filled an e-mail, focus goes straight to the password.
                if (emailBox.Text.Length > 0)
                {
                    passwordBox.Focus();
                }
                else
                {
                    emailBox.Focus();
                }
                if (PendingPassword != null)
                {
                    passwordBox.Text = PendingPassword;
                    // BeginInvoke defers Login until the Shown handler has returned and the form
                    // is on screen.
                    BeginInvoke((Action)Login);
                }
                // When this environment variable is set, its value is typed into the server box
                // and after 2.5 seconds the box state is saved to the snapshot target and the
                // dialog closes with Cancel.
                string query = Environment.GetEnvironmentVariable(StringTable.Tz());
                if (!string.IsNullOrEmpty(query))
                {
                    string snapshotTarget = Environment.GetEnvironmentVariable(StringTable.tA()) ?? StringTable.ta();
                    serverBox.SetInputText(query);
                    System.Windows.Forms.Timer closeTimer = new System.Windows.Forms.Timer { Interval = 2500 };
                    closeTimer.Tick += (timerSender, timerArgs) =>
                    {
                        closeTimer.Stop();
                        serverBox.SaveSnapshot(this, snapshotTarget);
                        DialogResult = DialogResult.Cancel;
                        Close();
                    };
                    closeTimer.Start();
                }
                // Runs only when Program.TestArgA is set and the other variable is empty: after
                // 1.5 seconds the form is saved as a screenshot to a path derived from TestArgA,
                // and the dialog closes with Cancel.
                if (Program.TestArgA != null && string.IsNullOrEmpty(Environment.GetEnvironmentVariable(StringTable.tB())))
                {
                    System.Windows.Forms.Timer exitTimer = new System.Windows.Forms.Timer { Interval = 1500 };
                    exitTimer.Tick += (timerSender, timerArgs) =>
                    {
                        exitTimer.Stop();
                        Program.SaveFormScreenshot(this, Program.TestArgA.Replace(StringTable.GetString164(), StringTable.GetString4815()));
                        DialogResult = DialogResult.Cancel;
                        Close();
                    };
                    exitTimer.Start();
                }
            };
        }

        /// <summary>
        /// Right-aligned in a 122-pixel box starting at x = 18, so the text ends at 140, just left
        /// of the inputs at 146.
        /// </summary>
        private static Label CreateFieldLabel(string text, int top)
        {
            return new Label
            {
                Text = Translations.Translate(text) + StringTable.gn(),
                AutoSize = false,
                Location = new Point(18, top),
                Size = new Size(122, 20),
                TextAlign = ContentAlignment.MiddleRight
            };
        }

        private bool IsPreferredServer(ZalvaRa.Terminal.TSunucu aa)
        {
            // Case-sensitive comparison, unlike the case-insensitive name matching used in
            // ResolveServer and SaveServer.
            return aa.Ad == (PreferredServerName ?? settings.SonSunucu);
        }

        /// <summary>Seçilen sunucunun kayıtlı hesapları listelenir; logo ve başlık arka planda yüklenir.</summary>
        private void ShowServer(ZalvaRa.Terminal.TSunucu aa)
        {
            // A null server leaves the current account list and branding untouched.
            if (aa == null)
            {
                return;
            }
            emailBox.Items.Clear();
            foreach (ZalvaRa.Terminal.THesap account in settings.Hesaplar)
            {
                // Sadece bu sunucunun hesapları listelenir; başka sunucununki karışmaz.
                if (account.SunucuAd == aa.Ad)
                {
                    emailBox.Items.Add(account.Email);
                }
            }
            // Order of choice: PreferredEmail, then SonEmail if this is the last-used server, then
            // the first listed account; with none of these the e-mail text is left as it was.
            string email = PreferredEmail ?? (aa.Ad == settings.SonSunucu ? settings.SonEmail : null);
            if (email != null || emailBox.Items.Count > 0)
            {
                emailBox.Text = email ?? (string)emailBox.Items[0];
            }
            // Called explicitly because assigning the same Text again raises no TextChanged, so
            // the handler alone could miss the refill.
            FillSavedPassword();
            // Branding depends only on Url and Tenant, so two entries sharing both reuse the
            // branding already requested.
            string key = aa.Url + StringTable.fs() + aa.Tenant;
            if (key == brandingKey)
            {
                return;
            }
            brandingKey = key;
            // The worker captures this id; if another server is shown before Load returns, its
            // result is discarded in the callback.
            int requestId = ++brandingRequest;
            ThreadPool.QueueUserWorkItem(state =>
            {
                ServerBranding branding = ServerBranding.Load(aa);
                // ServerBranding.Load runs on the pool thread, and every control update is
                // marshalled back to the UI thread.
                UiDispatch.BeginInvokeSafe(this, () =>
                {
                    if (requestId != brandingRequest)
                    {
                        return;
                    }
                    ServerIcon = branding;
                    logoBox.Image = branding.GetLogo();
                    // The window title is the translated base text plus a separator and the custom
                    // title when there is one, otherwise the GetString18 suffix.
                    Text = Translations.Translate(StringTable.gv()) + (branding.HasCustomTitle() ? StringTable.GetString325() + branding.Title : StringTable.GetString18());
                    // The form icon is replaced only when branding yields a 32-pixel icon;
                    // otherwise the previous icon stays.
                    System.Drawing.Icon icon = branding.CreateIcon(32);
                    if (icon != null)
                    {
                        Icon = icon;
                    }
                    BrandingApplier.Apply(this, branding);
                });
            });
        }

        /// <summary>
        /// Girilen e-posta bu sunucu için kayıtlı hesapsa parolasını aşağıya koyar.
        /// </summary>
        private void FillSavedPassword()
        {
            // Without a selected server there is nothing to look the account up against.
            ZalvaRa.Terminal.TSunucu server = serverBox.GetSelectedItem();
            if (server == null)
            {
                return;
            }
            ZalvaRa.Terminal.THesap account = settings.FindAccount(server.Ad, (emailBox.Text ?? StringTable.GetString18()).Trim());
            // Only accounts with a stored encrypted password fill the box; otherwise whatever the
            // user typed is kept.
            if (account != null && account.ParolaSifreli.Length > 0)
            {
                passwordBox.Text = account.Parola;
                rememberBox.Checked = true;
            }
        }

        private void Login()
        {
            // The disabled login button doubles as an in-flight guard, so Enter, the button and
            // the search box cannot start a second sign-in until the callback re-enables it.
            if (!loginButton.Enabled)
            {
                return;
            }
            serverBox.HidePopup();
            // The code is read only once the code box has been revealed, and the server is taken
            // from the typed query text rather than the selection.
            string email = emailBox.Text.Trim(), password = passwordBox.Text, code = codeBox.Visible ? codeBox.Text.Trim() : null, serverName = serverBox.GetQuery();
            // Each empty field moves focus to itself and stops, checked in order: e-mail, then
            // password, then server.
            if (email.Length == 0)
            {
                emailBox.Focus();
                return;
            }
            if (password.Length == 0)
            {
                passwordBox.Focus();
                return;
            }
            if (serverName.Length == 0)
            {
                serverBox.Focus();
                return;
            }
            statusLabel.ForeColor = ThemeManager.Palette.MutedText;
            statusLabel.Text = Translations.Translate(StringTable.TW());
            loginButton.Enabled = false;
            Cursor = Cursors.WaitCursor;
            // Read on the UI thread before queuing; when nothing is selected the worker resolves
            // the typed name instead.
            ZalvaRa.Terminal.TSunucu selectedServer = serverBox.GetSelectedItem();
            ThreadPool.QueueUserWorkItem(state =>
            {
                ApiSession session = null;
                bool needsCode = false;
                string error = null;
                ZalvaRa.Terminal.TSunucu server = selectedServer;
                string requiredType = null;
                ZalvaRa.Terminal.TSunucu alternate = null;
                try
                {
                    if (server == null)
                    {
                        server = ResolveServer(serverName);
                    }
                    if (server == null)
                    {
                        // Raised as an ApiException so a missing server is reported through the
                        // same handler as server-side failures.
                        throw new ApiException(404, Translations.Translate(StringTable.GetString4816()) + StringTable.ds() + serverName, null);
                    }
                    session = new ApiSession(server);
                    session.SignIn(email, password, code);
                }
                catch (ApiException ex)
                {
                    // The code-required flag is read for every ApiException, including those
                    // handled by the branch below.
                    needsCode = JsonHelper.GetBool(ex.Payload, StringTable.GetString4817());
                    // For this error kind the message becomes a role label when the payload names
                    // the required type, and a matching server of that type is searched; lookup
                    // failures are ignored so the error is still shown.
                    if (JsonHelper.GetString(ex.Payload, StringTable.KQ()) == StringTable.agT())
                    {
                        error = JsonHelper.HasKey(ex.Payload, StringTable.agt()) ? ApiSession.GetRoleLabel(JsonHelper.GetString(ex.Payload, StringTable.agt())) : ex.Message;
                        requiredType = JsonHelper.GetString(ex.Payload, StringTable.agt());
                        try
                        {
                            alternate = FindAlternateServer(server, requiredType);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // A 401 that does not ask for a code gets the translated generic message;
                        // everything else shows the server's message.
                        error = ex.StatusCode == 401 && !needsCode ? Translations.Translate(StringTable.GetString4818()) : ex.Message;
                    }
                }
                catch (Exception ex)
                {
                    // Non-API failures such as network errors get a translated prefix before the
                    // exception text.
                    error = Translations.Translate(StringTable.GetString308()) + StringTable.ds() + ex.Message;
                }
                UiDispatch.BeginInvokeSafe(this, () =>
                {
                    loginButton.Enabled = true;
                    Cursor = Cursors.Default;
                    // If an alternate server was found, the user is asked to switch; OK selects it
                    // and re-runs Login, which is allowed because the button was re-enabled above,
                    // and return skips the error display.
                    if (error != null && alternate != null && server != null)
                    {
                        string message = string.Format(Translations.Translate(requiredType == StringTable.GetString166() ? StringTable.GetString4955() : StringTable.GetString4954()), server.Ad) + StringTable.GetString4956() + string.Format(Translations.Translate(StringTable.GetString4957()), alternate.Ad);
                        LastMessage = message;
                        if (StartupTarget != null)
                        {
                            // Scheduled before Show because Show blocks in a modal loop; the timer
                            // then fires while the prompt is open.
                            ScheduleDialogConfirm();
                        }
                        if (MessageDialogs.Show(this, message, Translations.Translate(StringTable.GetString4958()), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                        {
                            serverBox.SelectItem(alternate, false);
                            Login();
                            return;
                        }
                    }
                    if (error != null)
                    {
                        statusLabel.ForeColor = ThemeManager.Palette.Error;
                        statusLabel.Text = error;
                        // The code field is revealed only once; the form grows by 32 pixels, for
                        // example from 222 to 254, and later errors leave it visible.
                        if (needsCode && !codeBox.Visible)
                        {
                            codeBox.Visible = codeLabel.Visible = true;
                            ClientSize = new Size(ClientSize.Width, ClientSize.Height + 32);
                            codeBox.Focus();
                        }
                    }
                    else
                    {
                        // The password is stored only when remember is checked, otherwise
                        // GetString18 is stored; the server list and last-used values are written
                        // to disk by Save.
                        SaveServer(server);
                        settings.UpsertAccount(server.Ad, email, rememberBox.Checked ? password : StringTable.GetString18(), session.ServerVersion);
                        settings.SonSunucu = server.Ad;
                        settings.SonEmail = email;
                        settings.Save();
                        CurrentSession = session;
                        CurrentServer = server;
                        // Branding loaded for a different Url/Tenant, for example when the server
                        // was resolved from typed text, is not handed to the caller.
                        if (ServerIcon == null || brandingKey != server.Url + StringTable.fs() + server.Tenant)
                        {
                            ServerIcon = null;
                        }
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                });
            });
        }

        /// <summary>
        /// Sunucu başka türde giriş isterse aynı sunucunun o türdeki karşılığını
        /// kayıtlı sunucularda arar, yoksa adıyla bulmayı dener.
        /// </summary>
        private ZalvaRa.Terminal.TSunucu FindAlternateServer(ZalvaRa.Terminal.TSunucu aa, string ab)
        {
            // Returns null unless the requested type is one of the two known types and differs
            // from the current server's Tur.
            if (aa == null || (ab != StringTable.Tw() && ab != StringTable.GetString166()) || aa.Tur == ab)
            {
                return null;
            }
            // The expected name is the current name with the TX pattern removed
            // case-insensitively, plus the suffix for the requested type.
            string baseName = Regex.Replace(aa.Ad ?? StringTable.GetString18(), StringTable.TX(), StringTable.GetString18(), RegexOptions.IgnoreCase);
            string expectedName = baseName + (ab == StringTable.Tw() ? StringTable.TY() : StringTable.Tx());
            // Search order: expected name with matching Tur, then the same Url and Tenant with
            // matching Tur, then ServerLocator by expected name.
            ZalvaRa.Terminal.TSunucu found = settings.Sunucular.Find(s => s.Tur == ab && string.Equals(s.Ad, expectedName, StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                found = settings.Sunucular.Find(s => s.Tur == ab && s.Url == aa.Url && s.Tenant == aa.Tenant);
            }
            if (found == null && baseName.Length > 0)
            {
                try
                {
                    found = ServerLocator.FindServer(settings, expectedName);
                }
                catch
                {
                    // Bulunamaz/otomatik oluşturulamazsa karşı sürüm alternatifi sessizce yoktur.
                }
                // A located server of the wrong type is rejected so it is never offered as the
                // alternate.
                if (found != null && found.Tur != ab)
                {
                    found = null;
                }
            }
            return found;
        }

        private void ScheduleDialogConfirm()
        {
            // After 1.2 seconds the active message dialog is saved to StartupTarget and answered
            // with OK, which closes it and continues as if the user confirmed.
            System.Windows.Forms.Timer promptTimer = new System.Windows.Forms.Timer { Interval = 1200 };
            promptTimer.Tick += (sender, e) =>
            {
                promptTimer.Stop();
                Form dialog = MessageDialogs.ActiveForm;
                // If no message dialog is open by then, the timer stops without confirming
                // anything.
                if (dialog == null || dialog.IsDisposed)
                {
                    return;
                }
                try
                {
                    Program.SaveFormScreenshot(dialog, StartupTarget);
                }
                catch
                {
                    // Pencere kapandıysa form önkoşulu düşer; sessizce geç.
                }
                dialog.DialogResult = DialogResult.OK;
            };
            promptTimer.Start();
        }

        /// <summary>Sunucu adını ya da http(s) adresini sunucuya çözer.</summary>
        private ZalvaRa.Terminal.TSunucu ResolveServer(string aa)
        {
            // A case-insensitive name match among configured servers wins; next, text with either
            // URL prefix that parses as an absolute URI becomes a new unsaved entry named after
            // its host with trailing slashes trimmed; otherwise ServerLocator decides.
            ZalvaRa.Terminal.TSunucu server = settings.Sunucular.Find(s => string.Equals(s.Ad, aa, StringComparison.OrdinalIgnoreCase));
            if (server != null)
            {
                return server;
            }
            if (aa.StartsWith(StringTable.Ty()) || aa.StartsWith(StringTable.TZ()))
            {
                if (Uri.TryCreate(aa, UriKind.Absolute, out Uri uri))
                {
                    return new ZalvaRa.Terminal.TSunucu { Ad = uri.Host, Url = aa.TrimEnd('/') };
                }
            }
            return ServerLocator.FindServer(settings, aa);
        }

        private void SaveServer(ZalvaRa.Terminal.TSunucu aa)
        {
            // Matches by case-insensitive name: an existing entry is replaced by the signed-in
            // one, otherwise it is appended; the change reaches disk only through the Save call in
            // Login.
            int index = settings.Sunucular.FindIndex(s => string.Equals(s.Ad, aa.Ad, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
            {
                settings.Sunucular[index] = aa;
                return;
            }
            settings.Sunucular.Add(aa);
        }
    }
}
