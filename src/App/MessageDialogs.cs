/*
 * Shows a themed modal dialog in place of the standard message box and returns the `DialogResult`
 * of the button that closed it. Every `Show` overload fills in defaults and passes them on to the
 * seven-argument overload. That overload plays a system sound matching the icon, then shows a
 * `MessageForm` modally and disposes it afterwards. `MessageForm` places an optional icon, the
 * word-wrapped text and the buttons right-aligned, sizes the window from the measured text, and
 * takes its colours from `ThemeManager.currentTheme`. Sound is gated by `SoundAvailable`, which is
 * probed once when the class is first used.
 */
using System;
using System.Media;
using System.Windows.Forms;

namespace App
{
    /// <summary>Borsa arayüzünün tek bir pencere stili — her yerde aynı popup penceresi.</summary>
    public static class MessageDialogs
    {
        /// <summary>
        /// Each `MessageForm` constructor assigns itself here, so this holds the most recently
        /// built dialog.
        /// </summary>
        public static Form ActiveForm;
        public static DialogResult Show(string text)
        {
            // The cast is needed because a bare null would fit both `(IWin32Window, string)` and
            // `(string, string)`, making the call ambiguous; it selects the owner overload with
            // the default caption.
            return Show((IWin32Window)null, text);
        }

        public static DialogResult Show(string text, string caption)
        {
            return Show(null, text, caption);
        }

        public static DialogResult Show(IWin32Window owner, string text)
        {
            return Show(owner, text, Resources.StringTable.GetString18());
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption)
        {
            return Show(owner, text, caption, MessageBoxButtons.OK);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons)
        {
            return Show(owner, text, caption, buttons, MessageBoxIcon.None);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(owner, text, caption, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            // A null text or caption becomes the same string-table entry used as the default
            // caption. The `using` disposes the form once `ShowDialog` returns.
            using (var form = new MessageForm(text ?? Resources.StringTable.GetString18(), caption ?? Resources.StringTable.GetString18(), buttons, icon, defaultButton))
            {
                // The sound is played before `ShowDialog` because that call blocks until the user
                // closes the dialog.
                PlaySound(icon); // Simgeye uygun standart sistem sesi çalsın.
                return owner != null ? form.ShowDialog(owner) : form.ShowDialog();
            }
        }

        /// <summary>
        /// False under Mono on a machine with no audio device: Mono then plays on its silent base
        /// device, whose chunk size is 0, so every sound loops forever on a thread-pool thread.
        /// </summary>
        internal static readonly bool SoundAvailable = HasAudioDevice();

        /// <summary>
        /// On runtimes whose `SoundPlayer` assembly has no such type, the lookup returns null and
        /// audio is assumed present.
        /// </summary>
        private static bool HasAudioDevice()
        {
            Type device = typeof(SoundPlayer).Assembly.GetType("Mono.Audio.AudioDevice");
            if (device == null) return true;
            // `CreateDevice` is invoked with a null argument. If the object it returns has exactly
            // the base type, no real output device was found and this returns false. The device is
            // disposed after the check.
            object opened = device.GetMethod("CreateDevice", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).Invoke(null, new object[] { null });
            using (opened as IDisposable) return opened.GetType() != device;
        }

        private static void PlaySound(MessageBoxIcon icon)
        {
            // `SoundAvailable` is computed only once, so a device connected later stays silent
            // until restart. Exceptions are swallowed so a failed sound never stops the dialog.
            if (!SoundAvailable) return;
            try
            {
                // `Error`, `Warning` and `Information` share values with `Hand`, `Exclamation` and
                // `Asterisk`, so they also land on these checks; `None` plays nothing.
                if (icon == MessageBoxIcon.Question) { SystemSounds.Question.Play(); return; }
                if (icon == MessageBoxIcon.Exclamation) { SystemSounds.Exclamation.Play(); return; }
                if (icon == MessageBoxIcon.Hand) { SystemSounds.Hand.Play(); return; }
                if (icon == MessageBoxIcon.Asterisk) { SystemSounds.Asterisk.Play(); return; }
            }
            catch { }
        }

        private class MessageForm : Form
        {
            public MessageForm(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
            {
                string[] labels; DialogResult[] results;
                // `labels` and `results` are parallel arrays in left-to-right button order. The
                // default branch covers `OK` and any unlisted value.
                switch (buttons)
                {
                    case MessageBoxButtons.YesNo: labels = new[] { Resources.StringTable.GetString4855(), Resources.StringTable.GetString4856() }; results = new[] { DialogResult.Yes, DialogResult.No }; break;
                    case MessageBoxButtons.YesNoCancel: labels = new[] { Resources.StringTable.GetString4855(), Resources.StringTable.GetString4856(), Resources.StringTable.gO() }; results = new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }; break;
                    case MessageBoxButtons.OKCancel: labels = new[] { Resources.StringTable.GetString330(), Resources.StringTable.gO() }; results = new[] { DialogResult.OK, DialogResult.Cancel }; break;
                    case MessageBoxButtons.RetryCancel: labels = new[] { Resources.StringTable.GetString4857(), Resources.StringTable.gO() }; results = new[] { DialogResult.Retry, DialogResult.Cancel }; break;
                    case MessageBoxButtons.AbortRetryIgnore: labels = new[] { Resources.StringTable.GetString4858(), Resources.StringTable.GetString4857(), Resources.StringTable.GetString4859() }; results = new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore }; break;
                    default: labels = new[] { Resources.StringTable.GetString330() }; results = new[] { DialogResult.OK }; break;
                }

                Text = caption;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterParent;
                Font = new System.Drawing.Font(Resources.StringTable.GetString13(), 9f);
                // `KeyPreview` lets the form's `KeyDown` handler see Ctrl+C even while a button
                // has focus.
                KeyPreview = true;
                BackColor = ThemeManager.currentTheme.Background;
                ForeColor = ThemeManager.currentTheme.Text;
                MessageDialogs.ActiveForm = this;
                System.Drawing.Icon iconImage;
                switch (icon)
                {
                    case MessageBoxIcon.Error: iconImage = System.Drawing.SystemIcons.Error; break;
                    case MessageBoxIcon.Question: iconImage = System.Drawing.SystemIcons.Question; break;
                    case MessageBoxIcon.Information: iconImage = System.Drawing.SystemIcons.Information; break;
                    case MessageBoxIcon.Warning: iconImage = System.Drawing.SystemIcons.Warning; break;
                    default: iconImage = null; break;
                }
                // Text starts at x 24. When an icon is present it starts at 68 instead, clearing
                // the 32 px icon drawn at x 22, which ends at 54.
                int textLeft = 24;
                if (iconImage != null)
                {
                    var picture = new PictureBox { Image = iconImage.ToBitmap(), SizeMode = PictureBoxSizeMode.StretchImage, Size = new System.Drawing.Size(32, 32), Location = new System.Drawing.Point(22, 24), BackColor = System.Drawing.Color.Transparent };
                    Controls.Add(picture);
                    textLeft = 68;
                }

                // The text is measured at most 440 px wide with word wrap and unlimited height.
                // The label gets 4 px of padding and a minimum of 200×32. For example, a 100×15
                // measurement gives a 200×32 label at (24,24), with Right 224 and Bottom 56.
                var textSize = System.Windows.Forms.TextRenderer.MeasureText(text, Font, new System.Drawing.Size(440, 0), TextFormatFlags.WordBreak);
                var label = new Label
                {
                    Text = text,
                    AutoSize = false,
                    Location = new System.Drawing.Point(textLeft, 24),
                    Size = new System.Drawing.Size(Math.Max(200, textSize.Width + 4), Math.Max(32, textSize.Height + 4)),
                    TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                    BackColor = System.Drawing.Color.Transparent,
                    ForeColor = ThemeManager.currentTheme.Text,
                };
                Controls.Add(label);

                var buttonPanel = new Panel { Dock = DockStyle.Bottom, Height = 48, BackColor = ThemeManager.currentTheme.Surface };
                Controls.Add(buttonPanel);
                // Each button takes 86 px plus an 8 px gap, i.e. 94 px. With two buttons and the
                // label above: max(224+24, 2·94+24) = 248. The width is then capped at 560, and
                // the height becomes max(56, 56 if icon) + 24 + 48 = 128.
                int width = Math.Max(label.Right + 24, labels.Length * 94 + 24);
                ClientSize = new System.Drawing.Size(Math.Min(560, width), Math.Max(label.Bottom, iconImage != null ? 56 : 0) + 24 + buttonPanel.Height);
                var buttonControls = new Button[labels.Length];
                // Buttons are placed from the last one leftwards, starting 12 px from the right
                // edge. At width 248 the second button spans 150–236 and the first 56–142.
                for (int index = labels.Length - 1, right = ClientSize.Width - 12; index >= 0; index--)
                {
                    var button = new Button { Text = Translations.Translate(labels[index]), DialogResult = results[index], Size = new System.Drawing.Size(86, 26), Location = new System.Drawing.Point(right - 86, 11) };
                    buttonPanel.Controls.Add(button);
                    buttonControls[index] = button;
                    right -= 94;
                }

                // `Button2` and `Button3` map to indices 1 and 2. An index beyond the number of
                // buttons falls back to the first button.
                int defaultIndex = defaultButton == MessageBoxDefaultButton.Button3 ? 2 : defaultButton == MessageBoxDefaultButton.Button2 ? 1 : 0;
                if (defaultIndex >= buttonControls.Length) defaultIndex = 0;
                AcceptButton = buttonControls[defaultIndex];
                ActiveControl = buttonControls[defaultIndex];
                // Escape resolves to `Cancel`, otherwise `No`, otherwise a lone `OK` button.
                // `AbortRetryIgnore` matches none of these, so Escape has no button there.
                int cancelIndex = Array.IndexOf(results, DialogResult.Cancel);
                if (cancelIndex < 0) cancelIndex = Array.IndexOf(results, DialogResult.No);
                if (cancelIndex < 0 && buttonControls.Length == 1) cancelIndex = 0;
                if (cancelIndex >= 0) CancelButton = buttonControls[cancelIndex];
                KeyDown += (object sender, KeyEventArgs e) =>
                {
                    if (e.Control && e.KeyCode == Keys.C)
                    {
                        // Copies the caption, a string-table separator and the text. Clipboard
                        // failures are ignored so the key press never throws.
                        try { Clipboard.SetText(caption + Resources.StringTable.GetString327() + text); } catch { }
                    }
                };
            }
        }
    }
}
