/*
 * Draws a custom-painted WinForms chart for one instrument and timeframe, with indicator panels
 * stacked under the main plot and user-drawn objects on top. The shared GrafikAyar in Settings
 * holds the persistent state (scale level, timeframe, indicators, objects), and the panel reads
 * and changes it in place. hoverIndex also marks the right-most visible bar: GetVisibleRange
 * derives the visible window from it, the step width and the reserved scroll area. The rectangles
 * in plotBounds and indicatorPanels drive hit testing and the scroll helpers. Object-list changes
 * go through PushUndoState, directly or via RaiseReset, which compares serialized snapshots and
 * keeps up to 50 earlier states for Undo.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;

namespace Charting
{
    public partial class ChartPanel : Control
    {
        private const int TopMargin = 18;
        public const double MinZoom = 0.1;
        public const double MaxZoom = 0.5;

        /// <summary>
        /// Upper bound for Settings.Olcek in ChangeScale; with GetStepWidth this caps the bar step
        /// at 1 &lt;&lt; 6 = 64 pixels.
        /// </summary>
        public const int MaxScale = 5;
        public const int MaxPoints = 2000;

        private const int LegendPanelHeight = 40;
        private const int AxisLabelHeight = 24;

        public CandleSeries Series;
        public readonly GrafikAyar Settings;
        public App.Instrument Instrument;
        public Func<List<Dictionary<string, object>>> RowProvider;
        public event Action<ChartPanel, int> HoverIndexChanged;
        public event Action<ChartPanel> Redrawn;
        public event Action<ChartPanel> Refreshed;
        public event Action<ChartPanel> Reset;
        public event Action<ChartPanel, NesneAyar> ObjectSelected;
        public event Action<ChartPanel> Scrolled;
        public bool CrosshairMode;
        private static Cursor customCursor;
        public bool ShowFrame;
        public string PendingLabel;
        public NesneAyar SelectedObject;
        public volatile string StatusText;
        public Rectangle LabelBounds;
        public bool showScrollbar;
        public event Action<ChartPanel> selectionChanged;
        public string Caption;
        public int PanelNumber;
        private bool isPanning;
        private Point panStart;
        private int panOriginIndex;
        private bool isMouseDown;
        private Point mouseDownPoint;
        private NesneAyar LastObject;
        private int dragIndex;
        private double dragStartValue;
        private double dragEndValue;
        private NesneAyar hoveredObject;
        private NesneAyar DraggedObject;
        private Rectangle plotBounds;
        private double RangeStart;
        private double RangeEnd;
        private List<NesneAyar> previousObjects;
        private string previousSnapshot;
        private bool isOnPlan;
        private bool isLogScale;
        private double[][] heikinAshiCache;
        private string heikinAshiKey;
        private Action<ChartPanel, Dictionary<string, object>, string, double> rowAction;
        private Dictionary<string, object> selectedRow;
        private string activeTarget;
        private string activeKey;
        private double activeValue;
        private bool isActive;
        private Action<ChartPanel, bool, double> TradeRequested;
        public double Zoom;
        private Action<ChartPanel, Point> TradePanelMoved;
        private Point DragStartScreen;
        private Point DragStartOrigin;
        private bool IsDragging;
        private bool IsSyncing;
        public List<ChartRow> TradeHistoryRows;
        private ChartRow activeSeries;
        public static Func<string, string> PromptProvider;
        private bool IsMeasuring;
        private Point measureStartPoint;
        private double measureStartBar;
        private double measureStartPrice;
        private bool hasPriceLimits;
        private double limitMin;
        private double limitMax;
        private double rotateDelta;
        private double rotateLimit;
        private int pointerMode;
        private int pointerIndex;
        private Point pointerLocation;
        private double pointerX;
        private double pointerY;
        private int bottomY;
        private string titleText;
        public GostergeAyar Indicator;
        private Action<ChartPanel, GostergeAyar> indicatorChanged;
        private Timer RedrawTimer;
        private bool isAnimating;
        private bool isLocked;
        private Action<ChartPanel, char> keyPressListeners;
        private string lastSignature;
        private Dictionary<string, string> previousObjects2;
        private int dragStartY;
        private int[] breakpoints;
        /// <summary>
        /// The volatile modifier makes every read of these fields see the latest array reference,
        /// so swapping in a whole new array is visible to another thread at once.
        /// </summary>
        public volatile PNesne[] Objects;
        public volatile PNesne[] ObjectsSnapshot;
        public Func<string, string, ChartPanel> GraphFactory;
        public bool HasYAxis;
        public bool HasXAxis;
        // 1 while the chart's expert may trade (algo trading on and allowed): the caption icon is drawn enabled.
        public int end;
        public Action<int, long, double, string, string> ActionInvoked;
        public Action<ChartPanel, string, string> TextRequested;
        private string prompt;
        private Timer ReleaseTimer;
        private Point MouseDownLocation;
        private bool MouseDownLeft;
        private PNesne pressedObject;
        private TextBox EditBox;
        private PNesne EditingObject;
        private DateTime LastMouseMoveTime;
        private int ReentryDepth;
        /// <summary>
        /// The three controls below use sizes and positions that tile this 288-pixel-wide strip:
        /// sell 14–112, volume 116–182, buy 186–284.
        /// </summary>
        private readonly Panel TradePanel = new Panel
        {
            Visible = false,
            Size = new Size(288, 40),
            BackColor = Color.FromArgb(246, 246, 246),
            BorderStyle = BorderStyle.None
        };
        /// <summary>
        /// new decimal(1, 0, 0, false, 2) is 1 scaled by 10^-2, so both the minimum and the step
        /// are 0.01 lots.
        /// </summary>
        private readonly NumericUpDown VolumeInput = new NumericUpDown
        {
            DecimalPlaces = 2,
            Minimum = new decimal(1, 0, 0, false, 2),
            Maximum = new decimal(100000),
            Increment = new decimal(1, 0, 0, false, 2),
            Width = 66,
            Location = new Point(116, 10),
            BorderStyle = BorderStyle.None,
            TextAlign = HorizontalAlignment.Center,
            Font = new Font(Resources.StringTable.GetString13(), 10f, FontStyle.Bold)
        };
        private readonly Button sellButton = new Button
        {
            Size = new Size(98, 32),
            Location = new Point(14, 3),
            FlatStyle = FlatStyle.Flat,
            ForeColor = Color.White,
            BackColor = Color.FromArgb(200, 60, 60),
            Font = new Font(Resources.StringTable.GetString13(), 8.5f, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleCenter
        };
        private readonly Button buyButton = new Button
        {
            Size = new Size(98, 32),
            Location = new Point(186, 3),
            FlatStyle = FlatStyle.Flat,
            ForeColor = Color.White,
            BackColor = Color.FromArgb(40, 110, 200),
            Font = new Font(Resources.StringTable.GetString13(), 8.5f, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleCenter
        };
        /// <summary>
        /// Volume starts at 0.01, which matches VolumeInput's minimum and step.
        /// </summary>
        private decimal VolumeDivisor = new decimal(1);
        private double Volume = 0.01;
        private int backgroundArgb = -2147483648;
        private Color GripDotColor = Color.FromArgb(150, 150, 150);
        private Color GripBorderColor = Color.FromArgb(160, 160, 160);
        /// <summary>
        /// Pairs a drawn point with its ChartRow, so a mouse position can be matched back to the
        /// row painted there.
        /// </summary>
        private readonly List<KeyValuePair<PointF, ChartRow>> hitTargets = new List<KeyValuePair<PointF, ChartRow>>();
        private readonly ToolTip tooltip = new ToolTip
        {
            InitialDelay = 150,
            ReshowDelay = 50
        };
        private readonly List<DrawStyle> plotMarkers = new List<DrawStyle>();
        /// <summary>
        /// Holds a double[] per indicator; keyed by the settings object itself, so reference
        /// identity decides the match.
        /// </summary>
        private readonly Dictionary<GostergeAyar, double[]> indicatorRanges = new Dictionary<GostergeAyar, double[]>();
        private readonly ToolTip hintTooltip = new ToolTip
        {
            InitialDelay = 250,
            ReshowDelay = 50,
            ShowAlways = true
        };
        public string HeaderText = Resources.StringTable.GetString18();
        public string FooterText = Resources.StringTable.GetString18();
        private PNesne[] items = new PNesne[0];
        private int activeSplitter = -1;
        /// <summary>
        /// Win32 call that sets or clears the visual-style theme of a native window handle.
        /// </summary>
        [DllImport("uxtheme.dll", EntryPoint = "SetWindowTheme", CharSet = CharSet.Unicode)]
        private static extern int SetWindowTheme(IntPtr hwnd, string appName, string idList);

        /// <summary>
        /// Win32 call that returns the handle of the window under a screen point.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "WindowFromPoint")]
        private static extern IntPtr WindowFromPoint(Point point);

        /// <summary>
        /// Builds the cursor once and shares it through a static field across all panels: a 32x32
        /// fully transparent bitmap, so the pointer shows nothing. If building the icon throws, the
        /// cross cursor is stored instead and is never retried.
        /// </summary>
        private static Cursor LoadCustomCursor()
        {
            if (ChartPanel.customCursor == null)
            {
                try
                {
                    using (Bitmap bitmap = new Bitmap(32, 32))
                    {
                        bitmap.MakeTransparent();
                        ChartPanel.customCursor = new Cursor(bitmap.GetHicon());
                    }
                }
                catch
                {
                    ChartPanel.customCursor = Cursors.Cross;
                }
            }
            return ChartPanel.customCursor;
        }

        /// <summary>
        /// Despite the name, this returns true for any point inside the main plot or inside any
        /// indicator panel rectangle, so it reports whether the point is over a data area at all.
        /// </summary>
        private bool HitTestLegend(Point point)
        {
            bool result;
            if (this.plotBounds.Contains(point))
            {
                result = true;
            }
            else
            {
                foreach (KeyValuePair<Rectangle, GostergeAyar> panelEntry in this.indicatorPanels)
                {
                    if (panelEntry.Key.Contains(point))
                    {
                        return true;
                    }
                }
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Compares by reference with the shared cursor from LoadCustomCursor, which is true only
        /// while that cursor is assigned.
        /// </summary>
        public bool IsCursorDefault()
        {
            return Cursor == LoadCustomCursor();
        }

        /// <summary>
        /// Per indicator: a string key plus the computed series. AddIndicator and
        /// ClearIndicatorCache drop the whole cache, while RemoveIndicator drops just its own
        /// entry.
        /// </summary>
        private readonly Dictionary<GostergeAyar, KeyValuePair<string, List<double[]>>> cache = new Dictionary<GostergeAyar, KeyValuePair<string, List<double[]>>>();
        /// <summary>
        /// -1 means no bar is chosen; GetVisibleRange then snaps it to the last bar, so the view
        /// follows the newest data.
        /// </summary>
        private int hoverIndex = -1;
        private Point lastMouse = new Point(-1, -1);
        private readonly List<KeyValuePair<Rectangle, GostergeAyar>> indicatorPanels = new List<KeyValuePair<Rectangle, GostergeAyar>>();
        /// <summary>
        /// Earlier object-list states, oldest at index 0; each entry is a deep clone and
        /// PushUndoState caps the count at 50.
        /// </summary>
        private readonly List<List<NesneAyar>> undoStack = new List<List<NesneAyar>>();
        /// <summary>
        /// The null fallbacks must run before PushUndoState, which clones Settings.Nesneler. That
        /// first push only records the baseline, because previousObjects is still null, so a new
        /// panel starts with an empty undo history.
        /// </summary>
        public ChartPanel(GrafikAyar settings)
        {
            this.Settings = settings;
            if (this.Settings.Renk == null)
            {
                this.Settings.Renk = GrafikRenk.FromName(this.Settings.Sema);
            }
            if (this.Settings.Gostergeler == null)
            {
                this.Settings.Gostergeler = new List<GostergeAyar>();
            }
            if (this.Settings.Nesneler == null)
            {
                this.Settings.Nesneler = new List<NesneAyar>();
            }
            this.PushUndoState();
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.Font = new Font(Resources.StringTable.Wu(), 7.5f);
            this.TabStop = true;
            this.WireControls();
        }

        public string GetTitle()
        {
            string kod;
            if (this.Instrument != null)
            {
                kod = this.Instrument.Name;
            }
            else
            {
                kod = this.Settings.Kod;
            }
            // Joins the instrument name, or the configured code when no instrument is attached,
            // with the period unit name of the current timeframe.
            return kod + Resources.StringTable.fn() + TimeFrames.GetPeriodUnitName(this.Settings.Tf);
        }

        private Color ToColor(int argb)
        {
            return Color.FromArgb(argb);
        }

        /// <summary>
        /// A per-object text color wins; otherwise the theme's OnPlan color is used. IndicatorColor
        /// follows the same rule.
        /// </summary>
        private Color ObjectColor(NesneAyar obj)
        {
            int? yazıRenk = obj.YaziRenk;
            return (!yazıRenk.HasValue) ? this.ToColor(this.Settings.Renk.OnPlan) : Color.FromArgb(obj.YaziRenk.Value);
        }

        private Color IndicatorColor(GostergeAyar indicator)
        {
            int? yazıRenk = indicator.YaziRenk;
            return (!yazıRenk.HasValue) ? this.ToColor(this.Settings.Renk.OnPlan) : Color.FromArgb(indicator.YaziRenk.Value);
        }

        /// <summary>
        /// Addition binds tighter than shift, so this is 1 &lt;&lt; (Olcek + 1): scale levels 0..5
        /// give steps of 2, 4, 8, 16, 32 and 64 pixels.
        /// </summary>
        private int GetStepWidth()
        {
            return 1 << this.Settings.Olcek + 1;
        }

        /// <summary>
        /// Steps up to 4 px draw 1-px bars; wider steps use 60% of the step, forced odd so a wick
        /// can sit on the center pixel. Step 8 gives 4.8 → 4 | 1 = 5, and step 64 gives 38.4 → 38 |
        /// 1 = 39.
        /// </summary>
        private int GetBarWidth()
        {
            int step = this.GetStepWidth();
            return (step <= 4) ? 1 : Math.Max(1, (int)(step * 0.6) | 1);
        }

        /// <summary>
        /// Clamps to 0..MaxScale and does nothing when the clamp leaves the level unchanged, so
        /// repeated zooming at a limit raises no Refreshed.
        /// </summary>
        public void ChangeScale(int delta)
        {
            int scale = Math.Max(0, Math.Min(MaxScale, this.Settings.Olcek + delta));
            if (scale != this.Settings.Olcek)
            {
                this.Settings.Olcek = scale;
                Invalidate();
                this.RaiseRefreshed();
            }
        }

        private void RaiseRefreshed()
        {
            if (this.Refreshed != null)
            {
                this.Refreshed(this);
            }
        }

        /// <summary>
        /// Records an undo state before notifying, so listeners that save Settings see the object
        /// list that was just recorded.
        /// </summary>
        private void RaiseReset()
        {
            this.PushUndoState();
            if (this.Reset != null)
            {
                this.Reset(this);
            }
        }

        private static List<NesneAyar> CloneObjects(List<NesneAyar> source)
        {
            List<NesneAyar> list = new List<NesneAyar>(source.Count);
            foreach (NesneAyar nesneAyar in source)
            {
                list.Add(nesneAyar.Clone());
            }
            return list;
        }

        public bool HasUndo()
        {
            return this.undoStack.Count > 0;
        }

        public int UndoDepth()
        {
            return this.undoStack.Count;
        }

        /// <summary>
        /// Undo works against the last recorded state: the previous clone is pushed only when the
        /// new serialized snapshot differs from it, so calls with no real change add no entry. Past
        /// 50 entries the oldest is dropped.
        /// </summary>
        private void PushUndoState()
        {
            List<NesneAyar> list = ChartPanel.CloneObjects(this.Settings.Nesneler);
            string currentSnapshot = ChartPanel.JsonSerializer.Serialize(list);
            if (this.previousObjects != null && currentSnapshot != this.previousSnapshot)
            {
                this.undoStack.Add(this.previousObjects);
                if (this.undoStack.Count > 50)
                {
                    this.undoStack.RemoveAt(0);
                }
            }
            this.previousObjects = list;
            this.previousSnapshot = currentSnapshot;
        }

        /// <summary>
        /// Pops the most recent state and restores a fresh clone into Settings.Nesneler.
        /// previousObjects is set to a separate clone, so later edits to the live list cannot
        /// change the baseline. Reset handlers are called directly, skipping PushUndoState, and the
        /// selection is cleared because the old references no longer appear in the list.
        /// </summary>
        public bool Undo()
        {
            bool historyEmpty = this.undoStack.Count == 0;
            bool result;
            if (historyEmpty)
            {
                result = false;
            }
            else
            {
                List<NesneAyar> list = this.undoStack[this.undoStack.Count - 1];
                this.undoStack.RemoveAt(this.undoStack.Count - 1);
                this.Settings.Nesneler.Clear();
                this.Settings.Nesneler.AddRange(ChartPanel.CloneObjects(list));
                this.previousObjects = ChartPanel.CloneObjects(list);
                this.previousSnapshot = ChartPanel.JsonSerializer.Serialize(this.previousObjects);
                this.SelectedObject = null;
                this.LastObject = null;
                Invalidate();
                if (this.Reset != null)
                {
                    this.Reset(this);
                }
                result = true;
            }
            return result;
        }

        public void RequestReset()
        {
            this.RaiseReset();
        }

        /// <summary>
        /// Names the hit object's type; a handle index is appended only when the hit was on a
        /// handle (handle &gt;= 0).
        /// </summary>
        public string GetTooltipText(PointF point)
        {
            int handle;
            NesneAyar nesneAyar = this.HitTestObject(Point.Round(point), out handle);
            string result;
            if (nesneAyar != null)
            {
                result = nesneAyar.Tur + ((handle >= 0) ? (Resources.StringTable.JL() + handle) : Resources.StringTable.GetString18());
            }
            else
            {
                result = Resources.StringTable.GetString239();
            }
            return result;
        }

        public List<PointF> GetObjectPoints(NesneAyar obj)
        {
            return this.GetHandles(obj);
        }

        public string GetCaption()
        {
            return this.ShowTextPrompt(Resources.StringTable.GetString301());
        }

        /// <summary>
        /// Sends the key through the same OnKeyDown path as a real key press, so the usual shortcut
        /// handling applies.
        /// </summary>
        public void SimulateKeyDown(Keys key)
        {
            this.OnKeyDown(new KeyEventArgs(key));
        }

        /// <summary>
        /// Copies the input first, so a caller may pass Settings.Nesneler itself or a live
        /// enumeration without it changing during the loop. An empty input returns without repaint
        /// or Reset.
        /// </summary>
        public void RemoveObjects(IEnumerable<NesneAyar> objects)
        {
            List<NesneAyar> list = new List<NesneAyar>(objects);
            bool nothingToRemove = list.Count == 0;
            if (!nothingToRemove)
            {
                foreach (NesneAyar nesneAyar in list)
                {
                    this.Settings.Nesneler.Remove(nesneAyar);
                    if (this.SelectedObject == nesneAyar)
                    {
                        this.SelectedObject = null;
                    }
                }
                Invalidate();
                this.RaiseReset();
            }
        }

        public void ClearHover()
        {
            this.hoverIndex = -1;
            Invalidate();
        }

        /// <summary>
        /// A negative index is first moved to the last bar, so from "no hover" the index ends on
        /// the last bar, and the index never passes it.
        /// </summary>
        public void MoveHoverNext()
        {
            bool noBars = this.Series == null || this.Series.Bars.Count == 0;
            if (!noBars)
            {
                if (this.hoverIndex < 0)
                {
                    this.hoverIndex = this.Series.Bars.Count - 1;
                }
                this.hoverIndex = Math.Min(this.Series.Bars.Count - 1, this.hoverIndex + 1);
                Invalidate();
            }
        }

        /// <summary>
        /// Clears the indicator cache and the selection, then records an undo state if the object
        /// list changed.
        /// </summary>
        public void ResetCacheAndSave()
        {
            this.cache.Clear();
            this.SelectedObject = null;
            this.PushUndoState();
            Invalidate();
        }

        public void AddIndicator(GostergeAyar indicator)
        {
            this.Settings.Gostergeler.Add(indicator);
            this.cache.Clear();
            Invalidate();
            this.RaiseRefreshed();
        }

        /// <summary>
        /// Also evicts the indicator from App.ResultCache, so adding it back recomputes its
        /// results.
        /// </summary>
        public void RemoveIndicator(GostergeAyar indicator)
        {
            this.Settings.Gostergeler.Remove(indicator);
            this.cache.Remove(indicator);
            App.ResultCache.EvictEntry(indicator);
            Invalidate();
            this.RaiseRefreshed();
        }

        public void ClearIndicatorCache()
        {
            this.cache.Clear();
            Invalidate();
        }

        /// <summary>
        /// An indicator is hidden only on timeframes listed in GizliTf; a null list means it shows
        /// on every timeframe.
        /// </summary>
        public bool IsIndicatorVisible(GostergeAyar indicator)
        {
            return indicator.GizliTf == null || Array.IndexOf<string>(indicator.GizliTf, this.Settings.Tf) < 0;
        }

        private List<GostergeAyar> GetVisibleIndicators()
        {
            return this.Settings.Gostergeler.FindAll(this.IsIndicatorVisible);
        }

        public void RemoveObject(NesneAyar obj)
        {
            this.Settings.Nesneler.Remove(obj);
            if (this.SelectedObject == obj)
            {
                this.SelectedObject = null;
            }
            Invalidate();
            this.RaiseReset();
        }

        /// <summary>
        /// No-op on an empty list; otherwise removes the newest object, which deselects it if it
        /// was selected and raises Reset.
        /// </summary>
        public void RemoveLastObject()
        {
            if (this.Settings.Nesneler.Count > 0)
            {
                this.RemoveObject(this.Settings.Nesneler[this.Settings.Nesneler.Count - 1]);
            }
        }

        /// <summary>
        /// Estimates the widest price label by formatting ten times the bid, or 100000 when there
        /// is no bid yet, then adds 10 px padding. Without an instrument a fixed sample string is
        /// measured.
        /// </summary>
        private int MeasureYAxisWidth(Graphics graphics)
        {
            string samplePrice = (this.Instrument != null) ? this.Instrument.FormatPrice((this.Instrument.Bid > 0.0) ? (this.Instrument.Bid * 10.0) : 100000.0) : Resources.StringTable.Wx();
            return TextRenderer.MeasureText(graphics, samplePrice, this.Font).Width + 10;
        }

        /// <summary>
        /// Lays out the main plot and fills the given list with one rectangle per shown indicator.
        /// Axis space is reserved only when HasYAxis or HasXAxis is false (measured label width, 18
        /// px). ComputePanelHeights returns the main height at [0] and panel i at [i + 1]. Each
        /// panel starts 2 px below the previous one and loses those 2 px: for heights [200, 100],
        /// the first panel is y 202, height 98.
        /// </summary>
        private Rectangle LayoutLegend(Graphics graphics, List<KeyValuePair<Rectangle, GostergeAyar>> panels)
        {
            bool hasYAxis = this.HasYAxis;
            int axisWidth;
            if (hasYAxis)
            {
                axisWidth = 0;
            }
            else
            {
                axisWidth = this.MeasureYAxisWidth(graphics);
            }
            int width = Math.Max(10, this.Width - axisWidth);
            bool hasXAxis = this.HasXAxis;
            int axisHeight;
            if (hasXAxis)
            {
                axisHeight = 0;
            }
            else
            {
                axisHeight = 18;
            }
            int height = Math.Max(20, this.Height - axisHeight);
            List<GostergeAyar> list = this.Settings.Gostergeler.FindAll(this.ShouldShowIndicator);
            int[] heights = this.ComputePanelHeights(height, list);
            int mainHeight = heights[0];
            panels.Clear();
            int top = mainHeight;
            for (int i = 0; i < list.Count; i++)
            {
                int panelHeight = heights[i + 1];
                panels.Add(new KeyValuePair<Rectangle, GostergeAyar>(new Rectangle(0, top + 2, width, panelHeight - 2), list[i]));
                top += panelHeight;
            }
            return new Rectangle(0, 0, width, mainHeight);
        }

        /// <summary>
        /// NaN maps to MinZoom; otherwise the ratio is held within 0.1..0.5.
        /// </summary>
        private static double ClampZoom(double value)
        {
            return double.IsNaN(value) ? MinZoom : Math.Max(MinZoom, Math.Min(MaxZoom, value));
        }

        /// <summary>
        /// When scrolling is on, reserves a share of the plot's right side: width 800 at ratio 0.25
        /// gives 200, and ratio 0.01 is raised to 0.1 giving 80. The result is never under 20, so a
        /// 100-px plot still reserves 20.
        /// </summary>
        private int GetScrollWidth(Rectangle bounds)
        {
            bool kaydirma = this.Settings.Kaydirma;
            int result;
            if (kaydirma)
            {
                result = Math.Max(20, (int)((double)bounds.Width * ChartPanel.ClampZoom(this.Settings.KaydirmaOran)));
            }
            else
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Grab zone of the scroll divider: within 7 px left or right of the reserved area's left
        /// edge, and from 1 px above the plot top to 10 px below it.
        /// </summary>
        private bool IsOverScrollbar(Point point)
        {
            return this.Settings.Kaydirma && this.plotBounds.Width > 0 && Math.Abs(point.X - (this.plotBounds.Right - this.GetScrollWidth(this.plotBounds))) <= 7 && point.Y >= this.plotBounds.Top - 1 && point.Y <= this.plotBounds.Top + 10;
        }

        public Point GetScrollThumbLocation()
        {
            return new Point(this.plotBounds.Right - this.GetScrollWidth(this.plotBounds), this.plotBounds.Top + 3);
        }

        public int GetScrollBarWidth()
        {
            return this.GetScrollWidth(this.plotBounds);
        }

        /// <summary>
        /// hoverIndex is cleared only when auto-scroll is on and no mouse press, drag, measurement,
        /// pointer mode or edit is active, so a user interaction keeps its position.
        /// </summary>
        public void ResetHoverIfAllowed()
        {
            bool keepHover = !this.Settings.OtoKaydir || this.isMouseDown || this.LastObject != null || this.DraggedObject != null || this.IsMeasuring || this.pointerMode != 0 || this.isOnPlan || this.isActive;
            if (!keepHover)
            {
                this.hoverIndex = -1;
            }
        }

        public int HoverIndex()
        {
            return this.hoverIndex;
        }

        public void SetHoverIndex(int index)
        {
            this.hoverIndex = index;
            Invalidate();
        }

        public bool CanScroll()
        {
            return this.Series != null && this.Series.Bars.Count > 0 && this.plotBounds.Width > 0 && this.RangeEnd > this.RangeStart;
        }

        /// <summary>
        /// Works in screen space and negates the Y difference because screen Y grows downward. An
        /// end point 10 px right of and 10 px above the start gives atan2(10, 10) = 45 degrees.
        /// </summary>
        public double GetAngle(long startTime, double startPrice, long endTime, double endPrice)
        {
            PointF start = this.BarPoint(startTime, startPrice);
            PointF end = this.BarPoint(endTime, endPrice);
            return Math.Atan2(-(double)(end.Y - start.Y), (double)(end.X - start.X)) * 180.0 / 3.141592653589793;
        }

        /// <summary>
        /// Clamping to ±89.9 keeps the tangent finite. The price is read at endTime's x on the line
        /// through the start at that screen angle: at 45 degrees and 20 px to the right, the y is
        /// 20 px higher.
        /// </summary>
        public double GetYAtX(long startTime, double startPrice, long endTime, double angle)
        {
            angle = Math.Max(-89.9, Math.Min(89.9, angle));
            float startX = this.FractionalBarX(this.plotBounds, this.TimeToIndex(startTime));
            float endX = this.FractionalBarX(this.plotBounds, this.TimeToIndex(endTime));
            double startY = this.PriceToY(startPrice);
            return this.YToPrice(startY - Math.Tan(angle * 3.141592653589793 / 180.0) * (double)(endX - startX));
        }

        /// <summary>
        /// Shifts by a bar count through index space, so gaps in the bar times are skipped rather
        /// than adding a fixed duration.
        /// </summary>
        public long OffsetTime(long time, int bars)
        {
            return this.IndexToTime(this.TimeToIndex(time) + bars);
        }

        /// <summary>
        /// 1 = dash, 2 = dot, 3 = dash-dot, 4 = dash-dot-dot, anything else solid. GDI+ scales
        /// DashPattern lengths by the pen width, so the patterns keep their shape on thick lines.
        /// </summary>
        public static void ApplyDashStyle(Pen pen, int style)
        {
            int requestedStyle = style;
            int styleIndex = requestedStyle;
            if (styleIndex != 1)
            {
                if (styleIndex != 2)
                {
                    if (styleIndex != 3)
                    {
                        if (styleIndex != 4)
                        {
                            pen.DashStyle = DashStyle.Solid;
                        }
                        else
                        {
                            pen.DashPattern = new float[]
                            {
                                6f,
                                3f,
                                1f,
                                3f,
                                1f,
                                3f
                            };
                        }
                    }
                    else
                    {
                        pen.DashPattern = new float[]
                        {
                            6f,
                            3f,
                            1f,
                            3f
                        };
                    }
                }
                else
                {
                    pen.DashStyle = DashStyle.Dot;
                }
            }
            else
            {
                pen.DashPattern = new float[]
                {
                    6f,
                    3f
                };
            }
        }

        /// <summary>
        /// hoverIndex serves as the last visible bar. The visible count is (plot width − scroll
        /// area) / step + 1, at least 1. With auto-scroll on, no press and no active object, a
        /// hover in the last two bars snaps to the newest bar so new bars stay in view. Example:
        /// width 820, scroll 20, step 8 gives 101 bars; with 500 bars and hover −1, last is 499 and
        /// first 399. With no bars, last is −1 and first 0.
        /// </summary>
        private void GetVisibleRange(Rectangle bounds, out int first, out int last)
        {
            int count = (this.Series != null) ? this.Series.Bars.Count : 0;
            int visible = Math.Max(1, (bounds.Width - this.GetScrollWidth(bounds)) / this.GetStepWidth() + 1);
            if (this.Settings.OtoKaydir && !this.isMouseDown && this.LastObject == null && this.hoverIndex >= count - 2)
            {
                this.hoverIndex = count - 1;
            }
            if (this.hoverIndex < 0 || this.hoverIndex >= count)
            {
                this.hoverIndex = count - 1;
            }
            last = this.hoverIndex;
            first = Math.Max(0, last - visible + 1);
        }

        private readonly Dictionary<long, List<double[]>> pendingPoints = new Dictionary<long, List<double[]>>();
        private readonly Dictionary<string, ChartPanel> childGraphs = new Dictionary<string, ChartPanel>();
        private readonly Dictionary<string, object[]> extraData = new Dictionary<string, object[]>();

        private string caption = Resources.StringTable.GetString18();
        private readonly Dictionary<string, Font> fontCache = new Dictionary<string, Font>();
        private readonly Dictionary<string, PKaynak> sources = new Dictionary<string, PKaynak>(StringComparer.Ordinal);
        private readonly Dictionary<string, Bitmap> bitmapCache = new Dictionary<string, Bitmap>(StringComparer.Ordinal);
        /// <summary>
        /// ConditionalWeakTable entries do not keep their keys alive, so groups and owners vanish
        /// with the arrays or objects they belong to.
        /// </summary>
        private readonly ConditionalWeakTable<PNesne[], List<NesneAyar>> groupsByArray = new ConditionalWeakTable<PNesne[], List<NesneAyar>>();
        private readonly ConditionalWeakTable<NesneAyar, PNesne> ownerByObject = new ConditionalWeakTable<NesneAyar, PNesne>();
        /// <summary>
        /// The volatile modifier makes a reference swap of the live data visible to other threads
        /// without a lock.
        /// </summary>
        public volatile GrafikAnlik LiveFeed = new GrafikAnlik();
        private readonly Dictionary<object, int> indexByKey = new Dictionary<object, int>();
    }
}
