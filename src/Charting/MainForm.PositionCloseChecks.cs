/*
 * Partial MainForm part holding small nested classes that carry state into event handlers, timer
 * ticks and scripted steps. InitializeContext runs a scripted session: OnStepTick takes actions
 * from Steps one at a time on a timer, each step drives the UI or the API client and appends
 * results to Log, and after the last step the log is written under BasePath and the form closes.
 * AutoConfirmDialog records which server entries already exist in ExistingKeys, so
 * DeleteStaleFiles can later remove only the ones created since. ChartOverlayBuilder adds
 * indicators and drawing objects to the active chart and tracks them in its own lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using App;
using ZalvaRa.Terminal;
using Resources;

namespace Charting
{
	public partial class MainForm : Form
	{
		private sealed partial class InitializeContext
		{
			/// <summary>
			/// Builds a throwaway menu item and lets Host fill it. It then logs the item count, the
			/// first separator's index, up to four item texts, and the text of the item just after
			/// the separator. Example: six items with a separator at index 3 logs items[4]. With no
			/// separator, or one at the end, a fixed fallback string is logged instead.
			/// </summary>
			public void CaptureMenuState()
			{
				var menu = new ToolStripMenuItem(StringTable.GetString176());
				Host.PrepareDropDown(menu);
				menu.ShowDropDown();
				var items = menu.DropDownItems.Cast<ToolStripItem>().ToList();
				// FindIndex returns -1 when there is no separator, which the range check on the
				// next line handles.
				int separatorIndex = items.FindIndex(item => item is ToolStripSeparator);
				Log.AppendLine(StringTable.aTk() + items.Count + StringTable.aTL() + separatorIndex + StringTable.aTl() + string.Join(StringTable.jZ(), items.Take(4).Select(item => item.Text).ToArray()) + StringTable.aTM() + (separatorIndex >= 0 && separatorIndex + 1 < items.Count ? items[separatorIndex + 1].Text : StringTable.GetString239()));
				Log.AppendLine(StringTable.aTm() + Host.GetSortedSymbols().Count);
				menu.HideDropDown();
			}
			/// <summary>
			/// Every QuoteMonitor read is null-guarded, so the log still gets a line (false, 0,
			/// false) when no monitor exists. The screenshot is taken only when one exists. The
			/// second log line shows whether a live monitor exists after the toggle, giving a
			/// before/after pair.
			/// </summary>
			public void CaptureFormState()
			{
				Log.AppendLine(StringTable.aTN() + (Host.QuoteMonitor != null && !Host.QuoteMonitor.IsDisposed) + StringTable.aTn() + (Host.QuoteMonitor != null ? Host.QuoteMonitor.ItemCount : 0) + StringTable.aTO() + (Host.QuoteMonitor != null ? Host.QuoteMonitor.TopMost : false));
				if (Host.QuoteMonitor != null)
				{
					Program.SaveFormScreenshot(Host.QuoteMonitor, BasePath + StringTable.aTo());
				}
				Host.ToggleSymbolWindow();
				Log.AppendLine(StringTable.aTP() + (Host.QuoteMonitor != null && !Host.QuoteMonitor.IsDisposed));
			}
			public void TestListFiltering()
			{
				// Copies are taken so the values put back later are the ones from before the
				// temporary set was applied, even if the settings lists are changed in place
				// meanwhile.
				List<string> hiddenSymbols = new List<string>(Host.settings.GizliSemboller);
				List<string> symbolOrder = new List<string>(Host.settings.MwSira);
				// Take(5) yields fewer names when fewer symbols exist.
				List<string> setSymbols = Host.GetSortedSymbols().Take(5).Select(symbol => symbol.DefaultName).ToList();
				Host.settings.MwSetleri[StringTable.aTp()] = setSymbols;
				Host.ApplySymbolSet(StringTable.aTp());
				Log.AppendLine(StringTable.aTQ() + Host.GetSortedSymbols().Count + StringTable.GetString172() + string.Join(StringTable.fn(), Host.GetSortedSymbols().Select(symbol => symbol.Name).ToArray()) + StringTable.GetString174());
				// The temporary set is removed and the lists are restored before Save, so the
				// persisted settings do not keep the test set. RebuildSymbolList then refreshes
				// the list from the restored values.
				Host.settings.MwSetleri.Remove(StringTable.aTp());
				Host.settings.GizliSemboller = hiddenSymbols;
				Host.settings.MwSira = symbolOrder;
				Host.settings.Save();
				Host.RebuildSymbolList();
				Log.AppendLine(StringTable.aTq() + Host.GetSortedSymbols().Count);
			}
			/// <summary>
			/// With no symbols, only a log line is written. Otherwise it snapshots the keys of all
			/// current entries into ExistingKeys, posts a new entry priced 5% above the bid, and
			/// opens the edit dialog for it. A timer fills in a price 7% above the bid and confirms
			/// the dialog. Example: bid 100.00 with 2 decimals posts 105.00 and targets 107.00.
			/// </summary>
			public void AutoConfirmDialog()
			{
				Instrument instrument = Host.GetSortedSymbols().FirstOrDefault();
				if (instrument == null)
				{
					Log.AppendLine(StringTable.aTR());
					return;
				}
				foreach (object entry in JsonHelper.AsArray(JsonHelper.GetValue(JsonHelper.AsDictionary(Host.session.apiClient.Get(StringTable.Of())), StringTable.ll())))
				{
					ExistingKeys.Add(JsonHelper.GetString(JsonHelper.AsDictionary(entry), StringTable.Gs()));
				}
				Dictionary<string, object> response = JsonHelper.AsDictionary(Host.session.apiClient.Post(StringTable.Of(), new Dictionary<string, object> { { StringTable.dL(), instrument.DefaultName }, { StringTable.Gr(), Math.Round(instrument.Bid * 1.05, instrument.Decimals) } }));
				// The created entry may come back wrapped under a key; if that lookup yields null,
				// the response itself is treated as the entry.
				Dictionary<string, object> order = JsonHelper.AsDictionary(JsonHelper.GetValue(response, StringTable.aTr())) ?? response;
				// OutputPath holds the created entry's key here, which DeleteStaleFiles later
				// checks for in the refreshed list.
				OutputPath = JsonHelper.GetString(order, StringTable.Gs());
				Log.AppendLine(StringTable.aTS() + OutputPath + StringTable.aTs() + JsonHelper.GetDouble(order, StringTable.Gr()));
				Dictionary<string, object> edit = new Dictionary<string, object>
				{
					{ StringTable.Gs(), OutputPath },
					{ StringTable.dL(), instrument.DefaultName },
					{ StringTable.Gr(), JsonHelper.GetDouble(order, StringTable.Gr()) }
				};
				double targetValue = Math.Round(instrument.Bid * 1.07, instrument.Decimals);
				// The timer stops itself on its first tick, so it acts once, 800 ms after
				// starting. It is started before ShowEditDialog so its tick can act on the dialog
				// that call opens.
				Timer dialogTimer = new Timer { Interval = 800 };
				dialogTimer.Tick += delegate
				{
					dialogTimer.Stop();
					// The dialog is found among open forms by its translated title. If none
					// matches, a line is logged and nothing is set.
					Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == Translations.Translate(StringTable.gs()));
					if (dialog == null)
					{
						Log.AppendLine(StringTable.GetString4945());
						return;
					}
					NumericUpDown input = dialog.Controls.OfType<NumericUpDown>().First();
					Log.AppendLine(StringTable.GetString4946() + input.Value);
					input.Value = (decimal)targetValue;
					// Setting DialogResult on a form shown as a dialog closes it with OK, using
					// the value just written.
					dialog.DialogResult = DialogResult.OK;
				};
				dialogTimer.Start();
				Host.ShowEditDialog(edit);
				Log.AppendLine(StringTable.aTT() + targetValue);
			}
			public void DeleteStaleFiles()
			{
				// Entries that are not dictionaries are dropped, so every record below is
				// non-null.
				List<Dictionary<string, object>> records = (from entry in JsonHelper.AsArray(JsonHelper.GetValue(JsonHelper.AsDictionary(Host.session.apiClient.Get(StringTable.Of())), StringTable.ll()))
													   select JsonHelper.AsDictionary(entry) into record
													   where record != null
													   select record).ToList();
				// New records are those whose key was not present when AutoConfirmDialog took its
				// snapshot.
				List<Dictionary<string, object>> newRecords = records.Where(record => !ExistingKeys.Contains(JsonHelper.GetString(record, StringTable.Gs()))).ToList();
				Log.AppendLine(StringTable.aTt() + records.Any(record => JsonHelper.GetString(record, StringTable.Gs()) == OutputPath) + StringTable.aTU() + newRecords.Count + StringTable.aTs() + string.Join(StringTable.fn(), newRecords.Select(record => JsonHelper.GetDouble(record, StringTable.Gr()).ToString()).ToArray()) + StringTable.aTu() + ExistingKeys.Count + StringTable.aTV());
				foreach (Dictionary<string, object> item in records)
				{
					if (ExistingKeys.Contains(JsonHelper.GetString(item, StringTable.Gs())))
					{
						continue;
					}
					// Each delete is attempted separately and failures are swallowed, so one
					// failed delete does not stop the rest. The key is escaped because it becomes
					// part of the request path.
					try
					{
						Host.session.apiClient.Delete(StringTable.aPC() + Uri.EscapeDataString(JsonHelper.GetString(item, StringTable.Gs())));
					}
					catch
					{
					}
				}
				// Reloads the watched items once all deletes have been attempted.
				Host.ReloadWatchedItems();
			}
			/// <summary>
			/// Sets a layout, then, only when at least four charts exist, places the first three
			/// and hides the second. The slot summary is logged after each stage and a screenshot
			/// is saved. With fewer than four charts, only the layout, logs and screenshot happen.
			/// </summary>
			public void TestPositionClosing()
			{
				Host.SetChartLayout(StringTable.NZ());
				List<ChartPanel> charts = Host.chartHost2.Charts.ToList();
				Log.AppendLine(StringTable.aTv() + charts.Count);
				if (charts.Count >= 4)
				{
					Host.chartHost2.PlaceDocument(charts[0]);
					Host.chartHost2.PlaceDocument(charts[1]);
					Host.chartHost2.PlaceDocument(charts[2]);
				}
				Log.AppendLine(StringTable.aTW() + Host.chartHost2.SlotSummary);
				if (charts.Count >= 4)
				{
					Host.chartHost2.HideDocument(charts[1]);
				}
				Log.AppendLine(StringTable.aTw() + Host.chartHost2.SlotSummary);
				Program.SaveFormScreenshot(Host, BasePath + StringTable.aTX());
			}
			public void CloseAllPositions()
			{
				Host.chartHost2.CompactSlots();
				Log.AppendLine(StringTable.aTx() + Host.chartHost2.SlotSummary);
				Program.SaveFormScreenshot(Host, BasePath + StringTable.aTY());
				// ToList takes a snapshot, so the loop is unaffected if hiding a document changes
				// the Charts collection.
				foreach (ChartPanel chart in Host.chartHost2.Charts.ToList())
				{
					Host.chartHost2.HideDocument(chart);
				}
				Host.SetChartLayout(StringTable.fS());
			}
			/// <summary>
			/// The interval is reset to 1800 ms on every tick, whatever it started at. Once
			/// StepIndex reaches Steps.Count, the log is written (write errors ignored) and Host
			/// closes.
			/// </summary>
			public void OnStepTick(object sender, EventArgs e)
			{
				StepTimer.Interval = 1800;
				if (StepIndex >= Steps.Count)
				{
					StepTimer.Stop();
					try
					{
						File.WriteAllText(BasePath + StringTable.Hk(), Log.ToString());
					}
					catch
					{
					}
					Host.Close();
					return;
				}
				// The index advances before the step runs, so a step that throws is not retried.
				// The number logged on failure is 1-based: a failure in Steps[0] logs 1.
				Action step = Steps[StepIndex++];
				// The timer is stopped while the step runs, so no further tick starts another step
				// while a step that pumps messages is still running. Restarting afterwards places
				// 1800 ms between the end of one step and the start of the next.
				StepTimer.Stop();
				try
				{
					step();
				}
				catch (Exception ex)
				{
					Log.AppendLine(StringTable.aMO() + StepIndex + StringTable.ds() + ex.Message);
				}
				StepTimer.Start();
			}
		}
		/// <summary>
		/// Captures AddLogEntry's arguments so the call can run later through Run.
		/// </summary>
		private sealed class DeferredCall
		{
			public string Symbol;
			public string FromDate;
			public string ToDate;
			public MainForm Owner;
			public void Run()
			{
				Owner.AddLogEntry(Symbol, FromDate, ToDate);
			}
		}
		private sealed class FileEvalContext
		{
			public string FileName;
			public bool MatchesFileName(GostergeAyar setting)
			{
				// True only for custom indicator settings whose file name equals FileName,
				// ignoring case.
				return IndicatorCatalog.IsCustom(setting) && string.Equals(setting.Dosya, FileName, StringComparison.OrdinalIgnoreCase);
			}
		}
		private sealed class DropDownContext
		{
			public ToolStripMenuItem Menu;
			public MainForm Owner;
			/// <summary>
			/// Rebuilds the drop-down each time it is called: one item per cached file, a disabled
			/// placeholder when there are none, then a separator and a save-template item at the
			/// end.
			/// </summary>
			public void Populate(object sender, EventArgs e)
			{
				List<ToolStripItem> items = new List<ToolStripItem>();
				foreach (string file in ResultCache.GetCachedFiles())
				{
					// Each iteration of foreach gets its own file variable, so every item loads
					// its own file. ActiveDocument is read at click time, not when the menu is
					// built.
					items.Add(new ToolStripMenuItem(file.Replace(StringTable.aaC(), StringTable.ade()), IconFactory.GetIcon(StringTable.GetString261()), delegate (object itemSender, EventArgs itemArgs)
					{
						Owner.LoadGraphicFile(Owner.chartHost2.ActiveDocument, file);
					}));
				}
				if (items.Count == 0)
				{
					items.Add(new ToolStripMenuItem(Translations.Translate(StringTable.aFw())) { Enabled = false });
				}
				items.Add(new ToolStripSeparator());
				items.Add(new ToolStripMenuItem(Translations.Translate(StringTable.iT()), null, delegate (object itemSender, EventArgs itemArgs)
				{
					Owner.SaveNewTemplate();
				}));
				Menu.DropDownItems.Clear();
				Menu.DropDownItems.AddRange(items.ToArray());
			}
		}
		/// <summary>
		/// Shared state for the chart menu handlers below: the panel the menu was opened for and
		/// the form.
		/// </summary>
		private sealed class MenuContext
		{
			public ChartPanel Position;
			public MainForm Owner;
		}
		private sealed class OpenLinkHandler
		{
			public MenuContext Context;
			public string Link;
			public void OpenLink(object sender, EventArgs e)
			{
				// Passes Link, with a fixed category key, to ChartStorage.DeleteChart.
				ChartStorage.DeleteChart(StringTable.iv(), Link);
			}
		}
		private sealed class GraphicItemContext
		{
			public MenuContext Context;
			public string ItemName;
			public void Apply(object sender, EventArgs e)
			{
				Context.Owner.AppConfig(ItemName);
			}
		}
		private sealed class ChartMenuContext
		{
			public MenuContext Context;
			public ToolStripMenuItem HistoryMenu;
			/// <summary>
			/// Clears and refills the history menu on each call. A fetch exception shows its
			/// message as a single disabled item, and an empty result shows a disabled placeholder.
			/// </summary>
			public void Populate(object sender, EventArgs e)
			{
				HistoryMenu.DropDownItems.Clear();
				List<ChartDataLoader.SymbolInfo> records = null;
				try
				{
					records = ChartDataLoader.FetchSymbols(Context.Owner.session.apiClient, Context.Position.Settings.Kod);
				}
				catch (Exception ex)
				{
					HistoryMenu.DropDownItems.Add(new ToolStripMenuItem(ex.Message) { Enabled = false });
					return;
				}
				if (records.Count == 0)
				{
					HistoryMenu.DropDownItems.Add(new ToolStripMenuItem(Translations.Translate(StringTable.aTy())) { Enabled = false });
					return;
				}
				foreach (ChartDataLoader.SymbolInfo record in records)
				{
					// Timestamp is read as Unix seconds and shown in local time, so 0 shows the
					// local equivalent of 1970-01-01 00:00 UTC.
					HistoryMenu.DropDownItems.Add(new ToolStripMenuItem(record.Code + StringTable.GetString21() + DateTimeOffset.FromUnixTimeSeconds(record.Timestamp).LocalDateTime.ToString(StringTable.aiS()), null, delegate (object itemSender, EventArgs itemArgs)
					{
						Context.Owner.ApplyTemplate(Context.Position, record);
					}));
				}
			}
		}
		private sealed class DropDownPopulateHandler
		{
			public ToolStripMenuItem Menu;
			public MainForm Owner;
			public void PopulateDropDown(object sender, EventArgs e)
			{
				Owner.BuildTemplatesMenu(Menu.DropDownItems);
			}
		}
		private sealed class DropDownSaveHandler
		{
			public ToolStripMenuItem Menu;
			public MainForm Owner;
			public void SaveItems(object sender, EventArgs e)
			{
				Owner.BuildProfileMenu(Menu.DropDownItems);
			}
		}
		private sealed class ProfileContext
		{
			public string ProfileName;
			public MainForm Owner;
			public void SelectProfile(object sender, EventArgs e)
			{
				// Does nothing when the name is already the current profile. Otherwise it passes
				// the name to DeleteChart under a fixed category key.
				if (ProfileName == Owner.settings.Profil)
				{
					return;
				}
				ChartStorage.DeleteChart(StringTable.Jg(), ProfileName);
			}
		}
		private sealed class ProfileDeleteHandler
		{
			public string ProfileName;
			public MainForm Owner;
			public void RemoveProfile(object sender, EventArgs e)
			{
				Owner.ChangeProfile(ProfileName);
			}
		}
		private sealed class DialogHolder
		{
			/// <summary>
			/// Lets the picker handlers reach the dialog window through a shared reference.
			/// </summary>
			public Form Window;
		}
		private sealed class GraphicPickerHandlers
		{
			public DialogHolder Holder;
			public ListBox ProfileList;
			public Action OnDeleted;
			/// <summary>
			/// Refills the list from storage and selects the first name when any exist, so the
			/// delete and confirm handlers have a selection to act on.
			/// </summary>
			public void LoadProfiles()
			{
				ProfileList.Items.Clear();
				foreach (string name in ChartStorage.ListNames(StringTable.Jh()))
				{
					ProfileList.Items.Add(name);
				}
				if (ProfileList.Items.Count > 0)
				{
					ProfileList.SelectedIndex = 0;
				}
			}
			/// <summary>
			/// Without a selection nothing happens. Otherwise it asks a yes/no question naming the
			/// entry, and only on Yes deletes it and calls OnDeleted.
			/// </summary>
			public void DeleteSelected(object sender, EventArgs e)
			{
				if (ProfileList.SelectedItem != null)
				{
					if (MessageDialogs.Show(Holder.Window, Translations.Translate(StringTable.Fl()) + StringTable.GetString323() + ProfileList.SelectedItem + StringTable.iu(), Holder.Window.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						ChartStorage.DeleteChart(StringTable.Jh(), (string)ProfileList.SelectedItem);
						OnDeleted();
					}
				}
			}
			public void ConfirmSelection(object sender, EventArgs e)
			{
				if (ProfileList.SelectedItem != null)
				{
					// Setting DialogResult before Close lets the caller see OK. Without a
					// selection the window stays open.
					Holder.Window.DialogResult = DialogResult.OK;
					Holder.Window.Close();
				}
			}
		}
		private sealed class DataLoadRequest
		{
			public string ErrorText;
			public string Name;
			public Dictionary<string, object> Parameters;
			public MainForm Owner;
			/// <summary>
			/// IsRunning is cleared even when the form is closing, so the load is never left marked
			/// as running. A closing form then skips every other update.
			/// </summary>
			public void Activate()
			{
				Owner.IsRunning = false;
				if (Owner.IsClosing)
				{
					return;
				}
				Owner.ProfileCode = Name;
				// Non-null Parameters means success: data and load time (Unix milliseconds) are
				// stored and the error is cleared. On failure only the error text changes, and
				// earlier ProfileData stays.
				if (Parameters != null)
				{
					Owner.ProfileData = Parameters;
					Owner.ProfileError = null;
					Owner.ProfileLoadedAt = GetUnixTimeMilliseconds();
					Owner.lastValue = Owner.ReadLatestDouble();
				}
				else
				{
					Owner.ProfileError = ErrorText;
				}
				Owner.RefreshListView();
			}
		}
		private sealed class RunContext
		{
			public string OutputFolder;
			public StringBuilder Log;
			public Action<int> ProgressReporter;
			public MainForm Owner;
			public void LogEntry(string name, bool passed, string detail)
			{
				// Picks a pass or fail prefix and wraps the detail only when it is non-empty.
				Log.AppendLine((passed ? StringTable.ahz() : StringTable.ahZ()) + name + (string.IsNullOrEmpty(detail) ? StringTable.GetString18() : StringTable.aIA() + detail + StringTable.GetString171()));
			}
			/// <summary>
			/// Reports 300 to the progress callback, saves a full-form screenshot, and then writes
			/// a second image cropped to BackupWorkspace. Any failure in the crop is logged, and
			/// the full screenshot is kept.
			/// </summary>
			public void CaptureScreenshot(string name)
			{
				ProgressReporter(300);
				string imagePath = Path.Combine(OutputFolder, name + StringTable.GetString164());
				Program.SaveFormScreenshot(Owner, imagePath);
				try
				{
					Owner.RectangleToScreen(Owner.ClientRectangle);
					// The crop origin is the workspace's screen position minus the form's outer
					// position. Example: form at (100,50) and workspace at (108,131) crops from
					// (8,81) at the workspace's size.
					Rectangle area = Owner.BackupWorkspace.RectangleToScreen(Owner.BackupWorkspace.ClientRectangle);
					Rectangle bounds = new Rectangle(Owner.Left, Owner.Top, Owner.Width, Owner.Height);
					// The loaded bitmap is disposed after cropping, which also releases the lock
					// Image.FromFile keeps on the file.
					using (Bitmap image = (Bitmap)Image.FromFile(imagePath))
					{
						using (Bitmap cropped = image.Clone(new Rectangle(area.X - bounds.X, area.Y - bounds.Y, area.Width, area.Height), image.PixelFormat))
						{
							cropped.Save(Path.Combine(OutputFolder, name + StringTable.aEe()));
						}
					}
				}
				catch (Exception ex)
				{
					Log.AppendLine(StringTable.aTZ() + ex.Message);
				}
			}
		}
		private sealed class ListItemFilter
		{
			public RunContext Capturer;
			public string Filter;
			public bool Matches(ListViewItem item)
			{
				// Compares the third column's text with an ordinal, case-sensitive Contains. Items
				// with fewer than three sub-items are tested against a fixed string instead.
				return (item.SubItems.Count > 2 ? item.SubItems[2].Text : StringTable.GetString18()).Contains(Filter);
			}
		}
		private sealed partial class ChartOverlayBuilder
		{
			public string ReportPrefix;
			/// <summary>
			/// Named actions in the order AddEntry appended them.
			/// </summary>
			public List<KeyValuePair<string, Action>> Entries;
			public Form ChartWindow;
			public List<GostergeAyar> Indicators;
			public List<NesneAyar> Objects;
			public Action<ChartPanel, string> Annotator;
			public int Offset;
			public Timer StepTimer;
			public MainForm Owner;
			public void AddEntry(string name, Action action)
			{
				Entries.Add(new KeyValuePair<string, Action>(name, action));
			}
			public void ApplySetting(ChartPanel chart, string name)
			{
				// Tracks each created setting in Indicators so ClearIndicators can remove it
				// later.
				GostergeAyar setting = IndicatorCatalog.CreateSettings(name);
				Indicators.Add(setting);
				chart.AddIndicator(setting);
			}
			public void BuildBaseIndicators()
			{
				ChartPanel chart = Owner.chartHost2.ActiveDocument;
				Owner.SetActiveTimeframe(StringTable.FX());
				Annotator(chart, StringTable.tW());
				Annotator(chart, StringTable.tX());
				Annotator(chart, StringTable.tx());
				Annotator(chart, StringTable.tY());
			}
			/// <summary>
			/// Iterates over a copy, so the loop stays valid if RemoveIndicator also changes
			/// Indicators. It then clears the tracking list, adds four further entries through
			/// Annotator and turns the data window back on.
			/// </summary>
			public void ClearIndicators()
			{
				ChartPanel chart = Owner.chartHost2.ActiveDocument;
				foreach (GostergeAyar setting in new List<GostergeAyar>(Indicators))
				{
					chart.RemoveIndicator(setting);
				}
				Indicators.Clear();
				Annotator(chart, StringTable.tW());
				Annotator(chart, StringTable.nq());
				Annotator(chart, StringTable.ty());
				Annotator(chart, StringTable.tZ());
				Owner.settings.VeriPenceresiAcik = true;
				Owner.UpdateViewVisibility();
			}
			/// <summary>
			/// Hides the data window and, when the series has at least 60 bars, adds drawing
			/// objects anchored to fixed offsets from the last bar. With fewer than 60 bars it
			/// returns after hiding.
			/// </summary>
			public void DrawAnnotations()
			{
				ChartPanel chart = Owner.chartHost2.ActiveDocument;
				Owner.settings.VeriPenceresiAcik = false;
				Owner.UpdateViewVisibility();
				List<Candle> candles = chart.Series.Bars;
				int count = candles.Count;
				if (count < 60)
				{
					return;
				}
				// High and low span the last 60 bars; the largest offset used below is 55, so
				// every index stays inside that window. Example: high 120 and low 100 give a
				// midpoint of 110.
				double high = double.MinValue;
				double low = double.MaxValue;
				for (int index = count - 60; index < count; index++)
				{
					high = Math.Max(high, candles[index].H);
					low = Math.Min(low, candles[index].L);
				}
				Action<NesneAyar> addObject = delegate (NesneAyar setting)
				{
					Objects.Add(setting);
				};
				addObject(new NesneAyar
				{
					Tur = StringTable.GetString121(),
					T1 = candles[count - 55].Ts,
					P1 = candles[count - 55].L,
					T2 = candles[count - 20].Ts,
					P2 = candles[count - 20].H,
					SagaUzat = true,
					Stil = 1
				});
				addObject(new NesneAyar
				{
					Tur = StringTable.GetString120(),
					P1 = (high + low) / 2,
					Renk = Color.Orange.ToArgb(),
					Stil = 2
				});
				addObject(new NesneAyar
				{
					Tur = StringTable.GetString119(),
					T1 = candles[count - 30].Ts
				});
				addObject(new NesneAyar
				{
					Tur = StringTable.GetString129(),
					T1 = candles[count - 50].Ts,
					P1 = low,
					T2 = candles[count - 10].Ts,
					P2 = high,
					Renk = Color.Gold.ToArgb(),
					FiboSeviye = new double[] { 0, 38.2, 50, 61.8, 78.6, 100 }
				});
				addObject(new NesneAyar
				{
					Tur = StringTable.GetString139(),
					T1 = candles[count - 45].Ts,
					P1 = high,
					T2 = candles[count - 40].Ts,
					P2 = (high + low) / 2,
					Renk = Color.Purple.ToArgb()
				});
				addObject(new NesneAyar
				{
					Tur = StringTable.GetString141(),
					T1 = candles[count - 38].Ts,
					P1 = high,
					T2 = candles[count - 33].Ts,
					P2 = (high + low) / 2,
					Renk = Color.Cyan.ToArgb()
				});
				addObject(new NesneAyar
				{
					Tur = StringTable.GetString140(),
					T1 = candles[count - 31].Ts,
					P1 = high,
					T2 = candles[count - 26].Ts,
					P2 = (high + low) / 2,
					Renk = Color.Lime.ToArgb()
				});
				addObject(new NesneAyar
				{
					Tur = StringTable.GetString150(),
					T1 = candles[count - 25].Ts,
					P1 = high,
					Metin = StringTable.aTz(),
					Renk = Color.White.ToArgb()
				});
				addObject(new NesneAyar
				{
					Tur = StringTable.GetString144(),
					T1 = candles[count - 15].Ts,
					P1 = low
				});
				// Objects[0] is the first object added here only when the list started empty.
				// Invalidate repaints the chart with the new selection.
				chart.SelectedObject = Objects[0];
				chart.Invalidate();
			}
			public void ShowWindow()
			{
				// Opens a modeless settings form, owned by Owner, for the second tracked
				// indicator, so Indicators must hold at least two entries.
				ChartWindow = new SettingsForm(Indicators[1]);
				ChartWindow.Show(Owner);
			}
		}
	}
}
