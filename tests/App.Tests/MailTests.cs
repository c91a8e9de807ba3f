/*
 * Drives the mail options page's test send through reflection, without opening MainForm. The
 * nested page and host types are created directly and their fields are filled with detached
 * controls holding the local server's address and port, a sender and a recipient. The button is
 * wired to OnSave, with BuildRecord as the settings builder. The send finishes after the click
 * returns, so the test pumps the message loop until the button is enabled again, then checks the
 * status colour and the delivered file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Charting;
using Xunit;

namespace App.Tests
{
    public class MailTests
    {
        /// <summary>
        /// The options' e-mail page test-send, as MainForm wires it (its boxes, BuildRecord as the
        /// builder, OnSave on the button), reaches the local mail server through MailSender and
        /// reports success. .ci/run and the README start aiosmtpd on 127.0.0.1:2526, delivering
        /// into the maildir /tmp/app-mail.
        /// </summary>
        [Fact]
        public void OptionsTestSendArrivesAtLocalServer()
        {
            const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic;
            Type pageType = typeof(MainForm).GetNestedType("SaveDialog", Any), hostType = typeof(MainForm).GetNestedType("DialogHost", Any);
            object page = Activator.CreateInstance(pageType), host = Activator.CreateInstance(hostType);
            using (var form = new Form())
            {
                // Reading Handle creates the form's native window before the form is handed to the
                // host.
                Assert.NotEqual(IntPtr.Zero, form.Handle);
                hostType.GetField("Form").SetValue(host, form);
                var status = new Label();
                var button = new Button();
                Action<string, object> set = (name, value) => pageType.GetField(name).SetValue(page, value);
                set("Holder", host);
                set("NameBox", new TextBox { Text = "127.0.0.1" });
                set("CountInput", new NumericUpDown { Maximum = 65535, Value = 2526 });
                set("EnabledCheck", new CheckBox { Checked = false });
                set("FieldTwo", new TextBox());
                set("FieldThree", new TextBox());
                set("FieldFour", new TextBox { Text = "terminal@localhost" });
                set("FieldFive", new TextBox { Text = "trader@localhost" });
                set("SaveButton", button);
                set("StatusLabel", status);
                set("Builder", Delegate.CreateDelegate(typeof(Func<MailSettings>), page, "BuildRecord"));
                DateTime started = DateTime.Now;
                button.Click += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), page, "OnSave");
                button.PerformClick();
                // OnSave disables the button at once and the send finishes later; the loop below
                // pumps messages for up to 20 seconds until the button is enabled again.
                Assert.False(button.Enabled);
                for (DateTime until = DateTime.Now.AddSeconds(20); DateTime.Now < until && !button.Enabled; Thread.Sleep(20))
                    Application.DoEvents();
                Assert.Equal(ThemeManager.currentTheme.Success, status.ForeColor);
                // A file counts only if it was written no earlier than one second before the click
                // and names the recipient, so mail left by earlier runs cannot pass the test.
                Assert.Contains(Directory.GetFiles("/tmp/app-mail/new"), f => File.GetLastWriteTime(f) >= started.AddSeconds(-1) && File.ReadAllText(f).Contains("trader@localhost"));
            }
        }
    }
}
