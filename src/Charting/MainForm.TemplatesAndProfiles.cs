/*
 * Manages indicator script files, saved chart setups, chart templates and profiles for the main
 * window, most of it reached through menus. The menu builders create small context objects that
 * hold a name and the form, and whose click or drop-down handlers call back into these methods.
 * Script files are written into the result cache directory and checked through EvaluateFile, which
 * logs the loader's messages and keeps them in TabOrder. ChangeProfile first stores the outgoing
 * profile through SwitchProfile, then closes every open chart and reopens charts from the stored
 * settings. Several methods read and write the shared settings fields Profil, Grafikler,
 * DefaultGrafikler, AktifGrafik and GrafikDuzen, and settings.Save persists them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using App;
using ZalvaRa.Terminal;
using Resources;

namespace Charting
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Builds an InitializeContext that holds a list of steps and a log, queues steps on it
		/// through AddStep, and starts a 5000 ms timer whose Tick event is handled by
		/// context.OnStepTick.
		/// </summary>
		private void SetupWindowAndTimer2()
		{
			InitializeContext context = new InitializeContext();
			context.Host = this;
			// BasePath is Program.TestArgA when that is not null, otherwise a table string, with
			// one table substring replaced in either case.
			context.BasePath = (Program.TestArgA ?? StringTable.GetString913()).Replace(StringTable.GetString164(), StringTable.GetString18());
			context.Log = new StringBuilder();
			WindowState = FormWindowState.Normal;
			StartPosition = FormStartPosition.Manual;
			// A left edge of -4200 with a width of 1600 gives a window spanning x = -4200 to
			// -2600, left of the screen origin. StartPosition is set to Manual first so this
			// position is used.
			Bounds = new Rectangle(-4200, 60, 1600, 900);
			context.Steps = new List<Action>();
			context.StepIndex = 0;
			context.StepTimer = null;
			// Each call hands one action to context.AddStep. HidePopup is the only queued step
			// that belongs to the form rather than to the context.
			Action<Action> addStep = context.AddStep;
			addStep(context.CaptureMenuState);
			addStep(HidePopup);
			addStep(context.CaptureFormState);
			addStep(context.TestListFiltering);
			// OutputPath and ExistingKeys are reset here, before the timer exists, so no tick can
			// run before they are initialised.
			context.OutputPath = null;
			context.ExistingKeys = new HashSet<string>();
			addStep(context.AutoConfirmDialog);
			addStep(context.DeleteStaleFiles);
			addStep(context.TestPositionClosing);
			addStep(context.CloseAllPositions);
			// The timer is created only after every step has been queued, so the first tick comes
			// 5000 ms later with the full list in place.
			context.StepTimer = new Timer { Interval = 5000 };
			context.StepTimer.Tick += context.OnStepTick;
			context.StepTimer.Start();
		}

		/// <summary>
		/// Registers PostToUi as the cache log handler and reloads pending results. It then writes
		/// each ScriptBuilder.ReplacementMap entry under a subfolder of the cache directory and
		/// starts a recursive watcher on that directory.
		/// </summary>
		private void WatchCacheFolder()
		{
			ResultCache.AddLogHandler(PostToUi);
			ResultCache.ReloadPending();
			try
			{
				foreach (KeyValuePair<string, string> entry in ScriptBuilder.ReplacementMap)
				{
					string path = Path.Combine(ResultCache.GetCacheDirectory(), StringTable.GetString914(), entry.Key);
					// Only missing files are written, so any file already on disk keeps its
					// contents.
					if (!File.Exists(path))
					{
						// The folder is created first because an entry key can name a subfolder,
						// and WriteAllText fails if the folder does not exist.
						Directory.CreateDirectory(Path.GetDirectoryName(path));
						// UTF8Encoding(false) writes the text without a byte order mark.
						File.WriteAllText(path, entry.Value.Replace(StringTable.GetString327(), StringTable.GetString453()).Replace(StringTable.GetString453(), StringTable.GetString327()), new UTF8Encoding(false));
					}
				}
			}
			catch (Exception ex)
			{
				// One failure stops the loop, so later entries are not written until this method
				// runs again.
				AddLogEntry(Translations.Translate(StringTable.GetString640()), ex.Message, StringTable.GetString409());
			}
			// Any error while setting up the watcher is caught and ignored. The program then runs
			// without change notifications, and FileWatcher may be unassigned or left with events
			// disabled.
			try
			{
				Directory.CreateDirectory(ResultCache.GetCacheDirectory());
				// SynchronizingObject = this makes the watcher raise its events on the form's
				// thread, so the handlers can touch controls directly.
				FileWatcher = new FileSystemWatcher(ResultCache.GetCacheDirectory())
				{
					IncludeSubdirectories = true,
					NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite,
					SynchronizingObject = this
				};
				// Changed, Created and Deleted share one handler. Renamed needs its own because it
				// uses RenamedEventArgs.
				FileSystemEventHandler changedHandler = OnFileChanged;
				FileWatcher.Changed += changedHandler;
				FileWatcher.Created += changedHandler;
				FileWatcher.Deleted += changedHandler;
				FileWatcher.Renamed += OnFileRenamed;
				FileWatcher.EnableRaisingEvents = true;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Loads a script through ResultCache.LoadScript and collects its messages. It counts
		/// errors and warnings, marks the file in Aliases, and stores the messages in TabOrder.
		/// When asked, or when the load failed or produced warnings, it logs the messages and a
		/// summary. It returns the loader's result, which is null on failure.
		/// </summary>
		private string EvaluateFile(string fileName, bool invalidateCharts, bool alwaysReport)
		{
			FileEvalContext context = new FileEvalContext();
			context.FileName = fileName;
			List<string> messages = new List<string>();
			Stopwatch stopwatch = Stopwatch.StartNew();
			string result = null;
			// The wait cursor is reset in the finally block, so an exception from LoadScript still
			// restores the default cursor.
			Cursor = Cursors.WaitCursor;
			try
			{
				result = ResultCache.LoadScript(context.FileName, messages, invalidateCharts);
			}
			catch (Exception ex)
			{
				// The exception becomes an ordinary message, so the counting below treats it like
				// loader output, while result stays null.
				messages.Add(context.FileName + StringTable.GetString401() + ex.Message);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
			// A failed load with no message that matches HasSearchTerm still counts one error. For
			// example, result null with messages ["x"] and no match gives an errorCount of 0 + 1 =
			// 1.
			int errorCount = messages.Count(ContainsSearchTerm) + (result == null && !messages.Any(HasSearchTerm) ? 1 : 0);
			int warningCount = messages.Count(ContainsSecondaryTerm);
			// The entry is overwritten on every evaluation: it holds a table string after a
			// failure and null after a success.
			Aliases[StringTable.GetString418() + context.FileName] = result == null ? StringTable.GetString320() : null;
			TabOrder = messages;
			if (alwaysReport || result == null || warningCount > 0)
			{
				// At most 50 messages are logged. The summary below still reports the full counts.
				foreach (string message in messages.Take(50))
				{
					AppendLogEntry(Translations.Translate(StringTable.GetString915()), message, message.Contains(StringTable.GetString916()) ? StringTable.GetString409() : StringTable.GetString320());
				}
				string source = Translations.Translate(StringTable.GetString915());
				string summary = string.Format(StringTable.GetString917(), context.FileName, errorCount, Translations.Translate(StringTable.GetString918()), warningCount, Translations.Translate(StringTable.GetString919()), stopwatch.ElapsedMilliseconds);
				AppendLogEntry(source, summary, result == null ? StringTable.GetString320() : StringTable.GetString324());
				// While IsRefreshing is set, a failure is logged but the toolbox panel is not
				// forced open or switched to page 8.
				if (result == null && !IsRefreshing)
				{
					settings.ToolboxAcik = true;
					ApplyPanelVisibility();
					BackupWorkspace.SelectPage(8);
				}
			}
			// Charts are repainted only after a successful load with invalidateCharts set, and
			// only those whose indicator list has an entry accepted by context.MatchesFileName.
			if (result != null && invalidateCharts)
			{
				foreach (ChartPanel chart in chartHost2.Charts)
				{
					if (chart.Settings.Gostergeler.Any(context.MatchesFileName))
					{
						chart.Invalidate();
					}
				}
			}
			RefreshSuggestions();
			return result;
		}

		/// <summary>
		/// Shows a status message when no chart is given. Otherwise it builds an indicator setting
		/// for the file, and adds it to the chart and logs it only if ConfirmGraphicEdit accepts
		/// it.
		/// </summary>
		public void LoadGraphicFile(ChartPanel chart, string fileName)
		{
			if (chart == null)
			{
				statusLabel.Text = Translations.Translate(StringTable.GetString596());
				return;
			}
			GostergeAyar indicator = new GostergeAyar { Tur = StringTable.GetString920(), Dosya = fileName, Fiyat = StringTable.GetString921() };
			if (!ConfirmGraphicEdit(indicator, chart.GetTitle()))
			{
				return;
			}
			chart.AddIndicator(indicator);
			AddLogEntry(Translations.Translate(StringTable.GetString319()), chart.GetTitle() + StringTable.GetString401() + Path.GetFileNameWithoutExtension(fileName) + StringTable.GetString323() + Translations.Translate(StringTable.GetString487()), StringTable.GetString324());
		}

		/// <summary>
		/// Returns false when the script fails to evaluate or its definition reports an error. When
		/// StartupArgument equals a table string it returns true without showing a dialog.
		/// Otherwise it returns true only when the settings dialog closes with OK.
		/// </summary>
		private bool ConfirmGraphicEdit(GostergeAyar indicator, string title)
		{
			// Passing false for both flags keeps open charts from being repainted and logs
			// messages only on failure or warnings.
			if (EvaluateFile(indicator.Dosya, false, false) == null)
			{
				return false;
			}
			KumTanim definition = ResultCache.LoadDefinition(indicator.Dosya, indicator.Girdiler);
			OzelSonuc meta = definition.Meta;
			// Meta.Hata holds the definition's error text. A non-null value is both logged and
			// shown in a message box before the edit is refused.
			if (meta.Hata != null)
			{
				AppendLogEntry(Path.GetFileNameWithoutExtension(indicator.Dosya), meta.Hata, StringTable.GetString320());
				MessageDialogs.Show(this, meta.Hata, Path.GetFileNameWithoutExtension(indicator.Dosya), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			if (Program.StartupArgument == StringTable.GetString340())
			{
				return true;
			}
			using (SettingsDialog2 dialog = new SettingsDialog2(indicator, definition, title))
			{
				return dialog.ShowDialog(this) == DialogResult.OK;
			}
		}

		/// <summary>
		/// Opens the named file in the editor, always passing true as the second argument.
		/// </summary>
		private void OpenSavedFile(string fileName)
		{
			OpenEditor(fileName, true);
		}

		/// <summary>
		/// Prompts for a file name, fixes its extension, replaces invalid characters, and writes a
		/// new script from ScriptBuilder into the cache directory. It then refreshes suggestions
		/// and opens the file in the editor.
		/// </summary>
		private void SaveNewTemplate()
		{
			string name = PromptForText(Translations.Translate(StringTable.GetString922()), Translations.Translate(StringTable.GetString923()), StringTable.GetString447());
			if (string.IsNullOrEmpty(name))
			{
				return;
			}
			string extension = FileExtensions.GetExtension(name);
			// A name with none of the three accepted extensions keeps its full text and gets the
			// Mql5 extension added. A name that already has one of them loses it here, and it is
			// added back when the path is built.
			if (extension != global::App.FileExtensions.Mql4 && extension != global::App.FileExtensions.CSharp && extension != global::App.FileExtensions.Mql5)
			{
				extension = global::App.FileExtensions.Mql5;
			}
			else
			{
				name = Path.GetFileNameWithoutExtension(name);
			}
			// Every character that Path.GetInvalidFileNameChars reports is replaced with '_', so
			// the combined path cannot contain them.
			foreach (char invalid in Path.GetInvalidFileNameChars())
			{
				name = name.Replace(invalid, '_');
			}
			string path = Path.Combine(ResultCache.GetCacheDirectory(), name + extension);
			// An existing file is never overwritten. The user gets a warning and nothing is
			// written.
			if (File.Exists(path))
			{
				MessageDialogs.Show(this, Translations.Translate(StringTable.GetString452()), Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			try
			{
				Directory.CreateDirectory(ResultCache.GetCacheDirectory());
				File.WriteAllText(path, ScriptBuilder.BuildScript(name, extension).Replace(StringTable.GetString327(), StringTable.GetString453()).Replace(StringTable.GetString453(), StringTable.GetString327()), new UTF8Encoding(false));
			}
			catch (Exception ex)
			{
				AddLogEntry(Translations.Translate(StringTable.GetString640()), ex.Message, StringTable.GetString320());
				return;
			}
			// Suggestions are refreshed before the editor opens, so the new file is already
			// listed.
			RefreshSuggestions();
			OpenSavedFile(name + extension);
		}

		/// <summary>
		/// Returns a submenu holding one disabled placeholder item. Its real contents come from
		/// context.Populate, which runs on DropDownOpening each time the menu opens.
		/// </summary>
		private ToolStripMenuItem BuildGraphicsMenu()
		{
			DropDownContext context = new DropDownContext();
			context.Owner = this;
			context.Menu = CreateSubmenu(StringTable.GetString924(), new ToolStripItem[0]);
			context.Menu.DropDownItems.Add(new ToolStripMenuItem(StringTable.GetString789()) { Enabled = false });
			context.Menu.DropDownOpening += context.Populate;
			return context.Menu;
		}

		/// <summary>
		/// Shows a small modal dialog with a text box that starts with initialName. It returns null
		/// on cancel; otherwise it returns the text after ChartStorage.ToSafeFileName.
		/// </summary>
		private string PromptForName(string title, string initialName)
		{
			using (Form dialog = new Form
			{
				Text = Translations.Translate(title),
				FormBorderStyle = FormBorderStyle.FixedDialog,
				MaximizeBox = false,
				MinimizeBox = false,
				ShowInTaskbar = false,
				StartPosition = FormStartPosition.CenterParent,
				ClientSize = new Size(330, 84),
				Font = new Font(StringTable.GetString13(), 9f)
			})
			{
				Label label = new Label { Text = Translations.Translate(StringTable.GetString497()) + StringTable.GetString703(), AutoSize = true, Location = new Point(12, 15) };
				TextBox input = new TextBox { Location = new Point(60, 12), Width = 256, Text = initialName };
				Button okButton = new Button { Text = Translations.Translate(StringTable.GetString330()), DialogResult = DialogResult.OK, Size = new Size(80, 26), Location = new Point(152, 48) };
				Button cancelButton = new Button { Text = Translations.Translate(StringTable.GetString704()), DialogResult = DialogResult.Cancel, Size = new Size(80, 26), Location = new Point(238, 48) };
				dialog.Controls.AddRange(new Control[] { label, input, okButton, cancelButton });
				dialog.AcceptButton = okButton;
				dialog.CancelButton = cancelButton;
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return null;
				}
				string name = ChartStorage.ToSafeFileName(input.Text);
				// A cleaned name equal to GetString925 is treated the same as a cancel.
				return name == StringTable.GetString925() ? null : name;
			}
		}

		/// <summary>
		/// Rebuilds the template menu from scratch. It adds a save item, an Open submenu and a
		/// direct apply item for each stored name, and adds a lazily filled history submenu only
		/// when an active chart, a session and its apiClient all exist.
		/// </summary>
		private void BuildTemplatesMenu(ToolStripItemCollection items)
		{
			MenuContext context = new MenuContext();
			context.Owner = this;
			items.Clear();
			ToolStripMenuItem saveItem = CreateMenuItem(StringTable.GetString926(), Keys.None, OnRefreshClicked);
			// Saving needs an active chart, so the item is disabled when there is none. The direct
			// apply items below follow the same rule.
			saveItem.Enabled = chartHost2.ActiveDocument != null;
			items.Add(saveItem);
			List<string> names = ChartStorage.ListNames(StringTable.iv());
			ToolStripMenuItem openMenu = CreateSubmenu(StringTable.GetString928(), new ToolStripItem[0]);
			foreach (string name in names)
			{
				// A new handler object is made for each name, so each menu item keeps its own name
				// while all of them share the same context.
				OpenLinkHandler handler = new OpenLinkHandler();
				handler.Context = context;
				handler.Link = name;
				openMenu.DropDownItems.Add(new ToolStripMenuItem(handler.Link, (Image)null, handler.OpenLink));
			}
			// The Open submenu is disabled when the store has no names, and in that case the
			// separator and apply items are skipped too.
			openMenu.Enabled = names.Count > 0;
			items.Add(openMenu);
			if (names.Count > 0)
			{
				items.Add(CreateSeparator());
				foreach (string name in names)
				{
					GraphicItemContext itemContext = new GraphicItemContext();
					itemContext.Context = context;
					itemContext.ItemName = name;
					items.Add(new ToolStripMenuItem(itemContext.ItemName, (Image)null, itemContext.Apply) { Enabled = chartHost2.ActiveDocument != null });
				}
			}
			// Position is set after the handlers above are built. They hold the same context
			// object, so they see this value when they are clicked later.
			context.Position = chartHost2.ActiveDocument;
			if (context.Position != null && session != null && session.apiClient != null)
			{
				ChartMenuContext menuContext = new ChartMenuContext();
				menuContext.Context = context;
				menuContext.HistoryMenu = CreateSubmenu(StringTable.GetString929(), new ToolStripItem[0]);
				menuContext.HistoryMenu.DropDownItems.Add(new ToolStripMenuItem(Translations.Translate(StringTable.GetString315())) { Enabled = false });
				menuContext.HistoryMenu.DropDownOpening += menuContext.Populate;
				items.Add(CreateSeparator());
				items.Add(menuContext.HistoryMenu);
			}
		}

		/// <summary>
		/// Fetches a template for the symbol through the API and asks for confirmation unless
		/// IsPublished is set. It then replaces the chart's indicators and objects with the
		/// template's, resets and activates the chart, and saves the layout. It returns a summary
		/// string, or a table string that describes the failure or the refusal.
		/// </summary>
		public string ApplyTemplate(ChartPanel chart, ChartDataLoader.SymbolInfo symbol)
		{
			if (chart == null || symbol == null)
			{
				return StringTable.GetString930();
			}
			ChartDataLoader.ChartSettings template;
			try
			{
				// Network and parse errors are caught together. Each is shown in a message box and
				// returned after a fixed prefix, with the chart left untouched.
				template = ChartDataLoader.ParseChartSettings(ChartDataLoader.FetchQuoteValue(session.apiClient, chart.Settings.Kod, symbol.Id), symbol.Name);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Translations.Translate(StringTable.GetString929()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return StringTable.GetString931() + ex.Message;
			}
			if (!IsPublished && MessageBox.Show(this, string.Format(Translations.Translate(StringTable.GetString932()), symbol.Code, template.IndicatorSettings.Count, template.ObjectSettings.Count), Translations.Translate(StringTable.GetString929()), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
			{
				return StringTable.GetString933();
			}
			// The loop runs over a copy, so RemoveIndicator can change Gostergeler without
			// breaking the iteration.
			foreach (GostergeAyar indicator in chart.Settings.Gostergeler.ToList())
			{
				chart.RemoveIndicator(indicator);
			}
			chart.RemoveObjects(chart.Settings.Nesneler.ToList());
			foreach (GostergeAyar indicator in template.IndicatorSettings)
			{
				chart.AddIndicator(indicator);
			}
			// Objects are appended straight to the settings list, while indicators go through
			// AddIndicator.
			chart.Settings.Nesneler.AddRange(template.ObjectSettings);
			chart.RequestReset();
			chartHost2.ActivateDocument(chart);
			// The template's Title is used as a timeframe and is applied only when it is present
			// and differs from the chart's current Tf.
			if (template.Title != null && template.Title != chart.Settings.Tf)
			{
				SetActiveTimeframe(template.Title);
			}
			chart.Invalidate();
			SaveChartLayout();
			// For example, 3 indicators and 2 objects with missing names [a, a, b] gives counts 3
			// and 2 followed by "a" and "b" listed once each, because of Distinct. With no missing
			// names, a fixed table string is appended instead.
			string summary = string.Concat(new object[]
			{
				template.IndicatorSettings.Count,
				StringTable.GetString323(),
				Translations.Translate(StringTable.GetString934()),
				StringTable.GetString333(),
				template.ObjectSettings.Count,
				StringTable.GetString323(),
				Translations.Translate(StringTable.GetString935()),
				template.MissingNames.Count > 0
					? StringTable.GetString854() + Translations.Translate(StringTable.GetString936()) + StringTable.GetString401() + string.Join(StringTable.GetString333(), template.MissingNames.Distinct().ToArray())
					: StringTable.GetString18()
			});
			AddLogEntry(Translations.Translate(StringTable.GetString319()), chart.GetTitle() + StringTable.GetString401() + Translations.Translate(StringTable.GetString929()) + StringTable.GetString937() + symbol.Code + StringTable.GetString938() + summary, StringTable.GetString324());
			return summary;
		}

		/// <summary>
		/// Creates a submenu that handler.PopulateDropDown fills on each opening, and also adds it
		/// to MenuItems before returning it.
		/// </summary>
		private ToolStripMenuItem BuildDynamicMenu()
		{
			DropDownPopulateHandler handler = new DropDownPopulateHandler();
			handler.Owner = this;
			handler.Menu = CreateSubmenu(StringTable.GetString238(), new ToolStripItem[0]);
			handler.Menu.DropDownOpening += handler.PopulateDropDown;
			MenuItems.Add(handler.Menu);
			return handler.Menu;
		}

		/// <summary>
		/// Saves the active chart's settings under a name the user enters. The prompt starts with
		/// the instrument name, or a table string when the chart has no instrument. An existing
		/// name is overwritten only after a Yes answer.
		/// </summary>
		private void SaveCurrentChart()
		{
			ChartPanel chart = chartHost2.ActiveDocument;
			if (chart == null)
			{
				return;
			}
			string name = PromptForName(StringTable.GetString926(), chart.Instrument != null ? chart.Instrument.Name : StringTable.GetString939());
			if (name == null)
			{
				return;
			}
			if (ChartStorage.Exists(StringTable.iv(), name) && MessageDialogs.Show(this, Translations.Translate(StringTable.GetString940()) + StringTable.GetString323() + name, Translations.Translate(StringTable.GetString926()), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
			{
				return;
			}
			ChartStorage.SaveChart(name, chart.Settings);
			AddLogEntry(Translations.Translate(StringTable.GetString319()), Translations.Translate(StringTable.GetString926()) + StringTable.GetString401() + name, StringTable.GetString324());
		}

		/// <summary>
		/// Loads stored chart settings into the active chart. OnAlgoGraphChanged runs before the
		/// load, so it has already run even when the load fails and the method returns after
		/// logging.
		/// </summary>
		private void AppConfig(string name)
		{
			ChartPanel chart = chartHost2.ActiveDocument;
			if (chart == null)
			{
				return;
			}
			OnAlgoGraphChanged(chart);
			if (!ChartStorage.LoadChart(name, chart.Settings))
			{
				AddLogEntry(Translations.Translate(StringTable.GetString319()), Translations.Translate(StringTable.GetString941()) + StringTable.GetString401() + name + StringTable.GetString325() + Translations.Translate(StringTable.GetString942()), StringTable.GetString409());
				return;
			}
			// After a successful load, the cache is reset and saved and the callbacks are wired
			// again before the repaint and the menu refresh.
			chart.ResetCacheAndSave();
			WireChartCallbacks(chart);
			chart.Invalidate();
			RefreshMenuState();
			AddLogEntry(Translations.Translate(StringTable.GetString319()), Translations.Translate(StringTable.GetString941()) + StringTable.GetString401() + name, StringTable.GetString324());
		}

		/// <summary>
		/// Returns a submenu that handler.SaveItems fills each time it opens.
		/// </summary>
		private ToolStripMenuItem BuildSettingsMenu()
		{
			DropDownSaveHandler handler = new DropDownSaveHandler();
			handler.Owner = this;
			handler.Menu = CreateSubmenu(StringTable.GetString235(), new ToolStripItem[0]);
			handler.Menu.DropDownOpening += handler.SaveItems;
			return handler.Menu;
		}

		/// <summary>
		/// Rebuilds the profile menu. It adds zoom, open and save-as items, then a submenu that
		/// switches profiles, then one item per profile that calls RemoveProfile, with a check mark
		/// on the current profile.
		/// </summary>
		private void BuildProfileMenu(ToolStripItemCollection items)
		{
			items.Clear();
			items.Add(CreateMenuItemWithShortcutText(StringTable.GetString943(), StringTable.GetString944(), OnZoomIn));
			items.Add(CreateMenuItemWithShortcutText(StringTable.GetString945(), StringTable.GetString946(), OnZoomOut));
			items.Add(CreateMenuItem(StringTable.GetString180(), Keys.None, OnOpenProfile));
			items.Add(CreateMenuItem(StringTable.GetString947(), Keys.None, OnSaveProfileAs));
			List<string> profiles = GetProfileNames();
			ToolStripMenuItem submenu = CreateSubmenu(StringTable.GetString948(), new ToolStripItem[0]);
			foreach (string profile in profiles)
			{
				ProfileContext context = new ProfileContext();
				context.Owner = this;
				context.ProfileName = profile;
				ToolStripMenuItem item = new ToolStripMenuItem(context.ProfileName, (Image)null, context.SelectProfile);
				// Switching is disabled for the current profile and for the default profile name.
				item.Enabled = context.ProfileName != settings.Profil && context.ProfileName != StringTable.GetString314();
				submenu.DropDownItems.Add(item);
			}
			// GetProfileNames always includes the default name, so this submenu has at least one
			// item and is always enabled, even when every item in it is disabled.
			submenu.Enabled = submenu.DropDownItems.Count > 0;
			items.Add(submenu);
			items.Add(CreateSeparator());
			foreach (string profile in profiles)
			{
				ProfileDeleteHandler handler = new ProfileDeleteHandler();
				handler.Owner = this;
				handler.ProfileName = profile;
				items.Add(new ToolStripMenuItem(handler.ProfileName, (Image)null, handler.RemoveProfile) { Checked = handler.ProfileName == settings.Profil });
			}
		}

		/// <summary>
		/// Lists stored profile names and inserts the default name at index 0 only when it is
		/// missing. A stored entry with that name keeps its own position.
		/// </summary>
		private List<string> GetProfileNames()
		{
			List<string> profiles = ChartStorage.ListNames(StringTable.Jg());
			if (!profiles.Contains(StringTable.GetString314()))
			{
				profiles.Insert(0, StringTable.GetString314());
			}
			return profiles;
		}

		private void SaveDefaultGraphics()
		{
			// The snapshot is taken only while the current profile is empty or the default one.
			// Other profiles keep their charts in storage instead.
			if (string.IsNullOrEmpty(settings.Profil) || settings.Profil == StringTable.GetString314())
			{
				settings.DefaultGrafikler = ChartStorage.CloneCharts(settings.Grafikler ?? new List<GrafikAyar>());
			}
		}

		/// <summary>
		/// Saves the chart layout and writes the current charts, the active index and the layout
		/// under the given profile name. The default profile is not written to storage because its
		/// charts live in settings. It sets the profile as current only when activate is true, and
		/// always saves settings and logs.
		/// </summary>
		private void SwitchProfile(string profile, bool activate)
		{
			SaveChartLayout();
			// Leaving a different profile while on the default one first stores its charts in
			// DefaultGrafikler, so they can be restored later.
			if (activate && profile != settings.Profil)
			{
				SaveDefaultGraphics();
			}
			if (profile != StringTable.GetString314())
			{
				ChartStorage.SaveProfile(profile, settings.Grafikler ?? new List<GrafikAyar>(), settings.AktifGrafik, settings.GrafikDuzen);
			}
			if (activate)
			{
				settings.Profil = profile;
				UpdateProfileLabel();
			}
			settings.Save();
			AddLogEntry(Translations.Translate(StringTable.GetString319()), Translations.Translate(StringTable.GetString192()) + StringTable.GetString401() + profile + StringTable.GetString325() + Translations.Translate(StringTable.GetString950()), StringTable.GetString324());
		}

		/// <summary>
		/// Stores the outgoing profile, closes all open charts, reopens the charts of the target
		/// profile, activates one of them, applies the layout and saves settings.
		/// </summary>
		private void ChangeProfile(string profile)
		{
			// DataCache(false) runs before the chartHost2 null check, so it runs even when the
			// method returns early.
			if (settings.AlgoProfilDegisince && settings.AlgoAcik)
			{
				DataCache(false);
			}
			if (chartHost2 == null)
			{
				return;
			}
			// The outgoing profile is saved under its own name without activation, before any
			// chart is closed, so its charts are not lost.
			SwitchProfile(settings.Profil, false);
			if (profile != settings.Profil)
			{
				SaveDefaultGraphics();
			}
			List<GrafikAyar> charts;
			int activeIndex = 0;
			string layout = settings.GrafikDuzen;
			if (profile == StringTable.GetString314())
			{
				// DefaultGrafikler is taken and then cleared, so the next switch away from the
				// default profile takes a fresh snapshot.
				charts = settings.DefaultGrafikler ?? settings.Grafikler ?? new List<GrafikAyar>();
				activeIndex = settings.AktifGrafik;
				settings.DefaultGrafikler = null;
			}
			else
			{
				ChartStorage.ProfilVeri data = ChartStorage.LoadProfile(profile);
				// A missing profile is logged and the method returns with the current charts still
				// open. The outgoing profile has already been saved by then.
				if (data == null)
				{
					AddLogEntry(Translations.Translate(StringTable.GetString319()), Translations.Translate(StringTable.GetString192()) + StringTable.GetString401() + profile + StringTable.GetString325() + Translations.Translate(StringTable.GetString942()), StringTable.GetString409());
					return;
				}
				charts = data.Grafikler ?? new List<GrafikAyar>();
				activeIndex = data.Aktif;
				layout = data.Duzen ?? StringTable.GetString608();
			}
			foreach (ChartPanel chart in chartHost2.Charts.ToList())
			{
				// Each chart gets StopExpert with argument 4 before it is removed from the host.
				StopExpert(chart, 4);
				chartHost2.RemoveDocument(chart);
			}
			foreach (GrafikAyar chartSettings in charts)
			{
				Instrument instrument = itemCatalog.Find(chartSettings.Kod);
				// A chart whose Kod is not in itemCatalog is skipped without any message.
				if (instrument != null)
				{
					OpenChart(instrument, chartSettings);
				}
			}
			if (chartHost2.Charts.Count > 0)
			{
				// The active index is clamped to the reopened charts. For example, activeIndex 5
				// with 3 charts gives Min(5, 2) = 2, and -1 gives 0.
				chartHost2.ActivateDocument(chartHost2.Charts[Math.Max(0, Math.Min(activeIndex, chartHost2.Charts.Count - 1))]);
			}
			chartHost2.SetLayout(layout ?? StringTable.GetString608());
			settings.Profil = profile;
			UpdateProfileLabel();
			settings.Save();
			RefreshMenuState();
			BuildWindowTitle();
			AddLogEntry(Translations.Translate(StringTable.GetString319()), Translations.Translate(StringTable.GetString192()) + StringTable.GetString401() + profile, StringTable.GetString324());
		}

		/// <summary>
		/// Saves the active chart's settings as a chart template under a name the user enters. The
		/// prompt starts with the chart title, with one substring replaced. An existing name is
		/// overwritten only after a Yes answer.
		/// </summary>
		private void RenameChart()
		{
			ChartPanel chart = chartHost2.ActiveDocument;
			if (chart == null)
			{
				return;
			}
			// The layout is saved before the prompt, so the template stores the current chart
			// settings.
			SaveChartLayout();
			string name = PromptForName(StringTable.GetString177(), chart.GetTitle().Replace(StringTable.GetString599(), StringTable.GetString323()));
			if (name == null)
			{
				return;
			}
			if (ChartStorage.Exists(StringTable.Jh(), name) && MessageDialogs.Show(this, Translations.Translate(StringTable.GetString940()) + StringTable.GetString323() + name, Translations.Translate(StringTable.GetString177()), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
			{
				return;
			}
			ChartStorage.SaveChartTemplate(name, chart.Settings);
			AddLogEntry(Translations.Translate(StringTable.GetString319()), Translations.Translate(StringTable.GetString177()) + StringTable.GetString323() + name, StringTable.GetString324());
		}

		/// <summary>
		/// Shows a list dialog for chart templates that also offers deletion, then opens the chosen
		/// template as a new chart on its instrument.
		/// </summary>
		private void PickGraphicFromList()
		{
			DialogHolder holder = new DialogHolder();
			holder.Window = new Form
			{
				Text = Translations.Translate(StringTable.GetString178()),
				FormBorderStyle = FormBorderStyle.FixedDialog,
				MaximizeBox = false,
				MinimizeBox = false,
				ShowInTaskbar = false,
				StartPosition = FormStartPosition.CenterParent,
				ClientSize = new Size(380, 300),
				Font = new Font(StringTable.GetString13(), 9f)
			};
			try
			{
				GraphicPickerHandlers handlers = new GraphicPickerHandlers();
				handlers.Holder = holder;
				handlers.ProfileList = new ListBox { Bounds = new Rectangle(12, 12, 260, 276), IntegralHeight = false };
				// OnDeleted points to LoadProfiles, and calling it before ShowDialog fills the
				// list the first time.
				handlers.OnDeleted = handlers.LoadProfiles;
				Button okButton = new Button { Text = Translations.Translate(StringTable.GetString841()), Bounds = new Rectangle(282, 12, 86, 26), DialogResult = DialogResult.OK };
				Button deleteButton = new Button { Text = Translations.Translate(StringTable.GetString543()), Bounds = new Rectangle(282, 44, 86, 26) };
				Button cancelButton = new Button { Text = Translations.Translate(StringTable.GetString704()), Bounds = new Rectangle(282, 262, 86, 26), DialogResult = DialogResult.Cancel };
				deleteButton.Click += handlers.DeleteSelected;
				handlers.ProfileList.DoubleClick += handlers.ConfirmSelection;
				holder.Window.Controls.AddRange(new Control[] { handlers.ProfileList, okButton, deleteButton, cancelButton });
				holder.Window.AcceptButton = okButton;
				holder.Window.CancelButton = cancelButton;
				handlers.OnDeleted();
				// The method stops on cancel or when nothing is selected, including after a
				// double-click with no item chosen.
				if (holder.Window.ShowDialog(this) != DialogResult.OK || handlers.ProfileList.SelectedItem == null)
				{
					return;
				}
				string name = (string)handlers.ProfileList.SelectedItem;
				GrafikAyar chartSettings = ChartStorage.LoadChartTemplate(name);
				Instrument instrument = chartSettings != null ? itemCatalog.Find(chartSettings.Kod) : null;
				// A template that failed to load and a template whose code is not in the catalog
				// lead to the same logged message.
				if (instrument == null)
				{
					AddLogEntry(Translations.Translate(StringTable.GetString319()), Translations.Translate(StringTable.GetString178()) + StringTable.GetString323() + name + StringTable.GetString325() + Translations.Translate(StringTable.GetString942()), StringTable.GetString409());
					return;
				}
				OpenChart(instrument, chartSettings);
				AddLogEntry(Translations.Translate(StringTable.GetString319()), Translations.Translate(StringTable.GetString178()) + StringTable.GetString323() + name, StringTable.GetString324());
			}
			finally
			{
				// The finally block disposes the dialog on every return path and on exceptions.
				if (holder.Window != null)
				{
					holder.Window.Dispose();
				}
			}
		}

		/// <summary>
		/// Moves to the profile step positions away in the GetProfileNames order, wrapping at both
		/// ends. With fewer than 2 profiles it does nothing. An unknown current profile counts as
		/// index 0.
		/// </summary>
		private void CycleProfile(int step)
		{
			List<string> profiles = GetProfileNames();
			if (profiles.Count < 2)
			{
				return;
			}
			int index = profiles.IndexOf(settings.Profil);
			if (index < 0)
			{
				index = 0;
			}
			// C# % keeps the sign of a negative operand, so Count is added before the second %.
			// For example, 3 profiles, index 0 and step -1 give ((-1 % 3) + 3) % 3 = 2.
			ChangeProfile(profiles[((index + step) % profiles.Count + profiles.Count) % profiles.Count]);
		}

		private void UpdateProfileLabel()
		{
			if (StatusConnection != null)
			{
				// A null or empty Profil is shown as the default profile name.
				StatusConnection.Text = string.IsNullOrEmpty(settings.Profil) ? StringTable.GetString314() : settings.Profil;
			}
		}

		/// <summary>
		/// Returns the milliseconds since 1970-01-01 UTC, with the fraction cut off by the cast.
		/// Using UtcNow keeps the local time zone offset out of the result.
		/// </summary>
		private static long GetUnixTimeMilliseconds()
		{
			return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}
	}
}
