/*
 * Drives scripted walkthroughs of the main window, each advanced by a WinForms timer.
 * ChartOverlayBuilder runs a list of keyed actions, screenshots the result of each one and then
 * writes a list-view column report. ScanContext runs a queue of order-window checks against row
 * dictionaries, retrying each check on later ticks until it returns true or its timeout passes.
 * TestRunner runs named steps, inspects and closes the form each step opens, and logs the colour
 * issues found. ContrastChecker walks a control tree and records colour warnings. Each helper
 * keeps its shared state in public fields that its caller must set before the first tick.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using App;
using ZalvaRa.Terminal;
using Resources;

namespace Charting;

public partial class MainForm : Form
{
	private sealed partial class ChartOverlayBuilder
	{
		/// <summary>
		/// The row builder is bound to the active chart before the dialog is built, so that
		/// BuildIndicatorRows lists that chart's indicators. ChartWindow must already be set here,
		/// because it is closed without a null check.
		/// </summary>
		public void ShowPreviewForm()
		{
			IndicatorRowBuilder rows = new IndicatorRowBuilder();
			rows.Runner = this;
			ChartWindow.Close();
			rows.Sheet = Owner.chartHost2.ActiveDocument;
			// The picker has two columns, 220 and 160 pixels wide. Its row source is
			// BuildIndicatorRows, and its two callbacks, HandleReady and HandleDone, do nothing.
			ChartWindow = new ItemPickerDialog(StringTable.Em(), new ColumnSpec[2]
			{
				ColumnSpec.Create(StringTable.eL(), 220),
				ColumnSpec.Create(StringTable.el(), 160)
			}, rows.BuildIndicatorRows, HandleReady, HandleDone);
			ChartWindow.Show(Owner);
		}

		/// <summary>
		/// Opens the settings form for the element at index 3 of Objects, so Objects must hold at
		/// least four entries when this runs.
		/// </summary>
		public void ShowObjectEditor()
		{
			ChartWindow.Close();
			ChartWindow = new ObjectSettingsForm(Objects[3], Owner.chartHost2.ActiveDocument.Instrument, null);
			ChartWindow.Show(Owner);
		}

		/// <summary>
		/// Closes the open window and then removes every setting in Indicators and Objects from the
		/// active chart. Anything ObjectAdder registered is therefore taken off the chart again.
		/// </summary>
		public void ApplyChanges()
		{
			ChartWindow.Close();
			ChartWindow = null;
			ChartPanel chart = Owner.chartHost2.ActiveDocument;
			foreach (GostergeAyar indicator in Indicators)
			{
				chart.RemoveIndicator(indicator);
			}
			foreach (NesneAyar item in Objects)
			{
				chart.RemoveObject(item);
			}
		}

		/// <summary>
		/// Unlike the other Show methods, this one does not close the previous ChartWindow before
		/// replacing it.
		/// </summary>
		public void ShowOverlayForm()
		{
			ChartWindow = Owner.BuildSelectionDialog();
			ChartWindow.Show(Owner);
		}

		/// <summary>
		/// The only window method that tolerates a null ChartWindow. It closes, disposes and clears
		/// the window, so a second call does nothing.
		/// </summary>
		public void CloseActiveForm()
		{
			if (ChartWindow != null)
			{
				ChartWindow.Close();
				ChartWindow.Dispose();
				ChartWindow = null;
			}
		}

		/// <summary>
		/// Each tick first screenshots the outcome of the entry run on the previous tick, then
		/// advances. A negative Offset skips the capture, so a run that starts below zero executes
		/// its first entry before any screenshot is taken.
		/// </summary>
		public void OnTimerTick(object sender, EventArgs e)
		{
			if (Offset >= 0)
			{
				// The visible ChartWindow is captured if there is one, otherwise the main form.
				// The entry key goes into the file name only when it is non-empty.
				Program.SaveFormScreenshot((ChartWindow != null && ChartWindow.Visible) ? ChartWindow : Owner, (Entries[Offset].Key.Length == 0) ? (ReportPrefix + StringTable.GetString164()) : (ReportPrefix + StringTable.GetString239() + Entries[Offset].Key + StringTable.GetString164()));
			}
			Offset++;
			if (Offset >= Entries.Count)
			{
				StepTimer.Stop();
				StringBuilder stringBuilder = new StringBuilder();
				int missingCount = 0;
				int filledCount = 0;
				// A list item counts as missing when its sub-item at index 6 is empty. Only the
				// first ten missing keys are listed, but all of them are counted: with 25 missing
				// items the report shows 10 key lines and a count of 25.
				foreach (KeyValuePair<string, ListViewItem> item in Owner.ListItemsByKey)
				{
					if (item.Value.SubItems[6].Text.Length == 0)
					{
						missingCount++;
						if (missingCount <= 10)
						{
							stringBuilder.AppendLine(StringTable.GetString4732() + item.Key);
						}
					}
					else
					{
						filledCount++;
					}
				}
				// The summary is inserted at position 0 after the loop, because the totals are
				// only known once every item has been visited, yet they must head the report.
				stringBuilder.Insert(0, StringTable.GetString4733() + filledCount + StringTable.GetString4734() + missingCount + StringTable.GetString327());
				SortableListView[] listViews = new SortableListView[11]
				{
					Owner.PrimaryPane,
					Owner.detailList,
					Owner.DockLeft,
					Owner.ExposureGrid,
					Owner.DockTop,
					Owner.DockBottom,
					Owner.DockCenter,
					Owner.DockFloating,
					Owner.DockHidden,
					Owner.ExpertsLogGrid,
					Owner.JournalGrid
				};
				// For each of the eleven list views, the column widths are summed and compared
				// with the client width. The last format argument is true when the columns
				// overflow; for example, widths 120 + 200 + 150 = 470 against a client width of
				// 450 give true.
				for (int i = 0; i < listViews.Length; i++)
				{
					SortableListView list = listViews[i];
					int totalColumnWidth = 0;
					foreach (ColumnHeader column in list.Columns)
					{
						totalColumnWidth += column.Width;
					}
					stringBuilder.AppendLine(string.Format(StringTable.GetString4735(), list.StateKey, list.AutoFit(), totalColumnWidth, list.ClientSize.Width, totalColumnWidth > list.ClientSize.Width));
				}
				// A failed write is swallowed, so the main form still closes and the run still
				// ends.
				try
				{
					File.WriteAllText(ReportPrefix + StringTable.GetString4736(), stringBuilder.ToString());
				}
				catch
				{
				}
				Owner.Close();
			}
			else
			{
				// The action runs after Offset has advanced, so the next tick's screenshot is
				// named after this entry. The 1500 ms interval gives the action time to take
				// effect before that capture.
				Entries[Offset].Value();
				StepTimer.Interval = 1500;
			}
		}

		private static void HandleReady(object item)
		{
		}

		private static void HandleDone(object item)
		{
		}

		/// <summary>
		/// Names each new object uniquely for its type and registers it both in Runner.Objects and
		/// on the chart. This lets ApplyChanges, which iterates Objects, remove it again.
		/// </summary>
		private sealed class ObjectAdder
		{
			public ChartOverlayBuilder Runner;

			public ChartPanel Sheet;

			public void AddObject(NesneAyar setting)
			{
				setting.Ad = ChartObjectTypes.MakeUniqueName(setting.Tur);
				Runner.Objects.Add(setting);
				Sheet.Settings.Nesneler.Add(setting);
			}
		}

		private sealed class IndicatorRowBuilder
		{
			public ChartOverlayBuilder Runner;

			public ChartPanel Sheet;

			/// <summary>
			/// Builds one row per indicator on Sheet and returns an empty list if there are none.
			/// The row key is the indicator setting itself. The second column holds one of two
			/// translated texts, chosen by whether the catalog marks the indicator as drawn in a
			/// separate pane.
			/// </summary>
			public List<KeyValuePair<object, string[]>> BuildIndicatorRows()
			{
				List<KeyValuePair<object, string[]>> list = new List<KeyValuePair<object, string[]>>();
				foreach (GostergeAyar gostergeler in Sheet.Settings.Gostergeler)
				{
					list.Add(new KeyValuePair<object, string[]>(gostergeler, new string[2]
					{
						IndicatorCatalog.BuildLabel(gostergeler),
						Translations.Translate(IndicatorCatalog.GetInfo(gostergeler).SeparatePane ? StringTable.aDV() : StringTable.aDu())
					}));
				}
				return list;
			}
		}
	}

	private sealed class ButtonHandler
	{
		public ChartOverlayBuilder Runner;

		public int ProgressValue;

		/// <summary>
		/// Shows page 0 of Workspace and the page numbered ProgressValue of BackupWorkspace; the
		/// index is passed through without any range check.
		/// </summary>
		public void UpdateProgress()
		{
			Runner.Owner.Workspace.SelectPage(0);
			Runner.Owner.BackupWorkspace.SelectPage(ProgressValue);
		}
	}

	/// <summary>
	/// Holds the state for one check run driven by OnCheckTick. Rows are dictionaries whose key is
	/// read with the same field name everywhere. SeenKeys holds the keys present before the checks
	/// begin, so the later queries only match rows that appeared during the run.
	/// </summary>
	private sealed class ScanContext
	{
		public string ReportName;

		public string OutputFolder;

		public StringBuilder Log;

		public int PassCount;

		public int FailCount;

		/// <summary>
		/// The check methods report through this delegate. AppendLogLine has the matching signature
		/// and is the method that updates PassCount and FailCount.
		/// </summary>
		public Action<string, bool, string> Logger;

		public Instrument Instrument;

		public TradeForm ActiveWindow;

		public Dictionary<string, object> SelectedRow;

		public Dictionary<string, object> PendingRow;

		public HashSet<string> SeenKeys;

		public Func<IEnumerable<Dictionary<string, object>>> GetPrimaryRows;

		public Func<IEnumerable<Dictionary<string, object>>> GetSecondaryRows;

		public Action<string> StatusReporter;

		public Func<string, bool> Confirm;

		/// <summary>
		/// Processed in order by OnCheckTick, with CheckIndex as the cursor and CheckStart as the
		/// time the current check began.
		/// </summary>
		public List<DeferredAction> Checks;

		public int CheckIndex;

		public DateTime CheckStart;

		public Timer CheckTimer;

		public MainForm Owner;

		/// <summary>
		/// Increments exactly one of the two counters. The detail separator and text are appended
		/// only when detail is non-null; otherwise a fixed ending follows the name.
		/// </summary>
		public void AppendLogLine(string name, bool passed, string detail)
		{
			if (passed)
			{
				PassCount++;
			}
			else
			{
				FailCount++;
			}
			Log.AppendLine((passed ? StringTable.GetString4738() : StringTable.GetString4737()) + name + ((detail != null) ? (StringTable.apm() + detail) : StringTable.GetString18()));
		}

		/// <summary>
		/// Does nothing when there is no live window, so a screenshot request after a window has
		/// closed is silently skipped.
		/// </summary>
		public void SaveScreenshot(string name)
		{
			if (ActiveWindow != null && !ActiveWindow.IsDisposed)
			{
				Program.SaveFormScreenshot(ActiveWindow, Path.Combine(OutputFolder, name + StringTable.GetString164()));
			}
		}

		/// <summary>
		/// Returns false while no window is open or the window is busy, so the timer retries on the
		/// next tick. Otherwise the check passes when the status text contains the translated
		/// marker. The window is then closed and cleared, and background work is queued.
		/// </summary>
		public bool CompleteCheck(string name)
		{
			if (ActiveWindow == null || ActiveWindow.IsBusy)
			{
				return false;
			}
			string statusText = ActiveWindow.StatusText;
			bool passed = statusText.Contains(Translations.Translate(StringTable.GL()));
			Logger(name, passed, statusText);
			StatusReporter(name + StringTable.GetString4739());
			ActiveWindow.Close();
			ActiveWindow = null;
			Owner.QueueBackgroundWork();
			return true;
		}

		/// <summary>
		/// The timeout is stored in Priority, which OnCheckTick reads as a number of seconds.
		/// </summary>
		public void AddCheck(string label, int timeout, Func<bool> condition)
		{
			Checks.Add(new DeferredAction
			{
				Label = label,
				Condition = condition,
				Priority = timeout
			});
		}

		/// <summary>
		/// Returns false, and leaves SeenKeys unset, when StateMap or Instrument is missing. Keys
		/// from both row sources are merged into one set, so a key present in both sources is
		/// counted once in the logged total.
		/// </summary>
		public bool LoadSeenKeys()
		{
			if (Owner.StateMap == null || Instrument == null)
			{
				return false;
			}
			SeenKeys = new HashSet<string>(from row in GetPrimaryRows().Concat(GetSecondaryRows())
				select JsonHelper.GetString(row, StringTable.Gs()));
			Log.AppendLine(StringTable.aPN() + Instrument.DefaultName + StringTable.GetString4740() + Instrument.FormatPrice(Instrument.Bid) + StringTable.GetString4741() + SeenKeys.Count);
			return true;
		}

		/// <summary>
		/// Prefills the window with 0.02 as the first numeric value and zero for the rest; the
		/// status message is reported before any order is placed.
		/// </summary>
		public bool StartPriceCheck()
		{
			ActiveWindow = Owner.OpenOrderWindow(Instrument, StringTable.gq());
			ActiveWindow.Prefill(StringTable.gq(), 0.02, 0.0, 0.0, 0.0);
			StatusReporter(StringTable.GetString4742());
			return true;
		}

		/// <summary>
		/// Always reports done, so the check advances on the same tick that PlaceOrder is called.
		/// </summary>
		public bool AcceptWindow()
		{
			ActiveWindow.PlaceOrder(1);
			return true;
		}

		/// <summary>
		/// The CheckStep methods each pass a fixed prompt to Confirm, and its answer decides
		/// whether the check finishes on this tick.
		/// </summary>
		public bool CheckStepOne()
		{
			return Confirm(StringTable.GetString4743());
		}

		/// <summary>
		/// Picks the first unseen primary row for this instrument whose field equals 0.01 within
		/// 1e-9, because an exact comparison of doubles could miss it. With no match, background
		/// work is queued and false is returned, so the search repeats until the timeout. The
		/// logged pass flag records whether ColumnItemsByGroup has an entry for the instrument
		/// name.
		/// </summary>
		public bool FindFirstMatchingRow()
		{
			SelectedRow = (from row in GetPrimaryRows()
				where !SeenKeys.Contains(JsonHelper.GetString(row, StringTable.Gs())) && JsonHelper.GetString(row, StringTable.dL()) == Instrument.DefaultName && Math.Abs(JsonHelper.GetDouble(row, StringTable.GetString353()) - 0.01) < 1E-09
				select row).FirstOrDefault();
			if (SelectedRow == null)
			{
				Owner.QueueBackgroundWork();
				return false;
			}
			Logger(StringTable.GetString4744(), Owner.ColumnItemsByGroup.ContainsKey(Instrument.DefaultName), StringTable.JL() + JsonHelper.GetString(SelectedRow, StringTable.GT()) + StringTable.GetString4745() + JsonHelper.GetDouble(SelectedRow, StringTable.GetString353()));
			return true;
		}

		/// <summary>
		/// The chart is activated only if one shows this instrument; the screenshot is taken either
		/// way.
		/// </summary>
		public bool CaptureChartView()
		{
			Owner.BackupWorkspace.SelectPage(0);
			ChartPanel chart = Owner.chartHost2.Charts.FirstOrDefault((ChartPanel panel) => panel.Instrument == Instrument);
			if (chart != null)
			{
				Owner.chartHost2.CurrentLayout = StringTable.fS();
				Owner.chartHost2.ActivateDocument(chart);
			}
			Program.SaveFormScreenshot(Owner, Path.Combine(OutputFolder, StringTable.GetString4746()));
			return true;
		}

		/// <summary>
		/// The bid is read once, before the window opens, and the band is placed 0.005 either side
		/// of it, rounded to the instrument's decimals. For example, a bid of 1.08534 with 5
		/// decimals gives 1.08034 and 1.09034.
		/// </summary>
		public bool SetTargetBand()
		{
			double bidPrice = Instrument.Bid;
			ActiveWindow = Owner.OpenOrderWindowForRow(SelectedRow, StringTable.nl());
			ActiveWindow.Prefill(StringTable.nl(), 0.0, Math.Round(bidPrice - 0.005, Instrument.Decimals), Math.Round(bidPrice + 0.005, Instrument.Decimals), 0.0);
			StatusReporter(StringTable.GetString4747());
			return true;
		}

		public bool ResetWindowState()
		{
			ActiveWindow.PlaceOrder(0);
			return true;
		}

		public bool CheckNextStep()
		{
			return Confirm(StringTable.GetString4748());
		}

		/// <summary>
		/// Re-reads the primary rows to get a fresh copy of the selected row by key, and waits
		/// until its GW field is positive. The fresh dictionary then replaces SelectedRow, so later
		/// steps see the updated values.
		/// </summary>
		public bool SelectAboveLimitRow()
		{
			Dictionary<string, object> currentRow = GetPrimaryRows().FirstOrDefault((Dictionary<string, object> row) => JsonHelper.GetString(row, StringTable.Gs()) == JsonHelper.GetString(SelectedRow, StringTable.Gs()));
			if (currentRow == null || JsonHelper.GetDouble(currentRow, StringTable.GW()) <= 0.0)
			{
				Owner.QueueBackgroundWork();
				return false;
			}
			Logger(StringTable.GetString4749(), arg2: true, StringTable.GetString4750() + JsonHelper.GetDouble(currentRow, StringTable.GW()) + StringTable.GetString4751() + JsonHelper.GetDouble(currentRow, StringTable.Gw()));
			SelectedRow = currentRow;
			return true;
		}

		/// <summary>
		/// Opens, prefills and places in a single step. The -1 values fill the two middle price
		/// slots that SetTargetBand filled with the band.
		/// </summary>
		public bool SetLimitAndAdvance()
		{
			ActiveWindow = Owner.OpenOrderWindowForRow(SelectedRow, StringTable.nL());
			ActiveWindow.Prefill(StringTable.nL(), 0.01, -1.0, -1.0, 0.0);
			StatusReporter(StringTable.GetString4752());
			ActiveWindow.PlaceOrder(0);
			return true;
		}

		public bool CheckStepTwo()
		{
			return Confirm(StringTable.GetString4753());
		}

		/// <summary>
		/// Searches both row sources for any unseen row of this instrument. The old and new rows
		/// are logged before SelectedRow moves to the new one.
		/// </summary>
		public bool SelectNextRow()
		{
			Dictionary<string, object> nextRow = (from row in GetPrimaryRows().Concat(GetSecondaryRows())
				where !SeenKeys.Contains(JsonHelper.GetString(row, StringTable.Gs())) && JsonHelper.GetString(row, StringTable.dL()) == Instrument.DefaultName
				select row).FirstOrDefault();
			if (nextRow == null)
			{
				Owner.QueueBackgroundWork();
				return false;
			}
			Logger(StringTable.GetString4754(), arg2: true, StringTable.JL() + JsonHelper.GetString(SelectedRow, StringTable.GT()) + StringTable.GetString4755() + JsonHelper.GetString(nextRow, StringTable.GT()) + StringTable.GetString4745() + JsonHelper.GetDouble(nextRow, StringTable.GetString353()));
			SelectedRow = nextRow;
			return true;
		}

		/// <summary>
		/// Repeats SetLimitAndAdvance for the new SelectedRow, but without a status report.
		/// </summary>
		public bool RefocusWindow()
		{
			ActiveWindow = Owner.OpenOrderWindowForRow(SelectedRow, StringTable.nL());
			ActiveWindow.Prefill(StringTable.nL(), 0.01, -1.0, -1.0, 0.0);
			ActiveWindow.PlaceOrder(0);
			return true;
		}

		public bool CheckStepThree()
		{
			return Confirm(StringTable.GetString4756());
		}

		/// <summary>
		/// Uses the same filter as FindFirstMatchingRow and succeeds only once no such row remains,
		/// retrying on later ticks until then.
		/// </summary>
		public bool VerifyNoDuplicates()
		{
			if (GetPrimaryRows().Any((Dictionary<string, object> row) => !SeenKeys.Contains(JsonHelper.GetString(row, StringTable.Gs())) && JsonHelper.GetString(row, StringTable.dL()) == Instrument.DefaultName && Math.Abs(JsonHelper.GetDouble(row, StringTable.GetString353()) - 0.01) < 1E-09))
			{
				Owner.QueueBackgroundWork();
				return false;
			}
			Logger(StringTable.GetString4757(), arg2: true, null);
			return true;
		}

		/// <summary>
		/// The last prefill value is the ask plus 0.01, rounded to the instrument's decimals; for
		/// example, an ask of 1.2345 with 4 decimals gives 1.2445.
		/// </summary>
		public bool OpenCorrectionWindow()
		{
			ActiveWindow = Owner.OpenOrderWindow(Instrument, StringTable.Jz());
			ActiveWindow.Prefill(StringTable.Jz(), 0.01, 0.0, 0.0, Math.Round(Instrument.Ask + 0.01, Instrument.Decimals));
			StatusReporter(StringTable.GetString4758());
			ActiveWindow.PlaceOrder(-1);
			return true;
		}

		public bool CheckStepFour()
		{
			return Confirm(StringTable.GetString4759());
		}

		/// <summary>
		/// Searches only the secondary rows. The chosen dictionary is flagged by setting a field to
		/// true, which changes the row object returned by GetSecondaryRows.
		/// </summary>
		public bool SelectPendingRow()
		{
			PendingRow = (from row in GetSecondaryRows()
				where !SeenKeys.Contains(JsonHelper.GetString(row, StringTable.Gs())) && JsonHelper.GetString(row, StringTable.dL()) == Instrument.DefaultName
				select row).FirstOrDefault();
			if (PendingRow == null)
			{
				Owner.QueueBackgroundWork();
				return false;
			}
			PendingRow[StringTable.fG()] = true;
			Logger(StringTable.GetString4760(), arg2: true, JsonHelper.GetString(PendingRow, StringTable.GR()) + StringTable.GetString4761() + JsonHelper.GetDouble(PendingRow, StringTable.Gr()) + StringTable.GetString4762() + Instrument.FormatPrice(Instrument.Bid));
			return true;
		}

		/// <summary>
		/// The last prefill value is the pending row's price plus 0.001, rounded; for example,
		/// 1.25000 with 5 decimals gives 1.25100.
		/// </summary>
		public bool OpenPendingWindow()
		{
			ActiveWindow = Owner.OpenOrderWindowForRow(PendingRow, StringTable.nM());
			ActiveWindow.Prefill(StringTable.nM(), 0.0, -1.0, -1.0, Math.Round(JsonHelper.GetDouble(PendingRow, StringTable.Gr()) + 0.001, Instrument.Decimals));
			StatusReporter(StringTable.GetString4763());
			ActiveWindow.PlaceOrder(0);
			return true;
		}

		public bool CheckStepFive()
		{
			return Confirm(StringTable.GetString4764());
		}

		/// <summary>
		/// The prices of the old and new rows are logged, the new row is flagged the same way as in
		/// SelectPendingRow, and PendingRow moves to it.
		/// </summary>
		public bool SelectNextPendingRow()
		{
			// The next row is an unseen row of this instrument whose price differs, compared
			// exactly, from the current pending row.
			Dictionary<string, object> nextPendingRow = GetSecondaryRows().FirstOrDefault((Dictionary<string, object> row) => IsUnseenRow(row) && JsonHelper.GetDouble(row, StringTable.Gr()) != JsonHelper.GetDouble(PendingRow, StringTable.Gr()));
			if (nextPendingRow == null)
			{
				Owner.QueueBackgroundWork();
				return false;
			}
			Logger(StringTable.GetString4765(), arg2: true, string.Concat(JsonHelper.GetDouble(PendingRow, StringTable.Gr()), StringTable.KM(), JsonHelper.GetDouble(nextPendingRow, StringTable.Gr())));
			nextPendingRow[StringTable.fG()] = true;
			PendingRow = nextPendingRow;
			return true;
		}

		public bool OpenPriceWindow()
		{
			ActiveWindow = Owner.OpenOrderWindowForRow(PendingRow, StringTable.nk());
			ActiveWindow.Prefill(StringTable.nk(), 0.0, -1.0, -1.0, 0.0);
			StatusReporter(StringTable.GetString4766());
			ActiveWindow.PlaceOrder(0);
			return true;
		}

		public bool CheckStepSix()
		{
			return Confirm(StringTable.GetString4767());
		}

		/// <summary>
		/// Any unseen row in either source keeps this failing, whatever its instrument, so every
		/// row created during the run must be gone before it passes.
		/// </summary>
		public bool VerifyNoRemaining()
		{
			if (GetPrimaryRows().Concat(GetSecondaryRows()).Where((Dictionary<string, object> row) => !SeenKeys.Contains(JsonHelper.GetString(row, StringTable.Gs()))).ToList()
				.Count > 0)
			{
				Owner.QueueBackgroundWork();
				return false;
			}
			Logger(StringTable.GetString4768(), arg2: true, null);
			return true;
		}

		/// <summary>
		/// Switches Workspace to page 2 before capturing the main form.
		/// </summary>
		public bool CaptureResultsView()
		{
			Owner.Workspace.SelectPage(2);
			Program.SaveFormScreenshot(Owner, Path.Combine(OutputFolder, StringTable.GetString4769()));
			return true;
		}

		/// <summary>
		/// Runs the current check once per tick. A true result advances the cursor. A thrown
		/// exception is logged as a failure and also advances. A false result is retried until
		/// Priority seconds have passed since CheckStart; for example, with Priority 20, a check
		/// still false after 21 seconds times out.
		/// </summary>
		public void OnCheckTick(object sender, EventArgs e)
		{
			// Stopping the timer here ensures the log file is written only once.
			if (CheckIndex >= Checks.Count)
			{
				CheckTimer.Stop();
				Owner.WriteLogFile(ReportName, Log, PassCount, FailCount);
			}
			else
			{
				DeferredAction check = Checks[CheckIndex];
				bool checkFinished = false;
				try
				{
					checkFinished = check.Condition();
				}
				catch (Exception ex)
				{
					Logger(check.Label, arg2: false, StringTable.GetString4770() + ex.Message);
					checkFinished = true;
				}
				if (checkFinished)
				{
					CheckIndex++;
					// Resetting CheckStart gives each check its own full timeout rather than
					// sharing the earlier checks' time.
					CheckStart = DateTime.Now;
				}
				else if ((DateTime.Now - CheckStart).TotalSeconds > check.Priority)
				{
					Logger(check.Label, arg2: false, StringTable.GetString4771() + check.Priority + StringTable.KC());
					if (ActiveWindow != null && !ActiveWindow.IsDisposed)
					{
						StatusReporter(StringTable.GetString4772() + CheckIndex);
						ActiveWindow.Close();
						ActiveWindow = null;
					}
					// After a timeout, the run jumps to the check with the LB label, or ends if no
					// check has that label. SeenKeys is then passed to RemoveStaleEntries.
					CheckIndex = Checks.FindIndex((DeferredAction action) => action.Label == StringTable.LB());
					if (CheckIndex < 0)
					{
						CheckIndex = Checks.Count;
					}
					CheckStart = DateTime.Now;
					Owner.RemoveStaleEntries(SeenKeys);
				}
			}
		}

		private static string GetRowKey(Dictionary<string, object> row)
		{
			return JsonHelper.GetString(row, StringTable.Gs());
		}

		/// <summary>
		/// Applies the same test as IsUnseenRowOfInstrument: the key is not in SeenKeys and the
		/// row's instrument name matches.
		/// </summary>
		public bool IsUnseenRow(Dictionary<string, object> row)
		{
			if (!SeenKeys.Contains(JsonHelper.GetString(row, StringTable.Gs())))
			{
				return JsonHelper.GetString(row, StringTable.dL()) == Instrument.DefaultName;
			}
			return false;
		}

		public bool IsOwnInstrument(ChartPanel chart)
		{
			return chart.Instrument == Instrument;
		}

		public bool MatchesSelectedRow(Dictionary<string, object> row)
		{
			return JsonHelper.GetString(row, StringTable.Gs()) == JsonHelper.GetString(SelectedRow, StringTable.Gs());
		}

		/// <summary>
		/// Applies the same filter that FindFirstMatchingRow and VerifyNoDuplicates build inline.
		/// </summary>
		public bool IsUnseenOneTickRow(Dictionary<string, object> row)
		{
			if (!SeenKeys.Contains(JsonHelper.GetString(row, StringTable.Gs())) && JsonHelper.GetString(row, StringTable.dL()) == Instrument.DefaultName)
			{
				return Math.Abs(JsonHelper.GetDouble(row, StringTable.GetString353()) - 0.01) < 1E-09;
			}
			return false;
		}

		public bool MatchesSelectedKey(Dictionary<string, object> row)
		{
			return JsonHelper.GetString(row, StringTable.Gs()) == JsonHelper.GetString(SelectedRow, StringTable.Gs());
		}

		public bool IsUnseenRowOfInstrument(Dictionary<string, object> row)
		{
			if (!SeenKeys.Contains(JsonHelper.GetString(row, StringTable.Gs())))
			{
				return JsonHelper.GetString(row, StringTable.dL()) == Instrument.DefaultName;
			}
			return false;
		}

		public bool MatchesPendingRow(Dictionary<string, object> row)
		{
			return JsonHelper.GetString(row, StringTable.Gs()) == JsonHelper.GetString(PendingRow, StringTable.Gs());
		}

		/// <summary>
		/// Ignores the instrument, matching the filter used by VerifyNoRemaining.
		/// </summary>
		public bool IsUnseenRowAny(Dictionary<string, object> row)
		{
			return !SeenKeys.Contains(JsonHelper.GetString(row, StringTable.Gs()));
		}

		/// <summary>
		/// Applies the same label test as the timeout jump in OnCheckTick.
		/// </summary>
		private static bool HasCheckName(DeferredAction action)
		{
			return action.Label == StringTable.LB();
		}
	}

	private sealed class RecordFilter
	{
		public HashSet<string> SeenKeys;

		/// <summary>
		/// A null row counts as seen here, so it is always filtered out. IsNotSeen performs the
		/// same test.
		/// </summary>
		public bool IsUnseenRow(Dictionary<string, object> row)
		{
			if (row != null)
			{
				return !SeenKeys.Contains(JsonHelper.GetString(row, StringTable.Gs()));
			}
			return false;
		}

		public bool IsNotSeen(Dictionary<string, object> row)
		{
			if (row != null)
			{
				return !SeenKeys.Contains(JsonHelper.GetString(row, StringTable.Gs()));
			}
			return false;
		}
	}

	private sealed class ContrastChecker
	{
		public List<string> Warnings;

		public Action<Control> ChildVisitor;

		/// <summary>
		/// Returns before recursing for invisible controls and chart panels, so their whole subtree
		/// is skipped. GetLuminance and HasStrongChroma decide every warning, with thresholds of
		/// 0.55 for a light background and 0.35 for a dark colour.
		/// </summary>
		public void CheckControl(Control control)
		{
			if (!control.Visible || control is ChartPanel)
			{
				return;
			}
			Color backColor = control.BackColor;
			Color foreColor = control.ForeColor;
			// Picture boxes and tab controls that ThemeManager reports as custom-painted are
			// exempt from the light-background warning.
			if (backColor.A > 0 && GetLuminance(backColor) > 0.55 && !HasStrongChroma(backColor) && !(control is PictureBox) && (!(control is TabControl) || !ThemeManager.IsCustomPaintTab((TabControl)control)))
			{
				Warnings.Add(StringTable.GetString4773() + BuildControlPath(control) + StringTable.fj() + backColor.Name);
			}
			if (!(control is ButtonBase) || !HasStrongChroma(backColor))
			{
				// A transparent control is judged against its parent's background; for example, a
				// label on a dark panel uses the panel's colour.
				Color color = ((backColor.A == 0 && control.Parent != null) ? control.Parent.BackColor : backColor);
				if (GetLuminance(foreColor) < 0.35 && GetLuminance(color) < 0.35)
				{
					Warnings.Add(StringTable.GetString4774() + BuildControlPath(control) + StringTable.fj() + foreColor.Name);
				}
			}
			ListView listView = control as ListView;
			if (listView != null && !(control is SortableListView) && !listView.OwnerDraw)
			{
				Warnings.Add(StringTable.GetString4775() + BuildControlPath(control) + StringTable.GetString4776());
			}
			// Items tagged with a string are skipped. The break limits each list view to at most
			// one item warning, even when many items fail.
			if (listView != null)
			{
				foreach (ListViewItem item in listView.Items)
				{
					if (!(item.Tag is string))
					{
						if (GetLuminance(item.BackColor) > 0.55)
						{
							Warnings.Add(StringTable.GetString4777() + BuildControlPath(control) + StringTable.aJV() + item.Text + StringTable.GetString4778() + item.BackColor.Name);
							break;
						}
						if (GetLuminance(item.ForeColor) < 0.35)
						{
							Warnings.Add(StringTable.GetString4779() + BuildControlPath(control) + StringTable.aJV() + item.Text + StringTable.GetString4778() + item.ForeColor.Name);
							break;
						}
					}
				}
			}
			if (control is DataGridView dataGridView && GetLuminance(dataGridView.DefaultCellStyle.BackColor) > 0.55)
			{
				Warnings.Add(StringTable.GetString4780() + BuildControlPath(control));
			}
			// Children are visited through ChildVisitor rather than by calling CheckControl
			// directly, so the caller decides how the recursion proceeds.
			foreach (Control child in control.Controls)
			{
				ChildVisitor(child);
			}
		}
	}

	/// <summary>
	/// Runs Steps one at a time. After each step, its FormWatcher inspects whatever new form
	/// appeared and hands control back through Finished. After the last step, the issue report is
	/// written and the main form closes.
	/// </summary>
	private sealed class TestRunner
	{
		public string ReportFolder;

		public StringBuilder Log;

		public int IssueCount;

		public ChartPanel Chart;

		public List<KeyValuePair<string, Action>> Steps;

		public NesneAyar TestObject;

		public int StepIndex;

		public Action Finished;

		public Timer FinishTimer;

		public MainForm Owner;

		public void AddStep(string name, Action action)
		{
			Steps.Add(new KeyValuePair<string, Action>(name, action));
		}

		public void RunBasicChecks()
		{
			Owner.ShowSeriesSummary(Chart);
		}

		public void RunAdvancedChecks()
		{
			Owner.ShowIndicatorDialog(Chart);
		}

		/// <summary>
		/// Needs at least 30 bars. With 100 bars, the object runs from the low of bar 70 to the
		/// high of bar 95. It stays in the chart settings only until OpenObjectSettings returns.
		/// </summary>
		public void RunSyntheticTest()
		{
			List<Candle> candles = Chart.Series.Bars;
			TestObject = new NesneAyar
			{
				Tur = StringTable.GetString129(),
				Ad = StringTable.GetString4781(),
				T1 = candles[candles.Count - 30].Ts,
				P1 = candles[candles.Count - 30].L,
				T2 = candles[candles.Count - 5].Ts,
				P2 = candles[candles.Count - 5].H
			};
			Chart.Settings.Nesneler.Add(TestObject);
			Owner.OpenObjectSettings(Chart, TestObject);
			Chart.Settings.Nesneler.Remove(TestObject);
		}

		public void RunLayoutCheck()
		{
			Owner.ShowChartSettings(Chart);
		}

		public void OpenWizard()
		{
			// Prefers the first expert file whose name contains the given text, ignoring case, and
			// falls back to the first file. With no files at all, nothing opens.
			string expertFile = ExpertCompiler.ListExpertFiles().FirstOrDefault((string file) => file.IndexOf(StringTable.aGe(), StringComparison.OrdinalIgnoreCase) >= 0) ?? ExpertCompiler.ListExpertFiles().FirstOrDefault();
			ScriptRecord record = ((expertFile != null) ? Owner.LoadExpertFile(expertFile, false, false) : null);
			if (record != null)
			{
				SettingsDialog dialog = new SettingsDialog(new UzmanAyar
				{
					Dosya = expertFile
				}, record.Definition, Chart.GetTitle());
				try
				{
					dialog.ShowDialog(Owner);
				}
				finally
				{
					if (dialog != null)
					{
						dialog.Dispose();
					}
				}
			}
		}

		public void ShowCurrentObject()
		{
			Owner.ShowDetailDialog(Chart.Instrument);
		}

		public void RefreshChart()
		{
			// Calls GetCaption and discards its result.
			Chart.GetCaption();
		}

		/// <summary>
		/// A new watcher is made on each call. The open forms are recorded before the action runs,
		/// so only forms the action opens count as new. The timer starts before the action because
		/// a modal dialog would block the call; a WinForms timer still ticks inside the dialog's
		/// message loop and can close it.
		/// </summary>
		public void RunNextStep()
		{
			FormWatcher watcher = new FormWatcher();
			watcher.Parent = this;
			if (StepIndex >= Steps.Count)
			{
				List<string> list = Owner.CollectControlPaths(Owner);
				IssueCount += list.Count;
				Log.AppendLine(StringTable.GetString4782() + list.Count + StringTable.GetString4783());
				foreach (string item in list)
				{
					Log.AppendLine(StringTable.GetString21() + item);
				}
				Program.SaveFormScreenshot(Owner, ReportFolder + StringTable.alN());
				Log.Insert(0, StringTable.GetString4784() + IssueCount + StringTable.GetString4785() + ThemeManager.hookedFormCount + StringTable.gV());
				try
				{
					File.WriteAllText(ReportFolder + StringTable.Hk(), Log.ToString());
				}
				catch
				{
				}
				Owner.Close();
			}
			else
			{
				watcher.StepName = Steps[StepIndex].Key;
				Action action = Steps[StepIndex].Value;
				// StepIndex advances before the action runs, so a step that throws is not
				// repeated.
				StepIndex++;
				watcher.ExistingForms = new HashSet<Form>(Application.OpenForms.Cast<Form>());
				watcher.CheckTimer = new Timer
				{
					Interval = 1800
				};
				watcher.CheckTimer.Tick += watcher.OnCheckTick;
				watcher.CheckTimer.Start();
				try
				{
					action();
				}
				catch (Exception ex)
				{
					Log.AppendLine(StringTable.aPD() + watcher.StepName + StringTable.GetString4786() + ex.Message);
				}
			}
		}

		public void OnFinishTick(object sender, EventArgs e)
		{
			// Stopped first, so Finished runs only once per start.
			FinishTimer.Stop();
			Finished();
		}

		private static bool IsTargetName(string file)
		{
			return file.IndexOf(StringTable.aGe(), StringComparison.OrdinalIgnoreCase) >= 0;
		}

		private sealed class FormWatcher
		{
			public TestRunner Parent;

			public string StepName;

			public HashSet<Form> ExistingForms;

			public Timer CheckTimer;

			/// <summary>
			/// Fires once, 1.8 seconds after the step began. If several new forms are visible, only
			/// the last one is inspected, screenshotted and closed with Cancel; errors while
			/// closing are ignored.
			/// </summary>
			public void OnCheckTick(object sender, EventArgs e)
			{
				CheckTimer.Stop();
				Form form = Application.OpenForms.Cast<Form>().Where(IsNewVisibleForm).LastOrDefault();
				if (form == null)
				{
					Parent.Log.AppendLine(StringTable.aPD() + StepName + StringTable.GetString4947());
				}
				else
				{
					List<string> issues = Parent.Owner.CollectControlPaths(form);
					Parent.IssueCount += issues.Count;
					Parent.Log.AppendLine(string.Concat(StringTable.aPD(), StepName, StringTable.aIA(), form.GetType().Name, StringTable.aJV(), form.Text, StringTable.GetString4948(), issues.Count, StringTable.GetString4783()));
					foreach (string issue in issues)
					{
						Parent.Log.AppendLine(StringTable.GetString21() + issue);
					}
					Program.SaveFormScreenshot(form, Parent.ReportFolder + StringTable.GetString239() + StepName + StringTable.GetString164());
					try
					{
						form.DialogResult = DialogResult.Cancel;
						form.Close();
					}
					catch
					{
					}
				}
				// BeginInvoke posts Finished to the message queue, so it runs after this handler,
				// and any dialog loop it ends, have returned.
				Parent.Owner.BeginInvoke(Parent.Finished);
			}

			public bool IsNewVisibleForm(Form form)
			{
				return !ExistingForms.Contains(form) && form.Visible;
			}
		}
	}

	private sealed class WindowRefresher
	{
		public SortableListView Window;

		/// <summary>
		/// Refits the columns only while the list is alive and AutoFit reports true.
		/// </summary>
		public void RefreshWindow()
		{
			if (!Window.IsDisposed && Window.AutoFit())
			{
				Window.FitColumns();
			}
		}
	}

	private sealed partial class KeyEnumerator : IEnumerable<string>, IEnumerable, IEnumerator<string>, IEnumerator, IDisposable
	{
		/// <summary>
		/// State -2 marks an instance that has not yet been enumerated. ThreadId is the thread
		/// allowed to reuse it.
		/// </summary>
		private string Current;

		private int State;

		private int ThreadId;

		public MainForm Owner;

		public object FirstItem;

		public object SecondItem;

		public object[] Buffer;

		public int BufferIndex;

		public object[] Queue;

		public int QueueIndex;

		/// <summary>
		/// Returns this instance only on its own thread, while State is -2. Any other call gets a
		/// new instance built with state 0 that copies only Owner; FirstItem, SecondItem and the
		/// arrays are not carried over.
		/// </summary>
		[DebuggerHidden]
		IEnumerator<string> IEnumerable<string>.GetEnumerator()
		{
			KeyEnumerator enumerator;
			if (Environment.CurrentManagedThreadId == ThreadId && State == -2)
			{
				State = 0;
				enumerator = this;
			}
			else
			{
				enumerator = new KeyEnumerator(0)
				{
					Owner = Owner
				};
			}
			return enumerator;
		}

		[DebuggerHidden]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<string>)this).GetEnumerator();
		}
	}
}
