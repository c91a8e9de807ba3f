/*
 * Switches the WinForms UI between a light and a dark palette and keeps every open and
 * later-created form in step. ApplyTheme resolves the setting, with Auto following an OS registry
 * value, and swaps currentTheme. It then updates list-view colours, the native app mode and the
 * tool strip renderer, walks each open form to remap every control's colours from the old
 * palette's slot to the same slot of the new one, and finally notifies subscribers. InstallHooks
 * catches forms as they appear through a thread hook, a paint message filter and an idle scan,
 * which all lead to InitializeForm once per form. Native dark-mode functions are bound lazily
 * once, and static sets remember which controls were changed so light mode can undo only those.
 */
using System.Collections.Generic;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.Win32;
using Charting;
using Resources;

namespace App
{
	public static class ThemeManager
	{
		/// <summary>
		/// InstallHooks and UninstallHooks use these to place and remove a per-thread message hook;
		/// the hook procedure delegate must stay referenced in _hookProc for as long as the hook
		/// exists.
		/// </summary>
		[DllImport("user32.dll")] private static extern IntPtr SetWindowsHookEx(int idHook, HookProcedure lpfn, IntPtr hMod, uint dwThreadId);
		[DllImport("user32.dll")] private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll")] private static extern bool UnhookWindowsHookEx(IntPtr hhk);
		[DllImport("kernel32.dll")] private static extern uint GetCurrentThreadId();

		[DllImport("dwmapi.dll")] private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);
		[DllImport("dwmapi.dll")] private static extern int DwmGetWindowAttribute(IntPtr hwnd, int attr, out int attrValue, int attrSize);
		[DllImport("uxtheme.dll", CharSet = CharSet.Unicode)] private static extern int SetWindowTheme(IntPtr hwnd, string subAppName, string subIdList);

		[DllImport("user32.dll")] private static extern bool InvalidateRect(IntPtr hwnd, IntPtr rect, bool erase);
		[DllImport("user32.dll")] private static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll")] private static extern bool SetWindowPos(IntPtr hwnd, IntPtr insertAfter, int x, int y, int cx, int cy, uint flags);

		/// <summary>
		/// Receives the OS version record from RtlGetVersion; structSize must be set to the
		/// marshalled size before the call, which InitializeDynamicDarkMode does.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct OsVersionInfo
		{
			public int structSize, majorVersion, minorVersion, buildNumber, platformId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string servicePackVersion;
		}

		[DllImport("ntdll.dll")] private static extern int RtlGetVersion(ref OsVersionInfo versionInfo);
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)] private static extern IntPtr LoadLibrary(string libraryName);
		/// <summary>
		/// Takes the export as an IntPtr so that a numeric ordinal rather than a name can be
		/// passed.
		/// </summary>
		[DllImport("kernel32.dll")] private static extern IntPtr GetProcAddress(IntPtr module, IntPtr ordinal);

		/// <summary>
		/// Both palettes fill the same slots, so an index into GetAll means the same role in each;
		/// TransformColor relies on this to move a colour from one palette to the other by
		/// position.
		/// </summary>
		public static readonly Palette LightPalette = new Palette
		{
			ColorSlot01 = SystemColors.Control, ColorSlot02 = Color.White, ColorSlot03 = Color.Black,
			ColorSlot04 = SystemColors.GrayText, ColorSlot05 = SystemColors.AppWorkspace,
			ColorSlot06 = SystemColors.ActiveCaption, ColorSlot07 = SystemColors.ActiveCaptionText,
			ColorSlot08 = SystemColors.InactiveCaption, ColorSlot09 = SystemColors.InactiveCaptionText,
			ColorSlot10 = SystemColors.ControlDark, ColorSlot11 = SystemColors.ControlLightLight, ColorSlot12 = Color.FromArgb(235, 235, 235),
			ColorSlot13 = Color.FromArgb(222, 222, 222), ColorSlot14 = Color.FromArgb(180, 180, 180),
			ColorSlot15 = SystemColors.Highlight, ColorSlot16 = SystemColors.HighlightText,
			ColorSlot17 = SystemColors.ControlLight, ColorSlot18 = Color.FromArgb(0, 0, 247), ColorSlot19 = Color.FromArgb(213, 0, 0),
			ColorSlot20 = Color.DarkGreen, ColorSlot21 = Color.Firebrick, ColorSlot22 = Color.Blue, ColorSlot23 = SystemColors.Control,
			ColorSlot24 = Color.DarkOrange
		};

		public static readonly Palette DarkPalette = new Palette
		{
			ColorSlot01 = Color.FromArgb(043, 043, 046), ColorSlot02 = Color.FromArgb(030, 030, 031), ColorSlot03 = Color.FromArgb(222, 222, 222),
			ColorSlot04 = Color.FromArgb(138, 138, 142), ColorSlot05 = Color.FromArgb(022, 022, 023),
			ColorSlot06 = Color.FromArgb(000, 084, 153), ColorSlot07 = Color.FromArgb(255, 255, 254),
			ColorSlot08 = Color.FromArgb(056, 056, 060), ColorSlot09 = Color.FromArgb(200, 200, 203),
			ColorSlot10 = Color.FromArgb(078, 078, 083), ColorSlot11 = Color.FromArgb(066, 066, 070), ColorSlot12 = Color.FromArgb(037, 037, 039),
			ColorSlot13 = Color.FromArgb(052, 052, 056), ColorSlot14 = Color.FromArgb(058, 058, 061),
			ColorSlot15 = Color.FromArgb(038, 079, 120), ColorSlot16 = Color.FromArgb(255, 255, 253), ColorSlot17 = Color.FromArgb(060, 062, 068),
			ColorSlot18 = Color.FromArgb(088, 150, 255), ColorSlot19 = Color.FromArgb(255, 092, 092), ColorSlot20 = Color.FromArgb(086, 200, 120),
			ColorSlot21 = Color.FromArgb(255, 112, 105), ColorSlot22 = Color.FromArgb(110, 168, 255), ColorSlot23 = Color.FromArgb(062, 062, 066),
			ColorSlot24 = Color.FromArgb(255, 170, 060)
		};

		// * Maps common design-time colors to the palette slot they stand for
		private static readonly KeyValuePair<Color,int>[] ACCENT_FORMS = { new KeyValuePair<Color,int>(SystemColors.ControlText,2), new KeyValuePair<Color,int>(SystemColors.WindowText,2), new KeyValuePair<Color,int>(SystemColors.Window,1), new KeyValuePair<Color,int>(Color.Gray,3), new KeyValuePair<Color,int>(SystemColors.ButtonFace,0), new KeyValuePair<Color,int>(Color.FromArgb(200, 200, 200),12), new KeyValuePair<Color,int>(Color.FromArgb(243, 243, 243),0), new KeyValuePair<Color,int>(Color.FromArgb(229, 229, 229),10), new KeyValuePair<Color,int>(Color.FromArgb(230, 230, 230),22) };

		/// <summary>
		/// Holds the user's choice and starts at the value ApplyTheme falls back to for unknown
		/// names, while currentTheme holds the palette actually in use.
		/// </summary>
		public static string themeSetting = StringTable.GetString3213();
		/// <summary>
		/// Stays light until the first ApplyTheme, whatever the OS setting is.
		/// </summary>
		public static Palette currentTheme = LightPalette;

		/// <summary>
		/// Indices into Palette.GetAll used for fore colours, while BACKGROUND_RULES lists those
		/// for back colours. Together the two sets cover 0 to 23 without overlap, so a value shared
		/// by a fore slot and a back slot is mapped by the property it came from.
		/// </summary>
		private static readonly int[] FOREGROUND_RULES = { 2, 3, 6, 8, 15, 17, 18, 19, 20, 21, 23 };
		private static readonly int[] BACKGROUND_RULES = { 0, 1, 4, 5, 7, 9, 10, 11, 12, 13, 14, 16, 22 };

		/// <summary>
		/// Multicast handler list raised at the end of each ApplyTheme.
		/// </summary>
		private static Action _changed;
		private static bool _hookInstalled;

		/// <summary>
		/// Kept in a static field so the garbage collector does not reclaim the delegate while
		/// native code still calls it through the hook.
		/// </summary>
		private static HookProcedure _hookProc;
		private static IntPtr _hookHandle = IntPtr.Zero;
		/// <summary>
		/// Counts only the forms first initialised from the hook callback; forms picked up by the
		/// paint filter or the idle scan are not counted.
		/// </summary>
		public static int hookedFormCount = 0;

		private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

		private delegate IntPtr HookProcedure(int code, IntPtr wParam, IntPtr lParam);
		private delegate int PreferredAppModeSetter(int mode);
		private delegate bool AllowDarkModeForWindowDelegate(IntPtr hwnd, bool allow);
		private delegate void NativeVoidAction();

		/// <summary>
		/// Set on the first InitializeDynamicDarkMode call, whether it succeeds or not, so the
		/// version check and export lookup run at most once.
		/// </summary>
		private static bool _darkStateChecked;
		public static string osVersionText = StringTable.UnknownVersionText();
		/// <summary>
		/// These four stay null when the OS is below the version gate, the library does not load or
		/// an export is missing; every caller checks for null first.
		/// </summary>
		private static PreferredAppModeSetter _setPreferredAppMode;
		private static AllowDarkModeForWindowDelegate _allowDarkModeForWindow;
		private static NativeVoidAction _flushMenuThemes;
		private static NativeVoidAction _refreshPolicy;

		/// <summary>
		/// Cached so that the same delegate instance is attached each time.
		/// </summary>
		private static EventHandler _onIdle;
		private static ControlEventHandler _onControlAdded;

		public static Palette Palette
		{
			get { return currentTheme; }
		}

		public static bool IsDarkThemeActive
		{
			get { return currentTheme == DarkPalette; }
		}

		public static Color SelectByTheme(Color light, Color dark)
		{
			if (currentTheme != DarkPalette) { return light; }
			return dark;
		}

		/// <summary>
		/// Handlers run on the thread that calls ApplyTheme, after all open forms have been
		/// recoloured.
		/// </summary>
		public static void SubscribeThemeChanged(Action handler)
		{
			_changed += handler;
		}

		public static void UnsubscribeThemeChanged(Action handler)
		{
			_changed -= handler;
		}

		// * Re-reads the OS setting on every call so a system theme change in Auto mode is picked up
		public static bool IsSystemDarkMode()
		{
			try
			{
				// A missing key or a missing value gives null, which is not an int, so both report
				// light. Only an int value of exactly 0 means dark, and any registry exception
				// also returns false.
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(StringTable.PersonalizeKeyPath()))
				{
					object raw = key == null ? null : key.GetValue(StringTable.LightThemeValueName());
					return raw is int && (int)raw == 0;
				}
			}
			catch { return false; }
		}

		public static void ApplyTheme(string theme)
		{
			// Any value other than the dark or light name is treated as Auto. The names are the ones
			// the theme menu and the self-tests pass: GetString1163 dark, GetString2127 light,
			// GetString3213 Auto.
			themeSetting = (theme == StringTable.GetString1163() || theme == StringTable.GetString2127()) ? theme : StringTable.GetString3213();

			// Dark when the setting is the dark name, or when it is Auto and the OS reports dark;
			// otherwise light. The old palette is kept because ApplyThemeToControl maps each
			// control's colours from that palette's slots to the new one.
			Palette next = themeSetting == StringTable.GetString1163() || (themeSetting == StringTable.GetString3213() && IsSystemDarkMode()) ? DarkPalette : LightPalette;
			Palette previous = currentTheme;
			currentTheme = next;

			// These statics are set before the forms are walked, so list views repainted during
			// the walk already use the new colours. The header fill and unfocused text get
			// Color.Empty in light mode instead of a palette colour.
			SortableListView.StripeColor = currentTheme.ColorSlot12;
			SortableListView.PlainRowColor = currentTheme.ColorSlot02;
			SortableListView.GroupRowColor = currentTheme.ColorSlot13;
			SortableListView.GridColor = currentTheme.ColorSlot14;
			SortableListView.HeaderFillColor = IsDarkThemeActive ? currentTheme.ColorSlot01 : Color.Empty;
			SortableListView.HeaderTextColor = currentTheme.ColorSlot03;
			SortableListView.HeaderBorderColor = currentTheme.ColorSlot10;
			SortableListView.SelectionColor = currentTheme.ColorSlot15;
			SortableListView.SelectedTextColor = currentTheme.ColorSlot16;
			SortableListView.InactiveSelectionColor = currentTheme.ColorSlot17;
			SortableListView.UnfocusedTextColor = IsDarkThemeActive ? currentTheme.ColorSlot03 : Color.Empty;

			// Updates the process-wide native app mode before any window is recoloured.
			RefreshAppMode();

			// Global renderer for tool strips in ManagerRenderMode; strips with their own renderer
			// are handled per control in ApplyColorsInternal.
			ToolStripManager.Renderer = IsDarkThemeActive ? (ToolStripRenderer)new DarkToolStripRenderer() : new ToolStripProfessionalRenderer();

			// Only forms that are open now are walked; forms created later are themed by
			// InitializeForm through the hooks.
			foreach (Form form in Application.OpenForms)
			{
				ApplyThemeToControl(form, previous);
			}

			// Copied to a local so the null check and the call use the same delegate list.
			Action changed = _changed;
			if (null != changed) { changed(); }
		}

		/// <summary>
		/// Both map methods take, as target, the palette the colour currently belongs to; the
		/// result belongs to currentTheme.
		/// </summary>
		public static Color MapBackColor(Color color, Palette target)
		{
			return TransformColor(color, target, false);
		}

		public static Color MapForeColor(Color color, Palette target)
		{
			return TransformColor(color, target, true);
		}

		/// <summary>
		/// Searches in three steps and returns the first hit: target's slot at a scope index, then
		/// ACCENT_FORMS entries whose index lies in the scope (only when target is LightPalette),
		/// then the other palette's slots. Colours are compared by ToArgb because Color equality
		/// also compares names. For example, a back colour equal to SystemColors.Window with no
		/// earlier match finds the entry with index 1, which is in BACKGROUND_RULES, and becomes
		/// toPalette[1]; as a fore colour that entry is skipped, since 1 is not in
		/// FOREGROUND_RULES.
		/// </summary>
		private static Color TransformColor(Color color, Palette target, bool includeAccentRules)
		{
			// Empty and fully transparent colours pass through unchanged, so transparent
			// backgrounds stay transparent.
			if (color.IsEmpty || color.A == 0) { return color; }
			int argb = color.ToArgb();

			int[] scopeRules = includeAccentRules ? FOREGROUND_RULES : BACKGROUND_RULES;
			Color[] fromPalette = target.GetAll();
			Color[] toPalette = currentTheme.GetAll();

			foreach (int index in scopeRules)
			{
				if (fromPalette[index].ToArgb() == argb) { return toPalette[index]; }
			}

			if (target == LightPalette)
			{
				foreach (KeyValuePair<Color,int> association in ACCENT_FORMS)
				{
					if (Array.IndexOf(scopeRules, association.Value) >= 0 && association.Key.ToArgb() == argb) { return toPalette[association.Value]; }
				}
			}

			// Catches controls that already hold the other palette's colours; a match still maps
			// to currentTheme's slot at that index. Colours that match nothing are returned as
			// they are.
			Color[] otherPalette = (LightPalette == target ? DarkPalette : LightPalette).GetAll();
			foreach (int index in scopeRules)
			{
				if (otherPalette[index].ToArgb() == argb) { return toPalette[index]; }
			}

			return color;
		}

		/// <summary>
		/// The form is recorded first so the hook, the paint filter and the idle scan never
		/// initialise it twice, and removal on FormClosed keeps closed forms out of the set. Shown
		/// applies the title bar again because the handle may not exist yet at this point.
		/// </summary>
		private static void InitializeForm(Form form)
		{
			_initializedForms.Add(form);
			form.FormClosed += delegate { _initializedForms.Remove(form); };
			form.Shown += delegate { ApplyTitleBarTheme(form); };

			// A new form carries its designer colours, so in dark mode it is mapped from
			// LightPalette; in light mode only the title bar needs setting.
			if (IsDarkThemeActive) { ApplyThemeToControl(form, LightPalette); }
			else { ApplyTitleBarTheme(form); }

			// Written only when the startup argument equals the log switch. It appends the time,
			// the form type name and the dark flag to a file whose path comes from TestArgA or a
			// default, and any write failure is ignored.
			if (Program.StartupArgument == StringTable.ThemeLogSwitch())
			{
				try
				{
					File.AppendAllText((Program.TestArgA ?? StringTable.DefaultThemeLogPath()).Replace(StringTable.GetString164(), StringTable.ThemeLogFileName()), string.Concat(new object[] { DateTime.Now.ToString(StringTable.LogTimestampFormat()), StringTable.GetString323(), form.GetType().Name, StringTable.ValueSeparator(), IsDarkThemeActive, Environment.NewLine }));
				}
				catch { }
			}
		}

		/// <summary>
		/// Clears _hookInstalled so that a later InstallHooks call installs again.
		/// </summary>
		public static void UninstallHooks()
		{
			if (_hookHandle != IntPtr.Zero) { UnhookWindowsHookEx(_hookHandle); _hookHandle = IntPtr.Zero; }
			_hookInstalled = false;
		}

		/// <summary>
		/// Runs for each message sent to a window on this thread, and negative codes are passed
		/// straight on. lParam points to a CWPSTRUCT whose fields are lParam, wParam, message and
		/// hwnd, each read at a multiple of IntPtr.Size. Only a WM_SHOWWINDOW that is showing a
		/// managed Form not yet recorded triggers InitializeForm, and failures there are swallowed.
		/// Every message is passed on with CallNextHookEx.
		/// </summary>
		private static IntPtr HookCallback(int code, IntPtr wParam, IntPtr lParam)
		{
			if (code >= 0)
			{
				int message = Marshal.ReadInt32(lParam, IntPtr.Size*2); // CWPSTRUCT.message
				if (24 == message && Marshal.ReadIntPtr(lParam, IntPtr.Size) != IntPtr.Zero) // WM_SHOWWINDOW, shown
				{
					Form form = Control.FromHandle(Marshal.ReadIntPtr(lParam, IntPtr.Size*3)) as Form; // CWPSTRUCT.hwnd
					if (null != form && !_initializedForms.Contains(form))
					{
						try { InitializeForm(form); hookedFormCount++; } catch { }
					}
				}
			}
			return CallNextHookEx(_hookHandle, code, wParam, lParam);
		}

		/// <summary>
		/// Guarded by _hookInstalled so repeated calls add nothing. The hook, the paint filter and
		/// the idle scan are three routes to InitializeForm, and each skips forms already in
		/// _initializedForms, so a form missed by one route is caught by another.
		/// </summary>
		public static void InstallHooks()
		{
			if (_hookInstalled) { return; }
			_hookInstalled = true;

			_hookProc = HookCallback;

			// * WH_CALLWNDPROC on the UI thread
			_hookHandle = SetWindowsHookEx(4, _hookProc, IntPtr.Zero, GetCurrentThreadId());

			Application.AddMessageFilter(new ThemeMessageFilter());

			if (null == _onIdle) { _onIdle = OnIdle; }
			Application.Idle += _onIdle;
		}

		/// <summary>
		/// Colour failures are logged rather than thrown, and the invalidate and title-bar steps
		/// still run so the control repaints with whatever was applied.
		/// </summary>
		public static void ApplyThemeToControl(Control control, Palette colors)
		{
			try { ApplyColorsInternal(control, colors); } catch (Exception ex) { Program.LogException(ex); }
			control.Invalidate(true);
			Form form = control as Form;
			if (null != form) { ApplyTitleBarTheme(form); }
		}

		/// <summary>
		/// HashSet.Add returns false for a control that is already subscribed, so ControlAdded is
		/// never attached twice; the entry is dropped when the control is disposed.
		/// </summary>
		private static void TrackControlAdditions(Control control)
		{
			if (!_trackedDynamicControls.Add(control)) { return; }

			if (null == _onControlAdded) { _onControlAdded = OnControlAdded; }
			control.ControlAdded += _onControlAdded;
			control.Disposed += delegate { _trackedDynamicControls.Remove(control); };
		}

		/// <summary>
		/// True only for tab controls that InvalidateTabControl has switched to owner drawing,
		/// which happens only while dark.
		/// </summary>
		public static bool IsCustomPaintTab(TabControl tabControl)
		{
			return _ownerDrawnTabControls.Contains(tabControl);
		}

		/// <summary>
		/// Fallback at paint time: any WM_PAINT on a managed control finds that control's form and
		/// initialises it if needed. It always returns false, so the message is still dispatched
		/// normally.
		/// </summary>
		private class ThemeMessageFilter : IMessageFilter
		{
			public bool PreFilterMessage(ref Message m)
			{
				if (m.Msg != 15) { return false; } // WM_PAINT

				Control owner = Control.FromChildHandle(m.HWnd);
				Form form = null != owner ? owner.FindForm() : null;
				if (null != form && !_initializedForms.Contains(form))
				{
					InitializeForm(form);
				}
				return false;
			}
		}

		/// <summary>
		/// Forms that have already been through InitializeForm; the hook, the filter and the idle
		/// scan share this set.
		/// </summary>
		private static readonly HashSet<Form> _initializedForms = new HashSet<Form>();

		/// <summary>
		/// Recolours one control and its subtree, mapping from previous to currentTheme. A
		/// ChartPanel and everything under it are skipped, because the return comes before the
		/// child loop. Each mapped colour is written only if the mapping changed it.
		/// </summary>
		private static void ApplyColorsInternal(Control control, Palette previous)
		{
			if (control is ChartPanel) { return; }
			TrackControlAdditions(control);

			Color background = control.BackColor;
			Color transformedBackground = MapBackColor(background, previous);
			if (transformedBackground.ToArgb() != background.ToArgb())
			{
				// Some controls throw when given a back colour they do not support, such as
				// transparent; the old colour is then kept.
				try { control.BackColor = transformedBackground; } catch { }
			}

			Color foreground = control.ForeColor;
			Color transformedForeground = MapForeColor(foreground, previous);
			if (transformedForeground.ToArgb() != foreground.ToArgb()) { control.ForeColor = transformedForeground; }

			// Forms get the base slots directly instead of relying on the mapping.
			if (control is Form) { control.BackColor = currentTheme.ColorSlot01; control.ForeColor = currentTheme.ColorSlot03; }

			ToolStrip toolStrip = control as ToolStrip;
			if (null != toolStrip)
			{
				// The render mode first seen is stored so light mode can restore it: System stays
				// System, and any other mode becomes ManagerRenderMode, which draws with the
				// renderer set in ApplyTheme.
				if (!_toolStripRenderModes.ContainsKey(toolStrip)) { _toolStripRenderModes[toolStrip] = toolStrip.RenderMode; }
				if (IsDarkThemeActive) { toolStrip.Renderer = new DarkToolStripRenderer(); } else if (_toolStripRenderModes[toolStrip] == ToolStripRenderMode.System) { toolStrip.RenderMode = ToolStripRenderMode.System; } else { toolStrip.RenderMode = ToolStripRenderMode.ManagerRenderMode; }
				ApplyItemStates(toolStrip.Items, previous);
			}

			ListView listView = control as ListView;
			if (null != listView)
			{
				foreach (ListViewItem item in listView.Items)
				{
					item.BackColor = MapBackColor(item.BackColor, previous);
					item.ForeColor = MapForeColor(item.ForeColor, previous);
					// Sub-items are recoloured only when they keep their own style; otherwise they
					// draw with the item's colours.
					if (!item.UseItemStyleForSubItems)
					{
						foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
						{
							subItem.BackColor = MapBackColor(subItem.BackColor, previous);
							subItem.ForeColor = MapForeColor(subItem.ForeColor, previous);
						}
					}
				}
				TrackDynamicDarkModeControl(listView);
			}

			TreeView treeView = control as TreeView;
			if (null != treeView)
			{
				// Tree views are set straight from the slots instead of being mapped.
				treeView.BackColor = currentTheme.ColorSlot02;
				treeView.ForeColor = currentTheme.ColorSlot03;
				treeView.LineColor = currentTheme.ColorSlot04;
				TrackDynamicDarkModeControl(treeView);
			}

			if (control is ListBox || control is TextBoxBase || control is ScrollBar) { TrackDynamicDarkModeControl(control); }

			ComboBox comboBox = control as ComboBox;
			if (null != comboBox)
			{
				// Only combo boxes that this code switched to Flat go into
				// _immersiveStyledControls, so light mode restores Standard on those alone; a
				// combo box designed as Flat is untouched in both modes.
				if (IsDarkThemeActive)
				{
					if (comboBox.FlatStyle != FlatStyle.Flat)
					{
						_immersiveStyledControls.Add(comboBox);
						comboBox.FlatStyle = FlatStyle.Flat;
					}
				}
				else if (_immersiveStyledControls.Remove(comboBox))
				{
					comboBox.FlatStyle = FlatStyle.Standard;
				}
			}

			ButtonBase buttonBase = control as ButtonBase;
			// Check boxes and radio buttons are left out. A button already in the set passes
			// again, so repeated dark passes refresh its colours, while a button designed as Flat
			// is not touched.
			if (null != buttonBase && !(buttonBase is CheckBox) && !(buttonBase is RadioButton))
			{
				if (IsDarkThemeActive)
				{
					if (buttonBase.FlatStyle != FlatStyle.Flat || _immersiveStyledControls.Contains(buttonBase))
					{
						_immersiveStyledControls.Add(buttonBase);
						buttonBase.FlatStyle = FlatStyle.Flat;
						buttonBase.BackColor = currentTheme.ColorSlot23;
						buttonBase.ForeColor = currentTheme.ColorSlot03;
						buttonBase.FlatAppearance.BorderColor = currentTheme.ColorSlot10;
					}
				}
				else if (_immersiveStyledControls.Remove(buttonBase))
				{
					// Brings back the standard look and, through UseVisualStyleBackColor, drops
					// the dark back colour.
					buttonBase.FlatStyle = FlatStyle.Standard;
					buttonBase.UseVisualStyleBackColor = true;
					buttonBase.ForeColor = currentTheme.ColorSlot03;
				}
			}

			TabPage tabPage = control as TabPage;
			// In dark mode the visual-style background is turned off so that the slot colour
			// actually shows.
			if (null != tabPage) { tabPage.UseVisualStyleBackColor = !IsDarkThemeActive; if (IsDarkThemeActive) { tabPage.BackColor = currentTheme.ColorSlot01; } }

			TabControl tabControl = control as TabControl;
			if (null != tabControl) { InvalidateTabControl(tabControl); }

			DataGridView grid = control as DataGridView;
			if (null != grid)
			{
				grid.EnableHeadersVisualStyles = !IsDarkThemeActive;
				grid.BackgroundColor = currentTheme.ColorSlot02;
				grid.GridColor = currentTheme.ColorSlot14;
				grid.DefaultCellStyle.BackColor = currentTheme.ColorSlot02;
				grid.DefaultCellStyle.ForeColor = currentTheme.ColorSlot03;
				grid.DefaultCellStyle.SelectionBackColor = currentTheme.ColorSlot15;
				grid.DefaultCellStyle.SelectionForeColor = currentTheme.ColorSlot16;
				grid.ColumnHeadersDefaultCellStyle.BackColor = currentTheme.ColorSlot01;
				grid.ColumnHeadersDefaultCellStyle.ForeColor = currentTheme.ColorSlot03;
				grid.RowHeadersDefaultCellStyle.BackColor = currentTheme.ColorSlot01;
			}

			ScrollableControl scrollable = control as ScrollableControl;
			// Auto-scrolling containers show scroll bars, so they are also given native dark
			// theming.
			if (null != scrollable && scrollable.AutoScroll) { TrackDynamicDarkModeControl(control); }

			if (null != control.ContextMenuStrip)
			{
				ApplyItemStates(control.ContextMenuStrip.Items, previous);
			}

			// Recurses into every child; controls hosted in tool strips are reached through
			// ApplyItemStates.
			foreach (Control child in control.Controls)
			{
				ApplyColorsInternal(child, previous);
			}
		}

		/// <summary>
		/// Fore colours are always remapped, while back colours are left alone when they are
		/// transparent or unchanged. Drop-down items are processed recursively, and hosted controls
		/// go through the full control path.
		/// </summary>
		private static void ApplyItemStates(ToolStripItemCollection items, Palette previous)
		{
			foreach (ToolStripItem item in items)
			{
				item.ForeColor = MapForeColor(item.ForeColor, previous);
				Color transformed = MapBackColor(item.BackColor, previous);
				if (Color.Transparent.ToArgb() != item.BackColor.ToArgb() && transformed.ToArgb() != item.BackColor.ToArgb()) { item.BackColor = transformed; }

				ToolStripDropDownItem dd = item as ToolStripDropDownItem;
				if (null != dd && dd.HasDropDownItems) { ApplyItemStates(dd.DropDownItems, previous); }
				ToolStripControlHost host = item as ToolStripControlHost;
				if (null != host && null != host.Control) { ApplyColorsInternal(host.Control, previous); }
			}
		}

		/// <summary>
		/// In dark mode the first call turns on user painting through the reflected style setter
		/// and attaches PaintTabControlHeader, and later calls only invalidate, so the handler is
		/// never added twice. In light mode only controls in the set are reverted: styles cleared,
		/// UpdateStyles tried and the handler removed.
		/// </summary>
		private static void InvalidateTabControl(TabControl tabControl)
		{
			if (IsDarkThemeActive)
			{
				if (_ownerDrawnTabControls.Contains(tabControl)) { tabControl.Invalidate(); return; }

				_ownerDrawnTabControls.Add(tabControl);
				_tabControlSetStyle.Invoke(tabControl, new object[] { ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true });
				tabControl.Paint += PaintTabControlHeader;
				tabControl.Invalidate();
			}
			else if (_ownerDrawnTabControls.Remove(tabControl))
			{
				tabControl.Paint -= PaintTabControlHeader;
				_tabControlSetStyle.Invoke(tabControl, new object[] { ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, false });
				try { _tabControlUpdateStyles.Invoke(tabControl, null); } catch { }
				tabControl.Invalidate();
			}
		}

		/// <summary>
		/// Draws the whole tab control while it is owner drawn. It fills the background, then draws
		/// each tab with a border. The selected tab is filled with slot 02 and given a 2-pixel
		/// line, along the bottom for bottom-aligned tabs and along the top otherwise; other tabs
		/// use slot 01. Text is centred and drawn without prefix handling.
		/// </summary>
		private static void PaintTabControlHeader(object sender, PaintEventArgs e)
		{
			TabControl tabControl = (TabControl)sender;
			Graphics graphics = e.Graphics;

			using (SolidBrush background = new SolidBrush(currentTheme.ColorSlot01)) { graphics.FillRectangle(background, tabControl.ClientRectangle); }

			for (int index=0; index < tabControl.TabCount; index++)
			{
				Rectangle rectangle = tabControl.GetTabRect(index);
				bool selected = index == tabControl.SelectedIndex;
				using (SolidBrush brush = new SolidBrush(selected ? currentTheme.ColorSlot02 : currentTheme.ColorSlot01)) { graphics.FillRectangle(brush, rectangle); }
				using (Pen pen = new Pen(currentTheme.ColorSlot10)) { graphics.DrawRectangle(pen, rectangle.X, rectangle.Y, rectangle.Width - 1, rectangle.Height - 1); }
				if (selected)
				{
					using (Pen indicatorPen = new Pen(currentTheme.ColorSlot22, 2))
					{
						if (tabControl.Alignment == TabAlignment.Bottom) { graphics.DrawLine(indicatorPen, rectangle.Left + 1, rectangle.Bottom - 2, rectangle.Right - 2, rectangle.Bottom - 2); }
						else { graphics.DrawLine(indicatorPen, rectangle.Left + 1, rectangle.Top + 1, rectangle.Right - 2, rectangle.Top + 1); }
					}
				}
				TextRenderer.DrawText(graphics, tabControl.TabPages[index].Text, tabControl.Font, rectangle, selected ? currentTheme.ColorSlot03 : currentTheme.ColorSlot04, TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
			}

			if (tabControl.TabCount > 0 && null != tabControl.SelectedTab)
			{
				// Grown by one pixel on each side so the border sits just outside the page area.
				Rectangle pageBounds = tabControl.DisplayRectangle;
				pageBounds.Inflate(1, 1);
				using (Pen pen = new Pen(currentTheme.ColorSlot10)) { graphics.DrawRectangle(pen, pageBounds.X, pageBounds.Y, pageBounds.Width - 1, pageBounds.Height - 1); }
			}
		}

		/// <summary>
		/// Reads the attribute back for diagnostics and returns the call's result code together
		/// with the value; reading Handle creates the window if it does not exist yet.
		/// </summary>
		public static string DescribeFormAttributes(Form form)
		{
			int value;
			int rc = DwmGetWindowAttribute(form.Handle, DWMWA_USE_IMMERSIVE_DARK_MODE, out value, 4);
			return StringTable.DwmResultPrefix() + rc + StringTable.ValueSeparator() + value;
		}

		/// <summary>
		/// Skipped until the handle exists, so it never forces window creation; the Shown handler
		/// calls it again later. If setting attribute 20 returns a non-zero result, the same value
		/// is tried with attribute 19. SetWindowPos only forces a frame change so that the title
		/// bar redraws.
		/// </summary>
		public static void ApplyTitleBarTheme(Form form)
		{
			if (!form.IsHandleCreated) { return; }

			int useDarkMode = IsDarkThemeActive ? 1 : 0;
			try
			{
				if (0 != DwmSetWindowAttribute(form.Handle, DWMWA_USE_IMMERSIVE_DARK_MODE, ref useDarkMode, Marshal.SizeOf(typeof(int)))) { DwmSetWindowAttribute(form.Handle, 19, ref useDarkMode, Marshal.SizeOf(typeof(int))); }
			}
			catch { }
			try { SetWindowPos(form.Handle, IntPtr.Zero, 0, 0, 0, 0, 55); } // SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_NOACTIVATE | SWP_FRAMECHANGED
			catch { }
		}

		/// <summary>
		/// Reading this triggers the one-time native lookup; it is true only when both the app-mode
		/// function and the per-window function were found.
		/// </summary>
		public static bool IsDarkModeSupported
		{
			get
			{
				InitializeDynamicDarkMode();
				return null != _setPreferredAppMode && null != _allowDarkModeForWindow;
			}
		}

		/// <summary>
		/// The flag is set before any work, so a failure or an early return is final for the
		/// process. osVersionText is filled before the gate, and nothing is bound when the major
		/// version is below 10 or the build number is below 17763. Each export is looked up by
		/// ordinal and bound only if found, so any subset may stay null; the library is not freed,
		/// which keeps those pointers valid.
		/// </summary>
		private static void InitializeDynamicDarkMode()
		{
			if (_darkStateChecked) { return; }
			_darkStateChecked = true;

			try
			{
				OsVersionInfo ver = new OsVersionInfo();
				ver.structSize = Marshal.SizeOf(typeof(OsVersionInfo));
				RtlGetVersion(ref ver);
				osVersionText = ver.majorVersion.ToString() + StringTable.VersionSeparator() + ver.minorVersion.ToString() + StringTable.VersionSeparator() + ver.buildNumber.ToString();

				if (ver.majorVersion < 10 || ver.buildNumber < 17763) { return; }

				IntPtr uxTheme = LoadLibrary(StringTable.UxThemeLibraryName());
				if (IntPtr.Zero == uxTheme) { return; }

				IntPtr procPreferredApp = GetProcAddress(uxTheme, new IntPtr(135));
				IntPtr procAllowForWindow = GetProcAddress(uxTheme, new IntPtr(133));
				IntPtr procFlush = GetProcAddress(uxTheme, new IntPtr(136));
				IntPtr procRefreshPolicy = GetProcAddress(uxTheme, new IntPtr(104));

				if (IntPtr.Zero != procPreferredApp) { _setPreferredAppMode = (PreferredAppModeSetter)Marshal.GetDelegateForFunctionPointer(procPreferredApp, typeof(PreferredAppModeSetter)); }
				if (IntPtr.Zero != procAllowForWindow) { _allowDarkModeForWindow = (AllowDarkModeForWindowDelegate)Marshal.GetDelegateForFunctionPointer(procAllowForWindow, typeof(AllowDarkModeForWindowDelegate)); }
				if (IntPtr.Zero != procFlush) { _flushMenuThemes = (NativeVoidAction)Marshal.GetDelegateForFunctionPointer(procFlush, typeof(NativeVoidAction)); }
				if (IntPtr.Zero != procRefreshPolicy) { _refreshPolicy = (NativeVoidAction)Marshal.GetDelegateForFunctionPointer(procRefreshPolicy, typeof(NativeVoidAction)); }
			}
			catch { }
		}

		private static void RefreshAppMode()
		{
			InitializeDynamicDarkMode();
			try
			{
				// Passes 2 in dark mode and 3 in light mode, then refreshes the policy and flushes
				// menu themes; each call is skipped when its export is missing, and exceptions are
				// ignored.
				if (null != _setPreferredAppMode) { _setPreferredAppMode(IsDarkThemeActive ? 2 : 3); }
				if (null != _refreshPolicy) { _refreshPolicy(); }
				if (null != _flushMenuThemes) { _flushMenuThemes(); }
			}
			catch { }
		}

		/// <summary>
		/// Controls given native dark theming; membership makes sure the HandleCreated and Disposed
		/// handlers are attached only once.
		/// </summary>
		private static HashSet<Control> _trackedDynamicDarkModeControls = new HashSet<Control>();

		/// <summary>
		/// Applies again on HandleCreated because a recreated handle is a new window that lacks the
		/// theme set on the old one; a control whose handle already exists is themed at once.
		/// </summary>
		private static void TrackDynamicDarkModeControl(Control control)
		{
			if (_trackedDynamicDarkModeControls.Add(control))
			{
				control.HandleCreated += delegate { ApplyImmersiveControlTheme(control); };
				control.Disposed += delegate { _trackedDynamicDarkModeControls.Remove(control); };
			}

			if (control.IsHandleCreated) { ApplyImmersiveControlTheme(control); }
		}

		/// <summary>
		/// The list-view header is a separate child window found with LVM_GETHEADER, so it is
		/// themed and repainted on its own.
		/// </summary>
		private static void ApplyImmersiveControlTheme(Control control)
		{
			ApplyWindowDarkMode(control.Handle, true);

			if (control is ListView)
			{
				IntPtr header = SendMessage(control.Handle, 4127, IntPtr.Zero, IntPtr.Zero); // LVM_GETHEADER
				if (IntPtr.Zero != header)
				{
					SetWindowTheme(header, IsDarkThemeActive ? StringTable.HeaderDarkThemeName() : null, null);
					InvalidateRect(header, IntPtr.Zero, true);
				}
			}
		}

		/// <summary>
		/// Allows or disallows native dark mode for the window according to IsDarkThemeActive, then
		/// sets the matching theme name; failures in either call are ignored.
		/// </summary>
		private static void ApplyWindowDarkMode(IntPtr handle, bool enable)
		{
			InitializeDynamicDarkMode();

			try { if (null != _allowDarkModeForWindow) { _allowDarkModeForWindow(handle, IsDarkThemeActive); } }
			catch { }
			try { SetWindowTheme(handle, IsDarkThemeActive ? StringTable.DarkExplorerThemeName() : StringTable.ExplorerThemeName(), null); }
			catch { }
		}

		/// <summary>
		/// Controls whose FlatStyle this code changed for dark mode; light mode restores only
		/// these.
		/// </summary>
		private static readonly HashSet<Control> _immersiveStyledControls = new HashSet<Control>();
		/// <summary>
		/// Last fallback: on each idle, every open form not yet initialised gets InitializeForm.
		/// </summary>
		private static void OnIdle(object sender, EventArgs e)
		{
			foreach (Form form in Application.OpenForms)
			{
				if (!_initializedForms.Contains(form))
				{
					InitializeForm(form);
				}
			}
		}
		/// <summary>
		/// New children of tracked controls arrive in designer colours, so they are mapped from
		/// LightPalette, and only in dark mode; in light mode those colours already fit.
		/// </summary>
		private static void OnControlAdded(object sender, ControlEventArgs e)
		{
			if (!IsDarkThemeActive) { return; }
			try { ApplyColorsInternal(e.Control, LightPalette); } catch { }
		}

		/// <summary>
		/// The render mode of each tool strip as first seen, so light mode can restore it.
		/// </summary>
		private static readonly Dictionary<ToolStrip, ToolStripRenderMode> _toolStripRenderModes = new Dictionary<ToolStrip, ToolStripRenderMode>();
		private static readonly HashSet<Control> _trackedDynamicControls = new HashSet<Control>();
		/// <summary>
		/// Tab controls currently switched to owner drawing by InvalidateTabControl.
		/// </summary>
		private static readonly HashSet<TabControl> _ownerDrawnTabControls = new HashSet<TabControl>();
		// The style setter is the one non-public Control method taking (ControlStyles, bool); it is
		// found by that signature because its name here is a hidden placeholder.
		private static readonly MethodInfo _tabControlSetStyle = Array.Find(typeof(Control).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance), m => { ParameterInfo[] p = m.GetParameters(); return p.Length == 2 && p[0].ParameterType == typeof(ControlStyles) && p[1].ParameterType == typeof(bool); });
		/// <summary>
		/// Looked up by a name from StringTable; InvalidateTabControl calls it after clearing the
		/// styles and ignores any failure.
		/// </summary>
		private static readonly MethodInfo _tabControlUpdateStyles = typeof(Control).GetMethod(StringTable.UpdateStylesMethodName(), BindingFlags.NonPublic | BindingFlags.Instance);
	}
}
