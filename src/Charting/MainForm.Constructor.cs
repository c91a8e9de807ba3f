/*
 * Sets up the main charting window: the constructor creates the form's collections and timers,
 * keeps the passed settings, session, server info and branding, and then builds the window from
 * them. Before any layout work it updates settings state, subscribes to session events and starts
 * a one-minute timer that calls CheckLicenseExpiry. It raises HTTP connection limits, applies
 * font, theme and icon, builds the title, and only then calls BuildMainLayout and wires the form's
 * lifecycle and key events. Static helpers build translated menu items, and any item given no
 * handler comes out disabled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using App;
using Experts;

namespace Charting
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Every collection and timer is assigned before BuildMainLayout runs at the end, so none
		/// of these fields is null when layout code reaches them.
		/// </summary>
		public MainForm(ZalvaRa.Terminal.TAyar appSettings, ApiSession apiSession, ZalvaRa.Terminal.TSunucu serverInfo, ServerBranding branding)
		{
			this.HeaderNote = Resources.StringTable.GetString18();
			this.itemCatalog = new InstrumentSet();
			this.StandardToolItems = new List<ToolStripItem>();
			this.DrawToolItems = new List<ToolStripItem>();
			this.TimeToolItems = new List<ToolStripItem>();
			this.OperationToolItems = new List<ToolStripItem>();
			this.ToolItemsByKey = new Dictionary<string, ToolStripItem>();
			this.StandardToolKeys = new List<string>();
			this.DrawToolKeys = new List<string>();
			this.DefaultTimeToolOrder = new List<string>();
			this.OperationToolKeys = new List<string>();
			this.TimeToolKeys = new List<string>();
			this.ExtraToolItems = new List<ToolStripItem>();
			// RefreshTimer (250 ms), PollTimer (15 s) and refreshTimer (1 s) are three separate
			// timers whose names differ only by case in two of them; none is started here.
			this.RefreshTimer = new Timer
			{
				Interval = 250
			};
			this.PollTimer = new Timer
			{
				Interval = 15000
			};
			this.cacheLock = new object();
			this.QuoteCache = new Dictionary<string, KeyValuePair<double, long>>();
			this.SeenKeys = new HashSet<string>();
			this.LastMessage = Resources.StringTable.GetString165();
			// LastRefreshMs, selectedIndex, FocusedIndex and SearchCaret start at -1 rather than
			// 0.
			this.LastRefreshMs = -1L;
			// Documents and Aliases compare keys with OrdinalIgnoreCase, so "abc" and "ABC" map to
			// one entry; the other dictionaries and sets use case-sensitive default comparison.
			this.Documents = new Dictionary<string, CodeEditor>(StringComparer.OrdinalIgnoreCase);
			this.ButtonsByKey = new Dictionary<string, ToolStripButton>();
			this.SecondaryButtonsByKey = new Dictionary<string, ToolStripButton>();
			this.MenuItems = new List<ToolStripMenuItem>();
			this.selectedIndex = -1;
			this.ItemsList = new List<ChartPanel>();
			this.DragIndex = 40;
			this.FocusedIndex = -1;
			this.ListItemsByKey = new Dictionary<string, ListViewItem>();
			this.SortKey = Resources.StringTable.GetString18();
			this.SearchText = Resources.StringTable.GetString18();
			this.SearchCaret = -1;
			this.HasSearch = true;
			// NaN compares unequal to every number, itself included, so any equality test against
			// the first real value fails.
			this.lastValue = double.NaN;
			this.refreshTimer = new Timer
			{
				Interval = 1000
			};
			this.ColumnItemsByGroup = new Dictionary<string, List<ListViewItem>>();
			this.HistoryDeals = new List<Dictionary<string, object>>();
			this.menuGroups = new Dictionary<string, List<ToolStripMenuItem>>();
			this.pendingRecords = new List<Dictionary<string, object>>();
			this.HistoryKeys = new HashSet<string>();
			this.BaseTitle = Resources.StringTable.GetString18();
			this.ExtraMap = new Dictionary<ChartPanel, ExpertHost>();
			this.OrderedItems = new List<ChartPanel>();
			this.Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			this.ConfigPath = Resources.StringTable.GetString18();
			this.PublicPanels = new List<ExpertHost>();
			this.Caption = Resources.StringTable.GetString18();
			this.KindDescriptions = new Dictionary<string, ZalvaRa.Terminal.KumTanim>();
			this.settings = appSettings;
			this.session = apiSession;
			this.server = serverInfo;
			this.Branding = branding;
			// MaxBars is static, so this value applies to every CandleSeries in the process, not
			// just this window.
			CandleSeries.MaxBars = this.settings.EnFazlaCubuk;
			// Example: with AlgoHesapDegisince true, a stored SonAlgoHesap of "A" and a
			// ServerVersion of "B", AlgoAcik becomes false; an empty stored value skips the check.
			if (this.settings.AlgoHesapDegisince && this.settings.SonAlgoHesap.Length > 0)
			{
				string sonAlgoHesap = this.settings.SonAlgoHesap;
				string serverVersion = this.session.ServerVersion;
				if (sonAlgoHesap != serverVersion)
				{
					this.settings.AlgoAcik = false;
				}
			}
			// The overwrite must come after the comparison above, otherwise the check would always
			// see equal values; the next comparison then uses this session's ServerVersion.
			this.settings.SonAlgoHesap = this.session.ServerVersion;
			this.session.AddTokenRefreshedListener(this.QueueTitleUpdate);
			this.session.AddSessionEndedListener(this.ShowStatusOnUi);
			// This timer is held only in a local, and its first tick comes after 60 seconds, not
			// at startup.
			Timer timer = new Timer
			{
				Interval = 60000
			};
			timer.Tick += this.CheckLicenseExpiry;
			timer.Start();
			// DefaultConnectionLimit affects service points created later; the next block also
			// raises the limit on the server's own point. A malformed server Url throws from new
			// Uri and is silently ignored.
			try
			{
				ServicePointManager.DefaultConnectionLimit = 64;
			}
			catch
			{
			}
			try
			{
				ServicePointManager.FindServicePoint(new Uri(this.server.Url)).ConnectionLimit = 64;
			}
			catch
			{
			}
			this.Font = new Font(Resources.StringTable.GetString13(), 9f);
			this.BackColor = ThemeManager.currentTheme.Surface;
			this.KeyPreview = true;
			try
			{
				// Falls back to a 32-pixel icon when the 256-pixel one is null; if both are null
				// or creation throws, the form keeps its default icon.
				Icon icon = this.Branding.CreateIcon(256) ?? this.Branding.CreateIcon(32);
				if (icon != null)
				{
					this.Icon = icon;
				}
			}
			catch
			{
			}
			this.HandleCreated += this.RefreshStatusText;
			this.BuildWindowTitle();
			// The indexer assignment overwrites existing keys instead of throwing on duplicates,
			// and the states are in place before BuildMainLayout runs.
			foreach (KeyValuePair<string, bool> keyValuePair in this.settings.OtoHizala)
			{
				SortableListView.PersistedStates[keyValuePair.Key] = keyValuePair.Value;
			}
			this.BuildMainLayout();
			this.Load += this.OnPrimaryAction;
			this.Shown += this.OnSecondaryAction;
			this.FormClosing += this.OnFormClosing;
			this.KeyDown += this.OnKeyDownShortcuts;
		}

		private void BuildWindowTitle()
		{
			List<string> list = new List<string>();
			// UserCode stands in for ServerVersion only when ServerVersion is empty.
			list.Add((this.session.ServerVersion.Length == 0) ? this.session.UserCode : this.session.ServerVersion);
			list.Add(this.server.Ad);
			string item = ((this.session.GetRole() != Resources.StringTable.GetString166()) ? Translations.Translate(Resources.StringTable.GetString167()) : (Resources.StringTable.GetString168() + Translations.Translate(Resources.StringTable.GetString167())));
			list.Add(item);
			list.Add(this.Branding.Title);
			// If chartHost2 or its ActiveDocument is still null, as it may be when called from the
			// constructor before layout, the document-title segment is left out.
			this.Text = string.Join(Resources.StringTable.GetString169(), list.ToArray()) + ((this.chartHost2 != null && this.chartHost2.ActiveDocument != null) ? (Resources.StringTable.GetString170() + this.chartHost2.ActiveDocument.GetTitle() + Resources.StringTable.GetString171()) : Resources.StringTable.GetString18()) + (this.session.IsRestricted ? (Resources.StringTable.GetString172() + Translations.Translate(Resources.StringTable.GetString173()) + Resources.StringTable.GetString174()) : Resources.StringTable.GetString18());
		}

		/// <summary>
		/// Keys.None leaves ShortcutKeys unset; a null handler gives a disabled item whose tooltip
		/// is the same translated string RefreshStatusText shows.
		/// </summary>
		private static ToolStripMenuItem CreateMenuItem(string text, Keys shortcut, EventHandler handler)
		{
			ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem(Translations.Translate(text));
			if (shortcut != Keys.None)
			{
				toolStripMenuItem.ShortcutKeys = shortcut;
			}
			if (handler != null)
			{
				toolStripMenuItem.Click += handler;
			}
			else
			{
				toolStripMenuItem.Enabled = false;
				toolStripMenuItem.ToolTipText = Translations.Translate(Resources.StringTable.GetString175());
			}
			return toolStripMenuItem;
		}

		/// <summary>
		/// Only display text is set, never ShortcutKeys, so pressing the shown keys does not
		/// trigger this item.
		/// </summary>
		private static ToolStripMenuItem CreateMenuItemWithShortcutText(string text, string shortcutText, EventHandler handler)
		{
			ToolStripMenuItem toolStripMenuItem = MainForm.CreateMenuItem(text, Keys.None, handler);
			toolStripMenuItem.ShortcutKeyDisplayString = shortcutText;
			return toolStripMenuItem;
		}

		/// <summary>
		/// Only the submenu's own text is translated here; the child items are added as given and
		/// in the given order.
		/// </summary>
		private static ToolStripMenuItem CreateSubmenu(string text, params ToolStripItem[] ogeler)
		{
			ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem(Translations.Translate(text));
			toolStripMenuItem.DropDownItems.AddRange(ogeler);
			return toolStripMenuItem;
		}

		private static ToolStripSeparator CreateSeparator()
		{
			return new ToolStripSeparator();
		}

		private void RefreshStatusText(object sender, EventArgs e)
		{
			this.statusLabel.Text = Translations.Translate(Resources.StringTable.GetString175());
		}
	}
}
