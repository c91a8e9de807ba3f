/*
 * Runs scripted self-checks against the main form's chart, toolbar, drawing dialogs and code
 * editor by driving controls directly. Each check passes its result to LogEntry as a label, a pass
 * flag and a detail string. The find-dialog steps must run in order. TestFindDialog writes the
 * scratch file to TempFilePath and sets ActiveEditor, and it opens the find window. TestFindNext
 * and TestFindOptions reuse that window and the search state it leaves behind. Cleanup closes the
 * window and the documents and deletes the file. Most steps return Owner, but the find-dialog
 * steps return null.
 */
using System;
using System.Collections.Generic;
namespace Charting
{
public partial class MainForm : System.Windows.Forms.Form
{
private sealed partial class PresetTimerSetup
{
/// <summary>
/// Clicks every tool listed in MenuPaths and simulates a mouse drag on the active chart for each
/// one. A tool passes only if the click set PendingLabel to its name and the drag appended an
/// object whose Tur matches. Each drag goes into its own cell of a grid so that objects do not
/// overlap. After the sweep it checks the order of one dropdown's items and how one of its items
/// removes objects.
/// </summary>
public System.Windows.Forms.Form RunMenuItemSweep()
{
ChartPanel chart = this.Owner.chartHost2.ActiveDocument;
// Starts from an empty object list, so every object counted during the sweep was created by the
// sweep.
chart.Settings.Nesneler.Clear();
chart.SelectedObject = null;
chart.Invalidate();
// The prompt hook is installed for the whole sweep. The finally block removes it and resets the
// drawing mode, even if a step throws.
global::Charting.ChartPanel.PromptProvider = PrefixWithTag;
int placedCount = 0;
int passed = 0;
int total = 0;
try
{
string[][] menuPaths = this.MenuPaths;
for (int i = 0; i < menuPaths.Length; i++)
{
string[] path = menuPaths[i];
// Element 0 of each path is only a group label used as the log prefix, so the tool names start at
// index 1.
for (int j = 1; j < path.Length; j++)
{
string toolName = path[j];
total++;
// Clears any mode left by the previous tool, so PendingLabel can only come from this click.
this.Owner.SetDrawingMode(null);
System.Windows.Forms.ToolStripItem toolStripItem = this.FindItem(toolName);
// A tool with no menu item is logged as failed but still counted in total, so the summary line
// cannot pass.
if (toolStripItem == null)
{
this.LogEntry(path[0] + global::Resources.StringTable.ade() + global::Charting.ChartObjectTypes.Translate(toolName) + global::Resources.StringTable.aKs(), false, global::Resources.StringTable.GetString18());
}
else
{
string location = (toolStripItem.OwnerItem != null) ? (global::Resources.StringTable.aKt() + toolStripItem.OwnerItem.Name) : global::Resources.StringTable.aKT();
toolStripItem.PerformClick();
string pendingLabel = chart.PendingLabel;
// The count is taken after the click and before the mouse events, so any growth is credited to
// this drag.
int countBefore = chart.Settings.Nesneler.Count;
int column = placedCount % 8;
int row = placedCount / 8;
placedCount++;
int width = chart.ClientSize.Width - 120;
int height = chart.ClientSize.Height - 80;
// The grid has 8 columns and steps rows by a quarter of the height. With a 920x480 client, width
// is 800 and height is 400. For placedCount 9 (column 1, row 1), start is (130, 190) and end is
// (130 + 66, 190 - 40) = (196, 150).
System.Drawing.Point start = new System.Drawing.Point(30 + column * width / 8, 40 + row * height / 4 + height / 8);
System.Drawing.Point end = new System.Drawing.Point(start.X + width / 12, start.Y - height / 10);
chart.SimulateMouseEvent(global::Resources.StringTable.Xd(), System.Windows.Forms.MouseButtons.Left, start, 0);
// Special tokens get a press and a release at the same point with no moves. Other tools get moves
// to the midpoint and then to the end point.
if (!global::Charting.ChartObjectTypes.IsSpecialToken(toolName))
{
chart.SimulateMouseEvent(global::Resources.StringTable.XE(), System.Windows.Forms.MouseButtons.Left, new System.Drawing.Point((start.X + end.X) / 2, (start.Y + end.Y) / 2), 0);
chart.SimulateMouseEvent(global::Resources.StringTable.XE(), System.Windows.Forms.MouseButtons.Left, end, 0);
}
chart.SimulateMouseEvent(global::Resources.StringTable.Xe(), System.Windows.Forms.MouseButtons.Left, global::Charting.ChartObjectTypes.IsSpecialToken(toolName) ? start : end, 0);
// The newest entry is taken only when the list grew; otherwise created is null and the tool fails.
global::ZalvaRa.Terminal.NesneAyar created = (chart.Settings.Nesneler.Count > countBefore) ? chart.Settings.Nesneler[chart.Settings.Nesneler.Count - 1] : null;
bool ok = pendingLabel == toolName && created != null && created.Tur == toolName;
if (ok)
{
passed++;
}
this.LogEntry(path[0] + global::Resources.StringTable.ade() + global::App.Translations.Translate(global::Charting.ChartObjectTypes.Translate(toolName)) + global::Resources.StringTable.aKU() + location + global::Resources.StringTable.aKu(), ok, global::Resources.StringTable.aKV() + (pendingLabel ?? global::Resources.StringTable.qF()) + global::Resources.StringTable.aKv() + ((created == null) ? global::Resources.StringTable.qF() : created.Tur));
}
}
}
}
finally
{
global::Charting.ChartPanel.PromptProvider = null;
this.Owner.SetDrawingMode(null);
}
// The summary passes only when every counted tool passed.
this.LogEntry(string.Concat(new object[]
{
global::Resources.StringTable.aKW(),
total,
global::Resources.StringTable.aKw()
}), passed == total, string.Concat(new object[]
{
passed,
global::Resources.StringTable.GetString318(),
total
}));
// First throws if no dropdown item matches IsNamedDropDown.
System.Windows.Forms.ToolStripDropDownItem dropDownItem = System.Linq.Enumerable.First<System.Windows.Forms.ToolStripDropDownItem>(System.Linq.Enumerable.OfType<System.Windows.Forms.ToolStripDropDownItem>(this.Owner.DrawToolItems), IsNamedDropDown);
string[] actualNames = System.Linq.Enumerable.ToArray<string>(System.Linq.Enumerable.Select<System.Windows.Forms.ToolStripItem, string>(System.Linq.Enumerable.Cast<System.Windows.Forms.ToolStripItem>(dropDownItem.DropDownItems), NameOrSeparator));
string[] expectedNames = new string[]
{
global::Resources.StringTable.aKX(),
global::Resources.StringTable.aKx(),
global::Resources.StringTable.aKY(),
global::Resources.StringTable.aKy(),
global::Resources.StringTable.aKZ(),
global::Resources.StringTable.aKz(),
global::Resources.StringTable.akA(),
global::Resources.StringTable.aka(),
global::Resources.StringTable.GetString239(),
global::Resources.StringTable.GetString289()
};
// SequenceEqual is order-sensitive, so the items must appear in exactly this order, separators
// included.
this.LogEntry(global::Resources.StringTable.akB(), System.Linq.Enumerable.SequenceEqual<string>(actualNames, expectedNames), string.Join(global::Resources.StringTable.fn(), actualNames));
// Reads Nesneler[0], so the sweep must have created at least one object. The extra object copies
// that object's T1 and P1.
chart.Settings.Nesneler.Add(new global::ZalvaRa.Terminal.NesneAyar
{
Tur = global::Resources.StringTable.eF(),
T1 = chart.Settings.Nesneler[0].T1,
P1 = chart.Settings.Nesneler[0].P1,
Ad = global::Resources.StringTable.akb()
});
// Both counts are taken before the click. After the click, at least 9 objects must have matched
// IsTrackedType, none may match IsTrackedSetting, and the total must equal the count taken
// beforehand.
int trackedCount = System.Linq.Enumerable.Count<global::ZalvaRa.Terminal.NesneAyar>(chart.Settings.Nesneler, IsTrackedType);
int remainingCount = chart.Settings.Nesneler.Count - trackedCount;
dropDownItem.DropDownItems[global::Resources.StringTable.GetString289()].PerformClick();
int leftoverCount = System.Linq.Enumerable.Count<global::ZalvaRa.Terminal.NesneAyar>(chart.Settings.Nesneler, IsTrackedSetting);
this.LogEntry(global::Resources.StringTable.akC() + trackedCount + global::Resources.StringTable.akc() + remainingCount + global::Resources.StringTable.akD(), trackedCount >= 9 && leftoverCount == 0 && chart.Settings.Nesneler.Count == remainingCount, string.Concat(new object[]
{
leftoverCount,
global::Resources.StringTable.akd()
}));
// Update forces a synchronous repaint, so the chart is drawn before control returns.
chart.SelectedObject = null;
chart.Invalidate();
chart.Update();
return this.Owner;
}
/// <summary>
/// Saves an image of the toolbar and captures the dropdown of each of five named menus. It then
/// checks the named items, one button's appearance, that the button opens the editor form, and that
/// nothing has spilled into the overflow.
/// </summary>
public System.Windows.Forms.Form CheckMainMenu()
{
// The bitmap matches the toolbar's current size and is disposed after it is saved.
using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(this.Owner.toolStrip.Width, this.Owner.toolStrip.Height))
{
this.Owner.toolStrip.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, this.Owner.toolStrip.Width, this.Owner.toolStrip.Height));
bitmap.Save(System.IO.Path.Combine(this.OutputDirectory, global::Resources.StringTable.akE()));
}
foreach (string menuName in new string[]
{
global::Resources.StringTable.GetString286(),
global::Resources.StringTable.GetString284(),
global::Resources.StringTable.GetString281(),
global::Resources.StringTable.GetString283(),
global::Resources.StringTable.GetString277()
})
{
System.Windows.Forms.ToolStripDropDownItem menuItem = System.Linq.Enumerable.FirstOrDefault<System.Windows.Forms.ToolStripDropDownItem>(System.Linq.Enumerable.OfType<System.Windows.Forms.ToolStripDropDownItem>(this.Owner.DrawToolItems), delegate(System.Windows.Forms.ToolStripDropDownItem candidate)
{
string targetName = menuName;
string candidateText = candidate.Text ?? "";
// A menu matches when its visible text starts with the menu name after the dots in the name are
// replaced.
return candidateText.StartsWith(targetName.Replace(".", global::Resources.StringTable.Cq()));
});
if (menuItem != null)
{
this.DropDownCapture(global::Resources.StringTable.ake() + menuName, menuItem);
}
else
{
// A missing menu is logged as a failure and the loop goes on to the remaining names.
this.LogEntry(global::Resources.StringTable.aKt() + menuName, false, global::Resources.StringTable.qF());
}
}
this.LogEntry(global::Resources.StringTable.akF(), System.Linq.Enumerable.Any<System.Windows.Forms.ToolStripItem>(this.Owner.DrawToolItems, IsNamedItemOne) && System.Linq.Enumerable.Any<System.Windows.Forms.ToolStripItem>(this.Owner.DrawToolItems, IsNamedItemTwo) && System.Linq.Enumerable.Any<System.Windows.Forms.ToolStripItem>(this.Owner.DrawToolItems, IsNamedItemThree), string.Join(global::Resources.StringTable.fn(), System.Linq.Enumerable.ToArray<string>(System.Linq.Enumerable.Select<System.Windows.Forms.ToolStripItem, string>(this.Owner.DrawToolItems, GetItemName))));
System.Windows.Forms.ToolStripButton toolStripButton = this.Owner.ButtonsByKey[global::Resources.StringTable.GetString253()];
// The button must be visible and enabled, show both image and text, carry the translated caption
// and be wider than 60 pixels.
this.LogEntry(global::Resources.StringTable.akf() + toolStripButton.Text + global::Resources.StringTable.OI(), toolStripButton.Visible && toolStripButton.Enabled && toolStripButton.DisplayStyle == System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText && toolStripButton.Text == global::App.Translations.Translate(global::Resources.StringTable.GetString275()) && toolStripButton.Width > 60, global::Resources.StringTable.akG() + toolStripButton.Width);
toolStripButton.PerformClick();
this.LogEntry(global::Resources.StringTable.akg(), this.Owner.EditorForm != null && this.Owner.EditorForm.Visible, global::Resources.StringTable.GetString18());
// The editor form is closed only if it exists, so later steps do not start with it open.
if (this.Owner.EditorForm != null)
{
this.Owner.EditorForm.Close();
}
this.LogEntry(global::Resources.StringTable.akH(), !System.Linq.Enumerable.Any<System.Windows.Forms.ToolStripItem>(System.Linq.Enumerable.Cast<System.Windows.Forms.ToolStripItem>(this.Owner.toolStrip.Items), IsVisibleOverflow), global::Resources.StringTable.GetString18());
return this.Owner;
}
/// <summary>
/// Temporarily replaces the saved drawing-tool order, rebuilds the toolbar and checks which items
/// appear, then restores the original settings.
/// </summary>
public System.Windows.Forms.Form CheckToolbarOrdering()
{
// Keeps a reference to the original list. The mutations below act on the new list built next, so
// restoring this reference brings back the unchanged order.
List<string> savedDrawOrder = this.Owner.settings.AracCizSira;
bool savedNewFlag = this.Owner.settings.AracCizYeni243;
// The new order leaves out three keys and then drops a fourth. The check expects the three
// left-out keys to still have tool items, and expects no item matching IsNamedItemFour.
this.Owner.settings.AracCizSira = System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.Where<string>(this.Owner.DrawToolKeys, (string ad) => ad != global::Resources.StringTable.GetString151() && ad != global::Resources.StringTable.GetString286() && ad != global::Resources.StringTable.GetString284()));
this.Owner.settings.AracCizSira.Remove(global::Resources.StringTable.GetString141());
this.Owner.settings.AracCizYeni243 = false;
this.Owner.ReportLayoutSelection();
this.Owner.RebuildToolStrip();
bool ok = System.Linq.Enumerable.All<string>(new string[]
{
global::Resources.StringTable.GetString151(),
global::Resources.StringTable.GetString286(),
global::Resources.StringTable.GetString284()
}, HasToolItem) && !System.Linq.Enumerable.Any<System.Windows.Forms.ToolStripItem>(this.Owner.DrawToolItems, IsNamedItemFour);
this.LogEntry(global::Resources.StringTable.akh(), ok, string.Join(global::Resources.StringTable.fn(), this.Owner.settings.AracCizSira.ToArray()));
// Second pass: after another rebuild, no item may match IsNamedItemFive.
this.Owner.settings.AracCizSira.Remove(global::Resources.StringTable.GetString284());
this.Owner.ReportLayoutSelection();
this.Owner.RebuildToolStrip();
this.LogEntry(global::Resources.StringTable.akI(), !System.Linq.Enumerable.Any<System.Windows.Forms.ToolStripItem>(this.Owner.DrawToolItems, IsNamedItemFive), global::Resources.StringTable.GetString18());
this.Owner.settings.AracCizSira = savedDrawOrder;
this.Owner.settings.AracCizYeni243 = savedNewFlag;
// Rebuilds once more after restoring, so the toolbar matches the user's saved settings again.
this.Owner.RebuildToolStrip();
this.Owner.ApplyToolbarVisibility();
return this.Owner;
}
/// <summary>
/// Draws lines on the chart, edits one line through its settings form and checks that the edits
/// land on the object and survive JSON serialization. The series must hold at least 80 bars,
/// because all indexes are taken from the last 80.
/// </summary>
public System.Windows.Forms.Form TestLineDrawing()
{
ChartPanel chart = this.Owner.chartHost2.ActiveDocument;
chart.Settings.Nesneler.Clear();
chart.SelectedObject = null;
var bars = chart.Series.Bars;
int barCount = bars.Count;
double high = double.MinValue;
double low = double.MaxValue;
// Finds the highest H and lowest L over the last 80 bars. All prices below are fractions of this
// range.
for (int i = barCount - 80; i < barCount; i++)
{
high = Math.Max(high, bars[i].H);
low = Math.Min(low, bars[i].L);
}
global::ZalvaRa.Terminal.NesneAyar line = new global::ZalvaRa.Terminal.NesneAyar
{
Tur = global::Resources.StringTable.GetString121(),
Ad = global::Resources.StringTable.aki(),
T1 = bars[barCount - 70].Ts,
P1 = high,
T2 = bars[barCount - 20].Ts,
P2 = low + (high - low) * 0.3,
Renk = System.Drawing.Color.DodgerBlue.ToArgb(),
Kalinlik = 2
};
chart.Settings.Nesneler.Add(line);
using (ObjectSettingsForm form = new ObjectSettingsForm(line, chart.Instrument, chart))
{
form.Show(this.Owner);
// DoEvents lets the shown form create and lay out its controls before they are looked up.
System.Windows.Forms.Application.DoEvents();
// The fields are edited only when every expected control exists; otherwise only the failure is
// logged.
bool controlsFound = form.NameBox != null && form.LineVerticalAlign != null && form.LineHorizontalAlign != null && form.LineBoldCheck != null && form.LineItalicCheck != null && form.LineFontSize != null;
this.LogEntry(global::Resources.StringTable.akJ(), controlsFound, global::Resources.StringTable.GetString18());
if (controlsFound)
{
form.NameBox.Text = global::Resources.StringTable.akj();
form.LineVerticalAlign.SelectedIndex = 0;
form.LineHorizontalAlign.SelectedIndex = 2;
form.LineFontSize.SelectedItem = 14;
form.LineBoldCheck.Checked = true;
}
System.Windows.Forms.Application.DoEvents();
global::App.Program.SaveFormScreenshot(form, System.IO.Path.Combine(this.OutputDirectory, global::Resources.StringTable.akK()));
// The form is closed with an OK result. The check below expects the edited values to have been
// written into line.
form.DialogResult = System.Windows.Forms.DialogResult.OK;
form.Close();
}
this.LogEntry(global::Resources.StringTable.akk(), line.CizgiMetni == global::Resources.StringTable.akj() && line.CizgiMetinDikey == 0 && line.CizgiMetinYatay == 2 && line.CizgiMetinBoyut == 14 && line.CizgiMetinKalin && !line.CizgiMetinItalik, (line.CizgiMetni ?? global::Resources.StringTable.LF()) + global::Resources.StringTable.GetString323() + line.CizgiMetinDikey + global::Resources.StringTable.GetString318() + line.CizgiMetinYatay);
// Adds a white labelled line between bar offsets index1 and index2 inside the last 80 bars, at
// heights given as fractions of the low-high range. With low 100 and high 200, addLine(75, 40,
// 0.05, 0.45) uses bars barCount-5 and barCount-40 at prices 105 and 145, and the label is lime
// because the price rises.
Func<int, int, double, double, string, int, global::ZalvaRa.Terminal.NesneAyar> addLine = delegate(int index1, int index2, double height1, double height2, string text, int thickness)
{
int startIndex = barCount - 80 + index1;
int endIndex = barCount - 80 + index2;
double startPrice = low + (high - low) * height1;
double endPrice = low + (high - low) * height2;
global::ZalvaRa.Terminal.NesneAyar setting = new global::ZalvaRa.Terminal.NesneAyar
{
Tur = global::Resources.StringTable.GetString121(),
Ad = global::Resources.StringTable.aki(),
T1 = bars[startIndex].Ts,
P1 = startPrice,
T2 = bars[endIndex].Ts,
P2 = endPrice,
Renk = System.Drawing.Color.White.ToArgb(),
Kalinlik = thickness,
CizgiMetni = text,
CizgiMetinDikey = 1,
CizgiMetinYatay = 1,
CizgiMetinNoktaliCizgi = true,
CizgiMetinArkaPlan = true,
CizgiMetniRenk = ((endPrice > startPrice) ? System.Drawing.Color.Lime.ToArgb() : System.Drawing.Color.Red.ToArgb()),
CizgiMetinBoyut = 11
};
// For a falling line the endpoints are swapped. addLine(60, 30, 0.95, 0.6) gets P1 195 at bar
// barCount-50's Ts plus 40000, and P2 160 at bar barCount-20's Ts. Equal prices, as in the second
// call, are not swapped but are still coloured red.
if (endPrice < startPrice)
{
setting.T2 = bars[startIndex].Ts;
setting.P2 = endPrice;
setting.T1 = bars[endIndex].Ts + 40000;
setting.P1 = startPrice;
}
chart.Settings.Nesneler.Add(setting);
return setting;
};
addLine(75, 40, 0.05, 0.45, global::Resources.StringTable.akL(), 4);
addLine(35, 5, 0.1, 0.1, global::Resources.StringTable.akl(), 6);
addLine(60, 30, 0.95, 0.6, global::Resources.StringTable.akM(), 1);
chart.Invalidate();
chart.Update();
using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(chart.Width, chart.Height))
{
chart.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, chart.Width, chart.Height));
bitmap.Save(System.IO.Path.Combine(this.OutputDirectory, global::Resources.StringTable.akm()));
}
System.Web.Script.Serialization.JavaScriptSerializer javaScriptSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
// Serializes and deserializes the edited line with JavaScriptSerializer to confirm that the text
// settings survive a round trip.
global::ZalvaRa.Terminal.NesneAyar roundTrip = javaScriptSerializer.Deserialize<global::ZalvaRa.Terminal.NesneAyar>(javaScriptSerializer.Serialize(line));
this.LogEntry(global::Resources.StringTable.akN(), roundTrip.CizgiMetni == global::Resources.StringTable.akj() && roundTrip.CizgiMetinYatay == 2 && roundTrip.CizgiMetinKalin && roundTrip.CizgiMetinBoyut == 14, global::Resources.StringTable.GetString18());
return this.Owner;
}
/// <summary>
/// Posts a key-down message (256 is WM_KEYDOWN) to the editor through the method held in Method.
/// The message carries only the low 16 bits of keyData, which drops the modifier flags, while the
/// full keyData is passed as the second argument. Returns the invoked method's bool.
/// </summary>
public bool SendKeyMessage(System.Windows.Forms.Keys keyData)
{
System.Windows.Forms.Message message = System.Windows.Forms.Message.Create(this.ActiveEditor.Editor.Handle, 256, (System.IntPtr)((int)keyData & 65535), System.IntPtr.Zero);
object[] parameters = new object[]
{
message,
keyData
};
return (bool)this.Method.Invoke(this.ActiveEditor.Editor, parameters);
}
public int GetCurrentLine()
{
// GetLineFromCharIndex is zero-based, so 1 is added to report the caret's line as a 1-based
// number.
return this.ActiveEditor.Editor.GetLineFromCharIndex(this.ActiveEditor.Editor.SelectionStart) + 1;
}
/// <summary>
/// Writes an 18-line scratch file, opens it in an editor, sends Ctrl+F and checks the find window's
/// contents. The window must appear, the separate search box must stay hidden and the combo must be
/// prefilled.
/// </summary>
public System.Windows.Forms.Form TestFindDialog()
{
string folder = System.IO.Path.Combine(global::App.ResultCache.GetCacheDirectory(), global::Resources.StringTable.IP());
// CreateDirectory does nothing if the folder already exists.
System.IO.Directory.CreateDirectory(folder);
this.TempFilePath = System.IO.Path.Combine(folder, global::Resources.StringTable.akn());
// Several entries repeat. The line numbers expected by the later find checks depend on this exact
// content and order.
System.IO.File.WriteAllLines(this.TempFilePath, new string[]
{
global::Resources.StringTable.akO(),
global::Resources.StringTable.ako(),
global::Resources.StringTable.akP(),
global::Resources.StringTable.akp(),
global::Resources.StringTable.akQ(),
global::Resources.StringTable.akq(),
global::Resources.StringTable.akR(),
global::Resources.StringTable.akr(),
global::Resources.StringTable.akS(),
global::Resources.StringTable.aks(),
global::Resources.StringTable.akT(),
global::Resources.StringTable.akt(),
global::Resources.StringTable.akU(),
global::Resources.StringTable.akr(),
global::Resources.StringTable.aku(),
global::Resources.StringTable.akV(),
global::Resources.StringTable.akv(),
global::Resources.StringTable.aks()
});
this.ActiveEditor = this.Owner.OpenEditor(global::Resources.StringTable.akW(), true);
this.ActiveEditor.GoToLine(5, 12);
bool searchBoxWasVisible = this.Owner.SearchBox != null && this.Owner.SearchBox.Visible;
bool handled = this.KeyHandler(System.Windows.Forms.Keys.F | System.Windows.Forms.Keys.Control);
System.Windows.Forms.Form findForm = this.ActiveEditor.FindWindow();
this.LogEntry(global::Resources.StringTable.akw(), handled && findForm != null && findForm.Visible, global::Resources.StringTable.akX() + handled);
this.LogEntry(global::Resources.StringTable.akx(), !searchBoxWasVisible && (this.Owner.SearchBox == null || !this.Owner.SearchBox.Visible), global::Resources.StringTable.GetString18());
// Only direct children of the find form are searched, so controls inside the group box are not
// counted here.
System.Windows.Forms.ComboBox comboBox = (findForm == null) ? null : System.Linq.Enumerable.FirstOrDefault<System.Windows.Forms.ComboBox>(System.Linq.Enumerable.OfType<System.Windows.Forms.ComboBox>(findForm.Controls));
this.LogEntry(global::Resources.StringTable.akY(), comboBox != null && comboBox.Text == global::Resources.StringTable.aky(), (comboBox == null) ? global::Resources.StringTable.qF() : comboBox.Text);
this.LogEntry(global::Resources.StringTable.akZ(), findForm != null && System.Linq.Enumerable.Count<System.Windows.Forms.CheckBox>(System.Linq.Enumerable.OfType<System.Windows.Forms.CheckBox>(findForm.Controls)) == 2 && System.Linq.Enumerable.Count<System.Windows.Forms.GroupBox>(System.Linq.Enumerable.OfType<System.Windows.Forms.GroupBox>(findForm.Controls)) == 1 && System.Linq.Enumerable.Count<System.Windows.Forms.Button>(System.Linq.Enumerable.OfType<System.Windows.Forms.Button>(findForm.Controls)) == 2, global::Resources.StringTable.GetString18());
return null;
}
public System.Windows.Forms.Form TestFindNext()
{
System.Windows.Forms.Form findForm = this.ActiveEditor.FindWindow();
System.Windows.Forms.ComboBox comboBox = System.Linq.Enumerable.First<System.Windows.Forms.ComboBox>(System.Linq.Enumerable.OfType<System.Windows.Forms.ComboBox>(findForm.Controls));
System.Windows.Forms.Button button = System.Linq.Enumerable.First<System.Windows.Forms.Button>(System.Linq.Enumerable.OfType<System.Windows.Forms.Button>(findForm.Controls));
this.ActiveEditor.GoToLine(1, 1);
comboBox.Text = global::Resources.StringTable.aky();
button.PerformClick();
this.LogEntry(global::Resources.StringTable.akz(), this.GetMatchCount() == 2 && this.ActiveEditor.Editor.SelectedText == global::Resources.StringTable.aky(), global::Resources.StringTable.aLA() + this.GetMatchCount() + global::Resources.StringTable.aLa() + this.ActiveEditor.Editor.SelectedText + global::Resources.StringTable.GK());
this.KeyHandler(System.Windows.Forms.Keys.F3);
int firstLine = this.GetMatchCount();
this.KeyHandler(System.Windows.Forms.Keys.F3);
int secondLine = this.GetMatchCount();
this.LogEntry(global::Resources.StringTable.aLB(), firstLine == 5 && secondLine == 15, firstLine + global::Resources.StringTable.KM() + secondLine);
this.KeyHandler(System.Windows.Forms.Keys.F3 | System.Windows.Forms.Keys.Shift);
int previousLine = this.GetMatchCount();
this.LogEntry(global::Resources.StringTable.aLb(), previousLine == 5, string.Concat(new object[]
{
previousLine
}));
this.Owner.SaveScreenshot(global::Resources.StringTable.GetString158(), this.ActiveEditor);
return null;
}
/// <summary>
/// Checks the find options in turn: checkbox 0, then checkbox 1 on its own, then the radio buttons.
/// Each option stays set after its check, so these states carry into Cleanup.
/// </summary>
public System.Windows.Forms.Form TestFindOptions()
{
System.Windows.Forms.Form findForm = this.ActiveEditor.FindWindow();
System.Windows.Forms.ComboBox comboBox = System.Linq.Enumerable.First<System.Windows.Forms.ComboBox>(System.Linq.Enumerable.OfType<System.Windows.Forms.ComboBox>(findForm.Controls));
System.Windows.Forms.Button button = System.Linq.Enumerable.First<System.Windows.Forms.Button>(System.Linq.Enumerable.OfType<System.Windows.Forms.Button>(findForm.Controls));
List<System.Windows.Forms.CheckBox> checkBoxes = System.Linq.Enumerable.ToList<System.Windows.Forms.CheckBox>(System.Linq.Enumerable.OfType<System.Windows.Forms.CheckBox>(findForm.Controls));
List<System.Windows.Forms.RadioButton> radioButtons = System.Linq.Enumerable.ToList<System.Windows.Forms.RadioButton>(System.Linq.Enumerable.OfType<System.Windows.Forms.RadioButton>(System.Linq.Enumerable.First<System.Windows.Forms.GroupBox>(System.Linq.Enumerable.OfType<System.Windows.Forms.GroupBox>(findForm.Controls)).Controls));
checkBoxes[0].Checked = true;
this.ActiveEditor.GoToLine(1, 1);
comboBox.Text = global::Resources.StringTable.aky();
button.PerformClick();
this.LogEntry(global::Resources.StringTable.aLC(), this.GetMatchCount() == 5, global::Resources.StringTable.aLA() + this.GetMatchCount());
checkBoxes[0].Checked = false;
checkBoxes[1].Checked = true;
this.ActiveEditor.GoToLine(1, 1);
comboBox.Text = global::Resources.StringTable.tO();
button.PerformClick();
this.LogEntry(global::Resources.StringTable.aLc(), this.GetMatchCount() == 6 && this.ActiveEditor.Editor.SelectedText == global::Resources.StringTable.tO(), global::Resources.StringTable.aLA() + this.GetMatchCount() + global::Resources.StringTable.aLa() + this.ActiveEditor.Editor.SelectedText + global::Resources.StringTable.GK());
checkBoxes[1].Checked = false;
radioButtons[0].Checked = true;
this.ActiveEditor.GoToLine(18, 1);
comboBox.Text = global::Resources.StringTable.aLD();
button.PerformClick();
this.LogEntry(global::Resources.StringTable.aLd(), this.GetMatchCount() == 16, global::Resources.StringTable.aLA() + this.GetMatchCount());
radioButtons[1].Checked = true;
comboBox.Text = global::Resources.StringTable.aLE();
button.PerformClick();
// This search is judged only by whether the editor's status text mentions the searched term.
this.LogEntry(global::Resources.StringTable.aLe(), this.ActiveEditor.StatusText().Contains(global::Resources.StringTable.aLE()), this.ActiveEditor.StatusText());
// After four searches with different terms, the combo's history must hold at least three entries.
this.LogEntry(global::Resources.StringTable.aLF(), comboBox.Items.Count >= 3, global::Resources.StringTable.aLA() + comboBox.Items.Count);
this.Owner.SaveScreenshot(global::Resources.StringTable.GetString159(), this.ActiveEditor);
return null;
}
/// <summary>
/// Clicks the last button on the find form and expects the form to be hidden. The &amp;&amp; means
/// F3 is sent only if the form is hidden, and F3 must still be handled afterwards. Then closes all
/// documents and removes the scratch file.
/// </summary>
public System.Windows.Forms.Form Cleanup()
{
System.Windows.Forms.Form findForm = this.ActiveEditor.FindWindow();
System.Linq.Enumerable.Last<System.Windows.Forms.Button>(System.Linq.Enumerable.OfType<System.Windows.Forms.Button>(findForm.Controls)).PerformClick();
this.LogEntry(global::Resources.StringTable.aLf(), !findForm.Visible && this.KeyHandler(System.Windows.Forms.Keys.F3), global::Resources.StringTable.GetString18());
// Iterates over a snapshot, so the loop is unaffected if CloseDocument removes entries from
// Documents.
foreach (CodeEditor document in System.Linq.Enumerable.ToList<CodeEditor>(this.Owner.Documents.Values))
{
this.Owner.CloseDocument(document);
}
// Any exception from the delete is ignored, so the cleanup step still returns.
try
{
System.IO.File.Delete(this.TempFilePath);
}
catch
{
}
return null;
}
}
}
}
