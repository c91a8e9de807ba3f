/*
 * Builds the chart window's context menu, runs small modal dialogs for a row count and an
 * instrument amount, and turns user choices into background requests on the form's records. Most
 * request paths first call EnsureAuthorized, which writes a status message and returns false when
 * the session lacks the needed permission. Each request is packed into a helper object that holds
 * its parameters and a back-reference to the form. That helper is then given to the Func<object>
 * overload of ProcessFilteredRecords, which runs it on the thread pool inside a TimedAction.
 * StoreRecordForSync and the bulk overload read the shared StateMap, and StoreRecordForSync
 * replaces LatestSnapshot under cacheLock.
 */
namespace Charting
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Threading;
	using System.Windows.Forms;

	using global::App;

	using global::Resources;

	public partial class MainForm : global::System.Windows.Forms.Form
	{
		/// <summary>
		/// Turns an amount entered for a chart's record into a queued request. The amount is
		/// rounded to the instrument's decimals, so with Decimals 2 an input of 0.004 becomes 0 and
		/// nothing is sent. A non-pending record goes through a HistoryFetcher carrying the id and
		/// two numeric fields. A pending record goes through a NamedFetcher whose name ends with
		/// the escaped id.
		/// </summary>
		private void SendUsageRecord(ChartPanel chart, Dictionary<string, object> record, string kind, double amount)
		{
			// EnsureAuthorized comes last in the condition, so its status message only appears
			// when both the record and the instrument are present.
			if (record == null || chart.Instrument == null || !this.EnsureAuthorized())
			{
				return;
			}
			Instrument instrument = chart.Instrument;
			double rounded = Math.Round(amount, instrument.Decimals);
			// Written as a negated greater-than so that zero, negative values and NaN all stop
			// here.
			if (!(rounded > 0.0))
			{
				return;
			}
			string id = JsonHelper.GetString(record, StringTable.GetString661());
			bool isPending = JsonHelper.GetBool(record, StringTable.GetString584());
			// Pending records are labelled by at most the first eight characters of their id, so a
			// five-character id is used whole. Other records take their label from a separate
			// field.
			string label = (isPending ? id.Substring(0, Math.Min(8, id.Length)) : JsonHelper.GetString(record, StringTable.GetString662()));
			// Two kind values are passed through unchanged, and any other kind falls back to a
			// translated word in lower case.
			string side = ((kind == StringTable.GetString663()) ? StringTable.GetString663() : ((kind == StringTable.GetString664()) ? StringTable.GetString664() : Translations.Translate(StringTable.GetString499()).ToLowerInvariant()));
			string title = Translations.Translate(StringTable.GetString665()) + StringTable.GetString666() + label + StringTable.GetString323() + side + StringTable.GetString401() + instrument.FormatPrice(rounded);
			if (!isPending)
			{
				HistoryFetcher fetcher = new HistoryFetcher();
				fetcher.Owner = this;
				// For non-pending records, only the two kinds that map to a numeric field lead to
				// a request, and any other kind ends here.
				if (kind != StringTable.GetString663() && kind != StringTable.GetString664())
				{
					return;
				}
				// The field that matches kind gets the rounded amount, and the other is re-read
				// from the record. For example, with the first kind and a rounded amount of 1.25,
				// the first field is 1.25 and the second keeps the record's current value.
				fetcher.Parameters = new global::System.Collections.Generic.Dictionary<string, object>
				{
					{ StringTable.GetString667(), id },
					{ StringTable.GetString668(), (kind == StringTable.GetString663()) ? rounded : JsonHelper.GetDouble(record, StringTable.GetString668()) },
					{ StringTable.GetString669(), (kind == StringTable.GetString664()) ? rounded : JsonHelper.GetDouble(record, StringTable.GetString669()) }
				};
				this.ProcessFilteredRecords(title, fetcher.Fetch);
				return;
			}
			NamedFetcher namedFetcher = new NamedFetcher();
			namedFetcher.Owner = this;
			// Pending records send a single field chosen by kind. Any kind other than the first
			// two compared values selects the last key.
			string key = ((kind == StringTable.GetString670()) ? StringTable.GetString659() : ((kind == StringTable.GetString663()) ? StringTable.GetString668() : StringTable.GetString669()));
			namedFetcher.Parameters = new global::System.Collections.Generic.Dictionary<string, object>
			{
				{ key, rounded }
			};
			// Uri.EscapeDataString percent-encodes characters such as '/' or '?' in the id before
			// it is appended to the name.
			namedFetcher.Name = StringTable.GetString671() + Uri.EscapeDataString(id);
			this.ProcessFilteredRecords(title, namedFetcher.Fetch);
		}

		/// <summary>
		/// Because TimedAction.Run is queued with ThreadPool.QueueUserWorkItem, every work delegate
		/// passed here runs off the UI thread, and this method returns at once.
		/// </summary>
		private void ProcessFilteredRecords(string title, Func<object> work)
		{
			TimedAction action = new TimedAction();
			action.Title = title;
			action.Work = work;
			action.Owner = this;
			// StartTime records when the item was queued, which can be earlier than when a busy
			// pool actually starts it.
			action.StartTime = DateTime.Now;
			ThreadPool.QueueUserWorkItem(action.Run);
		}

		/// <summary>
		/// Adds a record's nested entry to a copy of the current state. The nested dictionary under
		/// the first key wins over the one under the second, and that choice also picks which list
		/// in the copy receives it. An entry whose id is empty is ignored.
		/// </summary>
		private void StoreRecordForSync(Dictionary<string, object> record)
		{
			if (record == null)
			{
				return;
			}
			Dictionary<string, object> pending = JsonHelper.AsDictionary(JsonHelper.GetValue(record, StringTable.GetString672()));
			Dictionary<string, object> existing = JsonHelper.AsDictionary(JsonHelper.GetValue(record, StringTable.GetString673()));
			Dictionary<string, object> entry = ((pending != null) ? pending : existing);
			if (entry == null || JsonHelper.GetString(entry, StringTable.GetString661()).Length == 0)
			{
				return;
			}
			// The state is copied, extended and swapped in under cacheLock. The previous
			// dictionary is never modified here; only the LatestSnapshot reference is replaced.
			lock (this.cacheLock)
			{
				// Starts from LatestSnapshot when one exists, otherwise from StateMap, so
				// successive calls build on each other's results.
				Dictionary<string, object> dictionary = ((this.LatestSnapshot != null) ? this.LatestSnapshot : this.StateMap);
				if (dictionary == null)
				{
					return;
				}
				Dictionary<string, object> copy = new Dictionary<string, object>(dictionary);
				string text = ((pending != null) ? StringTable.GetString582() : StringTable.GetString583());
				List<object> list = new List<object>((IEnumerable<object>)JsonHelper.AsArray(JsonHelper.GetValue(copy, text)));
				// Duplicate guard: if any item already has the entry's id, the snapshot is left
				// untouched, so storing the same record twice adds it only once.
				foreach (object obj in list)
				{
					if (JsonHelper.GetString(JsonHelper.AsDictionary(obj), StringTable.GetString661()) == JsonHelper.GetString(entry, StringTable.GetString661()))
					{
						return;
					}
				}
				list.Add(entry);
				copy[text] = list.ToArray();
				this.LatestSnapshot = copy;
			}
		}

		/// <summary>
		/// Checks one session permission. On failure it sets one of two status messages, chosen by
		/// whether the session is restricted, and returns false so callers can simply return.
		/// </summary>
		private bool EnsureAuthorized()
		{
			if (this.session.HasPermission(StringTable.GetString674()))
			{
				return true;
			}
			this.statusLabel.Text = Translations.Translate(this.session.IsRestricted ? StringTable.GetString676() : StringTable.GetString675());
			return false;
		}

		/// <summary>
		/// Asks a yes/no question with the second button (No) as default, so pressing Enter without
		/// choosing answers No.
		/// </summary>
		private bool ConfirmAction(string message)
		{
			DialogResult b = MessageDialogs.Show(this, message, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
			return b == DialogResult.Yes;
		}

		/// <summary>
		/// Builds the context menu items. The two view options share one ViewModeSwitch, and each
		/// preset count gets its own ViewModeSetter pointing at that same switch. Several items are
		/// marked with Tag = true.
		/// </summary>
		private ToolStripItem[] BuildMenuItems()
		{
			ViewModeSwitch modeSwitch = new ViewModeSwitch();
			modeSwitch.Owner = this;
			// Created empty so the two option items can be added once the switch holds them.
			ToolStripMenuItem b = CreateSubmenu(StringTable.GetString468(), new ToolStripItem[0]);
			modeSwitch.OptionOne = new ToolStripMenuItem(Translations.Translate(StringTable.GetString677()))
			{
				Checked = true
			};
			modeSwitch.OptionTwo = new ToolStripMenuItem(Translations.Translate(StringTable.GetString678()));
			modeSwitch.OptionOne.Click += modeSwitch.SelectFirstMode;
			modeSwitch.OptionTwo.Click += modeSwitch.SelectSecondMode;
			b.DropDownItems.Add(modeSwitch.OptionOne);
			b.DropDownItems.Add(modeSwitch.OptionTwo);
			b.Tag = true;
			ToolStripMenuItem toolStripMenuItem3 = CreateMenuItemWithShortcutText(StringTable.GetString221(), StringTable.GetString679(), this.OnLoadSelectedSymbol);
			toolStripMenuItem3.Tag = true;
			ToolStripMenuItem toolStripMenuItem4 = CreateMenuItem(StringTable.GetString680(), Keys.None, this.OnSymbolActivated);
			ToolStripMenuItem toolStripMenuItem5 = CreateMenuItem(StringTable.GetString681(), Keys.None, this.OnUpdateStatusFlag);
			// Method-group delegates shorten the repeated calls below: the first builds an item
			// from three strings, and the second pairs a caption with a text predicate.
			Func<string, string, string, ToolStripMenuItem> func = this.CreateTaggedMenuItem;
			Func<string, Func<string, bool>, ToolStripMenuItem> func2 = this.CreateFilteredMenuItem;
			ToolStripMenuItem toolStripMenuItem6 = CreateSubmenu(StringTable.GetString682(), new ToolStripItem[]
			{
				func(StringTable.GetString683(), StringTable.GetString684(), StringTable.GetString685()),
				func(StringTable.GetString686(), StringTable.GetString687(), StringTable.GetString688()),
				func(StringTable.GetString689(), StringTable.GetString690(), StringTable.GetString691()),
				CreateSeparator(),
				func2(StringTable.GetString692(), MainForm.AcceptAllText),
				func2(StringTable.GetString693(), MainForm.MatchesSearchTerm),
				func2(StringTable.GetString694(), MainForm.MatchesAltTerm),
				func2(StringTable.GetString695(), MainForm.IsExcludedText)
			});
			toolStripMenuItem6.Tag = true;
			ToolStripMenuItem toolStripMenuItem7 = CreateSubmenu(StringTable.GetString696(), new ToolStripItem[0]);
			// Preset counts. Each becomes an item showing the number, a separator string and a
			// translated word, and clicking it applies that count through its setter.
			int[] array = new int[] { 15, 20, 25, 30, 50, 100, 200, 500 };
			for (int i = 0; i < array.Length; i++)
			{
				// A new setter per iteration keeps each item's own count; sharing one object would
				// leave every item with the final value, 500.
				ViewModeSetter setter = new ViewModeSetter();
				setter.Switch = modeSwitch;
				setter.Mode = array[i];
				ToolStripMenuItem toolStripMenuItem8 = new ToolStripMenuItem(setter.Mode + StringTable.GetString323() + Translations.Translate(StringTable.GetString697()));
				toolStripMenuItem8.Click += setter.SetMode;
				toolStripMenuItem7.DropDownItems.Add(toolStripMenuItem8);
			}
			toolStripMenuItem7.DropDownItems.Add(CreateSeparator());
			toolStripMenuItem7.DropDownItems.Add(CreateMenuItem(StringTable.GetString698(), Keys.None, this.OnSelectItemAtIndex));
			ToolStripMenuItem toolStripMenuItem9 = new ToolStripMenuItem(Translations.Translate(StringTable.GetString531()))
			{
				// The check mark reflects settings.TekTik at the moment the menu is built.
				Checked = this.settings.TekTik
			};
			toolStripMenuItem9.Tag = true;
			toolStripMenuItem9.Click += this.OnToggleTekTik;
			// When Formatter.IsScaled is set, the view-mode submenu is replaced by a plain
			// separator, so it is not offered.
			return new ToolStripItem[]
			{
				toolStripMenuItem3,
				toolStripMenuItem4,
				toolStripMenuItem5,
				CreateSeparator(),
				toolStripMenuItem6,
				CreateSeparator(),
				toolStripMenuItem7,
				global::App.Formatter.IsScaled ? CreateSeparator() : b,
				CreateSeparator(),
				toolStripMenuItem9,
				CreateSubmenu(StringTable.GetString699(), new ToolStripItem[]
				{
					CreateMenuItemWithShortcutText(StringTable.GetString700(), StringTable.GetString701(), this.OnShowHistoryClick)
				})
			};
		}

		/// <summary>
		/// Sends a row count for the selected watch entry. It returns without a selection, for a
		/// pending entry, or when not authorized. Otherwise the sender is named by the entry's id
		/// and queued with a title that repeats the count.
		/// </summary>
		private void SendRowLimitRequest(int count)
		{
			RequestSender sender = new RequestSender();
			sender.Value = count;
			sender.Owner = this;
			global::System.Collections.Generic.Dictionary<string, object> selected = this.GetSelectedWatchData();
			if (selected == null || JsonHelper.GetBool(selected, StringTable.GetString584()) || !this.EnsureAuthorized())
			{
				return;
			}
			sender.Name = JsonHelper.GetString(selected, StringTable.GetString661());
			this.ProcessFilteredRecords(Translations.Translate(StringTable.GetString696()) + StringTable.GetString666() + JsonHelper.GetString(selected, StringTable.GetString662()) + StringTable.GetString323() + sender.Value + StringTable.GetString323() + Translations.Translate(StringTable.GetString697()), sender.Send);
		}

		/// <summary>
		/// Modal prompt for a count from 1 to 1,000,000, prefilled with DragIndex. It returns 0 on
		/// cancel. On OK it stores the value in DragIndex and returns it, so the next prompt starts
		/// from the last accepted value. NumericUpDown throws when Value lies outside
		/// Minimum..Maximum, so DragIndex must be within that range here.
		/// </summary>
		private int PromptRowLimit()
		{
			global::System.Windows.Forms.Form form = new global::System.Windows.Forms.Form
			{
				Text = Translations.Translate(StringTable.GetString696()),
				FormBorderStyle = FormBorderStyle.FixedDialog,
				MaximizeBox = false,
				MinimizeBox = false,
				ShowInTaskbar = false,
				StartPosition = FormStartPosition.CenterParent,
				ClientSize = new global::System.Drawing.Size(300, 86),
				Font = this.Font
			};
			int result;
			try
			{
				FocusSelector selector = new FocusSelector();
				Label label = new Label
				{
					Text = Translations.Translate(StringTable.GetString702()) + StringTable.GetString703(),
					AutoSize = true,
					Location = new Point(12, 16)
				};
				selector.Input = new NumericUpDown
				{
					Minimum = 1m,
					Maximum = 1000000m,
					Value = (decimal)this.DragIndex,
					Location = new Point(150, 12),
					Width = 136,
					TextAlign = HorizontalAlignment.Right
				};
				Button button = new Button
				{
					Text = Translations.Translate(StringTable.GetString330()),
					DialogResult = DialogResult.OK,
					Size = new Size(80, 26),
					Location = new Point(120, 50)
				};
				Button button2 = new Button
				{
					Text = Translations.Translate(StringTable.GetString704()),
					DialogResult = DialogResult.Cancel,
					Size = new Size(80, 26),
					Location = new Point(206, 50)
				};
				form.Controls.AddRange(new Control[]
				{
					label,
					selector.Input,
					button,
					button2
				});
				form.AcceptButton = button;
				form.CancelButton = button2;
				// Shown fires once the dialog is first displayed, when its input can take focus,
				// and the selector's handler runs then.
				form.Shown += selector.SelectAndFocus;
				if (form.ShowDialog(this) != DialogResult.OK)
				{
					result = 0;
				}
				else
				{
					this.DragIndex = (int)selector.Input.Value;
					result = this.DragIndex;
				}
			}
			finally
			{
				// Disposed in finally because ShowDialog does not dispose the form when it closes.
				if (form != null)
				{
					form.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Bulk overload: from the list in StateMap it keeps the records that deleter.MatchesRecord
		/// accepts and collects their symbol names. It asks for confirmation with the count, then
		/// queues DeleteAll. For example, three records with two matches give Names of two items
		/// and a count of 2 in both titles.
		/// </summary>
		private void ProcessFilteredRecords(string caption, global::System.Func<string, bool> filter)
		{
			BulkDeleter deleter = new BulkDeleter();
			deleter.Filter = filter;
			deleter.Owner = this;
			if (!this.EnsureAuthorized() || this.StateMap == null)
			{
				return;
			}
			deleter.Names = ((IEnumerable<object>)JsonHelper.AsArray(JsonHelper.GetValue(this.StateMap, StringTable.GetString583())))
				.Select(JsonHelper.AsDictionary)
				.Where(deleter.MatchesRecord)
				.Select(MainForm.GetSymbolName)
				.ToList<string>();
			// An empty match set only updates the status label, and no dialog appears.
			if (deleter.Names.Count == 0)
			{
				this.statusLabel.Text = Translations.Translate(StringTable.GetString705());
				return;
			}
			// The confirmation defaults to No, and the queued title differs from the question only
			// in its trailing string.
			if (!this.ConfirmAction(Translations.Translate(caption) + StringTable.GetString172() + deleter.Names.Count + StringTable.GetString706()))
			{
				return;
			}
			this.ProcessFilteredRecords(Translations.Translate(caption) + StringTable.GetString172() + deleter.Names.Count + StringTable.GetString174(), deleter.DeleteAll);
		}

		/// <summary>
		/// Queues a request named by the entry's id after authorization. The title joins several
		/// entry fields, lower-cases one of them, and formats a number scaled by GetEntryValue.
		/// </summary>
		private void SendEntryDetails(Dictionary<string, object> entry)
		{
			DeleteRequest request = new DeleteRequest();
			request.Owner = this;
			if (!this.EnsureAuthorized())
			{
				return;
			}
			request.Name = JsonHelper.GetString(entry, StringTable.GetString661());
			this.ProcessFilteredRecords(Translations.Translate(StringTable.GetString12()) + StringTable.GetString666() + JsonHelper.GetString(entry, StringTable.GetString662()) + StringTable.GetString323() + JsonHelper.GetString(entry, StringTable.GetString654()).ToLowerInvariant() + StringTable.GetString323() + global::App.Formatter.FormatScaled(JsonHelper.GetDouble(entry, StringTable.GetString353()), this.GetEntryValue(entry)) + StringTable.GetString323() + JsonHelper.GetString(entry, StringTable.GetString707()), request.Send);
		}

		/// <summary>
		/// Prefers a positive value stored in the entry, treating zero or negative as absent.
		/// Otherwise it uses the Multiplier of the catalog instrument the entry names, or 0.0 when
		/// the catalog has no match.
		/// </summary>
		private double GetEntryValue(Dictionary<string, object> entry)
		{
			double num = JsonHelper.GetDouble(entry, StringTable.GetString708());
			if (num > 0.0)
			{
				return num;
			}
			Instrument instrument = this.itemCatalog.Find(JsonHelper.GetString(entry, StringTable.GetString386()));
			if (instrument == null)
			{
				return 0.0;
			}
			return instrument.Multiplier;
		}

		/// <summary>
		/// When TekTik is off, opens an order window instead of sending anything. When it is on and
		/// the user is authorized, takes the amount from the quote grid, remembers it in
		/// settings.SonLot, and queues the request. A positive direction picks one title word, and
		/// zero or negative picks the other.
		/// </summary>
		private void SubmitItemUpdate(Instrument instrument, int direction)
		{
			UpdateRequest request = new UpdateRequest();
			request.Flag = direction;
			request.Owner = this;
			if (instrument == null)
			{
				return;
			}
			if (!this.settings.TekTik)
			{
				this.OpenOrderWindow(instrument, StringTable.GetString709());
				return;
			}
			if (!this.EnsureAuthorized())
			{
				return;
			}
			request.Amount = this.quoteGrid.GetPrice(instrument);
			request.Name = instrument.DefaultName;
			// SonLot is written before the request is queued, so the remembered amount is kept
			// whatever the request's outcome.
			this.settings.SonLot[request.Name] = request.Amount;
			this.ProcessFilteredRecords(Translations.Translate(StringTable.GetString655()) + StringTable.GetString323() + ((request.Flag > 0) ? StringTable.GetString657() : StringTable.GetString656()) + StringTable.GetString323() + global::App.Formatter.FormatScaled(request.Amount, instrument.Multiplier) + StringTable.GetString323() + instrument.Name, request.Send);
		}

		/// <summary>
		/// Turning TekTik on while TekTikOnay is false requires OK on a warning whose default
		/// button is Cancel. Turning it off never asks, and this method never clears TekTikOnay.
		/// The change is then saved, logged, and the quote grid repainted.
		/// </summary>
		private void SetFeatureEnabled(bool enabled)
		{
			if (enabled && !this.settings.TekTikOnay)
			{
				DialogResult b = MessageDialogs.Show(this, Translations.Translate(StringTable.GetString710()), Translations.Translate(StringTable.GetString531()), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
				if (b != DialogResult.OK)
				{
					return;
				}
				// Set before Save below, so the acceptance is persisted together with the new
				// TekTik value.
				this.settings.TekTikOnay = true;
			}
			this.settings.TekTik = enabled;
			this.settings.Save();
			this.AddLogEntry(Translations.Translate(StringTable.GetString319()), Translations.Translate(StringTable.GetString531()) + StringTable.GetString401() + (enabled ? StringTable.GetString712() : StringTable.GetString711()), StringTable.GetString324());
			this.quoteGrid.Invalidate();
		}

		/// <summary>
		/// The instrument comes from the record when the catalog knows it, otherwise from the
		/// current selection; with neither, no dialog opens. On OK the updater is filled and
		/// queued. The first translated title word is added only when updater.Id is non-empty.
		/// </summary>
		private void ShowEditDialog(global::System.Collections.Generic.Dictionary<string, object> record = null)
		{
			Instrument found;
			if (record == null)
			{
				found = this.GetSelectedSymbol();
			}
			else
			{
				Instrument match = this.itemCatalog.Find(JsonHelper.GetString(record, StringTable.GetString386()));
				found = ((match != null) ? match : this.GetSelectedSymbol());
			}
			Instrument instrument = found;
			if (instrument == null)
			{
				return;
			}
			// A positive record amount is used as the start value, otherwise instrument.Bid.
			// Negative start values are clamped to 0.
			double initialAmount = ((record != null) ? JsonHelper.GetDouble(record, StringTable.GetString659()) : 0.0);
			global::System.Windows.Forms.Form form = new global::System.Windows.Forms.Form
			{
				Text = Translations.Translate(StringTable.GetString713()),
				FormBorderStyle = FormBorderStyle.FixedDialog,
				MaximizeBox = false,
				MinimizeBox = false,
				StartPosition = FormStartPosition.CenterParent,
				ClientSize = new global::System.Drawing.Size(360, 150),
				Font = this.Font,
				ShowInTaskbar = false
			};
			try
			{
				ValueUpdater updater = new ValueUpdater();
				updater.Owner = this;
				updater.Selector = new ComboBox
				{
					DropDownStyle = ComboBoxStyle.DropDownList,
					Location = new Point(120, 14),
					Width = 220
				};
				// SyncRoot is held while enumerating SortedInstruments, so code that takes the
				// same lock cannot change the catalog mid-loop.
				lock (this.itemCatalog.SyncRoot)
				{
					foreach (Instrument item in this.itemCatalog.SortedInstruments)
					{
						updater.Selector.Items.Add(item);
					}
				}
				// Format lets the combo display each Instrument through OnFormatListItem rather
				// than its ToString.
				updater.Selector.Format += MainForm.OnFormatListItem;
				// Selecting before SelectedIndexChanged is subscribed below means this initial
				// choice does not call OnSelectionChanged.
				updater.Selector.SelectedItem = instrument;
				// DecimalPlaces and Increment follow the instrument: Decimals 3 gives three shown
				// decimals and a step of 10^-3 = 0.001. Maximum is assigned before Value, so start
				// values up to 100,000,000 are accepted.
				updater.Input = new NumericUpDown
				{
					Location = new Point(120, 46),
					Width = 120,
					Maximum = 100000000m,
					DecimalPlaces = instrument.Decimals,
					Increment = (decimal)Math.Pow(10.0, (double)(-instrument.Decimals)),
					Value = (decimal)Math.Max(0.0, (initialAmount > 0.0) ? initialAmount : instrument.Bid)
				};
				updater.Selector.SelectedIndexChanged += updater.OnSelectionChanged;
				Label label = new Label
				{
					Location = new Point(12, 78),
					Size = new Size(336, 30),
					ForeColor = ThemeManager.currentTheme.MutedText,
					Text = Translations.Translate(StringTable.GetString714())
				};
				Button button = new Button
				{
					Text = Translations.Translate(StringTable.GetString330()),
					DialogResult = DialogResult.OK,
					Location = new Point(176, 114),
					Size = new Size(80, 25)
				};
				Button button2 = new Button
				{
					Text = Translations.Translate(StringTable.GetString704()),
					DialogResult = DialogResult.Cancel,
					Location = new Point(264, 114),
					Size = new Size(80, 25)
				};
				form.Controls.AddRange(new Control[]
				{
					new Label
					{
						Text = Translations.Translate(StringTable.GetString0()) + StringTable.GetString703(),
						Location = new Point(12, 17),
						AutoSize = true
					},
					updater.Selector,
					new Label
					{
						Text = Translations.Translate(StringTable.GetString715()) + StringTable.GetString703(),
						Location = new Point(12, 49),
						AutoSize = true
					},
					updater.Input,
					label,
					button,
					button2
				});
				form.AcceptButton = button;
				form.CancelButton = button2;
				if (form.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				// Minimum keeps NumericUpDown's default of 0, so the amount check below mainly
				// rejects a zero entry.
				Instrument chosen = updater.Selector.SelectedItem as Instrument;
				updater.Amount = (double)updater.Input.Value;
				if (chosen == null || updater.Amount <= 0.0)
				{
					return;
				}
				updater.Name = chosen.DefaultName;
				updater.Id = ((record != null) ? JsonHelper.GetString(record, StringTable.GetString661()) : StringTable.GetString18());
				this.ProcessFilteredRecords(((updater.Id.Length > 0) ? Translations.Translate(StringTable.GetString665()) + StringTable.GetString323() : StringTable.GetString18()) + Translations.Translate(StringTable.GetString716()) + StringTable.GetString323() + chosen.Name + StringTable.GetString323() + chosen.FormatPrice(updater.Amount), updater.Send);
			}
			finally
			{
				if (form != null)
				{
					form.Dispose();
				}
			}
		}

		/// <summary>
		/// Opens the edit dialog for the first selected DockHidden row, but only if its Tag holds a
		/// record dictionary.
		/// </summary>
		private void OpenSelectedItem()
		{
			if (this.DockHidden.SelectedItems.Count == 0)
			{
				return;
			}
			Dictionary<string, object> record = this.DockHidden.SelectedItems[0].Tag as Dictionary<string, object>;
			if (record != null)
			{
				this.ShowEditDialog(record);
			}
		}

		/// <summary>
		/// Maps each selected row through GetItemDictionary, keeps those HasValue accepts, and
		/// turns them into strings with GetDisplayText. It then queues one RemoveAll for all of
		/// them, with a title stating their count.
		/// </summary>
		private void ExportSelectedItems()
		{
			BulkRemover remover = new BulkRemover();
			remover.Owner = this;
			if (this.DockHidden.SelectedItems.Count == 0)
			{
				return;
			}
			remover.Ids = this.DockHidden.SelectedItems.Cast<ListViewItem>()
				.Select(MainForm.GetItemDictionary)
				.Where(MainForm.HasValue)
				.Select(MainForm.GetDisplayText)
				.ToList<string>();
			this.ProcessFilteredRecords(Translations.Translate(StringTable.GetString543()) + StringTable.GetString323() + Translations.Translate(StringTable.GetString716()) + StringTable.GetString172() + remover.Ids.Count + StringTable.GetString174(), remover.RemoveAll);
		}
	}
}
