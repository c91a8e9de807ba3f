using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Charting;
using Xunit;

namespace App.Tests
{
    public class DialogsTests
    {
        private static bool Press(CodeEditor editor, Keys keys)
        {
            Message message = Message.Create(editor.Editor.Handle, 256, (System.IntPtr)((int)keys & 65535), System.IntPtr.Zero);
            MethodInfo process = typeof(Control).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance);
            return (bool)process.Invoke(editor.Editor, new object[] { message, keys });
        }

        private static int Line(CodeEditor editor)
        {
            return editor.Editor.GetLineFromCharIndex(editor.Editor.SelectionStart) + 1;
        }

        [Fact]
        public void CodeEditorFindsWrapsSavesAndJumpsToTheFirstError()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".mq4");
            File.WriteAllText(path, "int total;\r\nsubtotal = 1;\r\nint Total;\r\ntotal++;\r\n");
            using (Form host = new Form())
            {
                CodeEditor editor = new CodeEditor("demo.mq4", path, false);
                host.Controls.Add(editor);
                host.Show();
                editor.GoToLine(1, 5);
                Assert.True(Press(editor, Keys.Control | Keys.F));
                Form find = editor.FindWindow();
                Assert.Equal("total", ((ComboBox)find.Controls[1]).Text);
                ((CheckBox)find.Controls[2]).Checked = true; // whole word
                editor.GoToLine(1, 1);
                ((Button)find.Controls[5]).PerformClick();
                Assert.Equal(1, Line(editor));
                Assert.True(Press(editor, Keys.F3));
                Assert.Equal(3, Line(editor)); // "subtotal" is not a whole word, "Total" matches without case
                Press(editor, Keys.F3);
                Press(editor, Keys.F3);
                Assert.Equal(1, Line(editor));
                Assert.Contains("continued", editor.StatusText());
                ((ComboBox)find.Controls[1]).Text = "missing";
                ((Button)find.Controls[5]).PerformClick();
                Assert.Contains("missing", editor.StatusText());

                editor.Editor.AppendText("x");
                Assert.True(editor.IsDirty());
                editor.ProblemProvider = e => new List<string> { "demo.mq4(3,5) : warning CS0168: unused", "demo.mq4(4,2) : error CS1002: ; expected" };
                editor.RefreshProblems();
                Assert.False(editor.IsDirty());
                Assert.EndsWith("x", File.ReadAllText(path));
                Assert.Equal(1, editor.ErrorCount());
                Assert.Equal(4, Line(editor));
            }
            File.Delete(path);
        }

        [Fact]
        public void VerificationRefusesADocumentOverTenMegabytesWithoutSendingIt()
        {
            string path = Path.GetTempFileName();
            using (FileStream stream = new FileStream(path, FileMode.Create)) stream.SetLength(11 * 1024 * 1024);
            ApiSession session = new ApiSession(new ZalvaRa.Terminal.TSunucu { Url = "http://127.0.0.1:9/api", Tenant = "" });
            using (SyncDialog dialog = new SyncDialog(session))
            {
                dialog.StartUpload("id_front", path);
                Assert.Equal("File is too large (max 10 MB)", dialog.summaryText);
            }
            File.Delete(path);
        }
    }
}
