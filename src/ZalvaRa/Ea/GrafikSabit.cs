/*
 * Gives the chart event codes, chart property identifiers and chart drawing modes fixed integer
 * values as public constants under their MQL names. The static class holds no state and no
 * methods, so code reads these values directly. Values repeat across the three groups, so a number
 * on its own does not tell which group it comes from.
 */
namespace ZalvaRa.Ea
{
    public static class GrafikSabit
    {
        /// <summary>
        /// Event codes run from 0 to 11 with 5 skipped, so no event in this list has the code 5.
        /// </summary>
        public const int CHARTEVENT_KEYDOWN = 0;
        public const int CHARTEVENT_OBJECT_CLICK = 1;
        public const int CHARTEVENT_OBJECT_DRAG = 2;
        public const int CHARTEVENT_OBJECT_ENDEDIT = 3;
        public const int CHARTEVENT_CLICK = 4;
        public const int CHARTEVENT_OBJECT_DELETE = 6;
        public const int CHARTEVENT_OBJECT_CREATE = 7;
        public const int CHARTEVENT_OBJECT_CHANGE = 8;
        public const int CHARTEVENT_CHART_CHANGE = 9;
        public const int CHARTEVENT_MOUSE_MOVE = 10;
        public const int CHARTEVENT_MOUSE_WHEEL = 11;
        /// <summary>
        /// CHARTEVENT_CUSTOM and CHARTEVENT_CUSTOM_LAST are far above the built-in event codes,
        /// which stop at 11.
        /// </summary>
        public const int CHARTEVENT_CUSTOM = 1000;
        public const int CHARTEVENT_CUSTOM_LAST = 66534;
        /// <summary>
        /// Property identifiers start at 1, so CHART_SHOW and CHARTEVENT_OBJECT_CLICK both equal 1.
        /// Similar names carry different values: CHART_EVENT_MOUSE_WHEEL is the property 7, while
        /// CHARTEVENT_MOUSE_WHEEL is the event 11.
        /// </summary>
        public const int CHART_SHOW = 1;
        public const int CHART_IS_OBJECT = 2;
        public const int CHART_BRING_TO_TOP = 3;
        public const int CHART_CONTEXT_MENU = 4;
        public const int CHART_CROSSHAIR_TOOL = 5;
        public const int CHART_MOUSE_SCROLL = 6;
        public const int CHART_EVENT_MOUSE_WHEEL = 7;
        public const int CHART_EVENT_MOUSE_MOVE = 8;
        public const int CHART_EVENT_OBJECT_CREATE = 9;
        public const int CHART_EVENT_OBJECT_DELETE = 10;
        public const int CHART_MODE = 11;
        public const int CHART_FOREGROUND = 12;
        public const int CHART_SHIFT = 13;
        public const int CHART_AUTOSCROLL = 14;
        public const int CHART_KEYBOARD_CONTROL = 15;
        public const int CHART_QUICK_NAVIGATION = 16;
        public const int CHART_SCALE = 17;
        public const int CHART_SCALEFIX = 18;
        public const int CHART_SCALEFIX_11 = 19;
        public const int CHART_SCALE_PT_PER_BAR = 20;
        public const int CHART_SHOW_TICKER = 21;
        public const int CHART_SHOW_OHLC = 22;
        public const int CHART_SHOW_BID_LINE = 23;
        public const int CHART_SHOW_ASK_LINE = 24;
        public const int CHART_SHOW_LAST_LINE = 25;
        public const int CHART_SHOW_PERIOD_SEP = 26;
        public const int CHART_SHOW_GRID = 27;
        public const int CHART_SHOW_VOLUMES = 28;
        public const int CHART_SHOW_OBJECT_DESCR = 29;
        public const int CHART_VISIBLE_BARS = 30;
        public const int CHART_WINDOWS_TOTAL = 31;
        public const int CHART_WINDOW_IS_VISIBLE = 32;
        public const int CHART_WINDOW_HANDLE = 33;
        public const int CHART_WINDOW_YDISTANCE = 34;
        public const int CHART_FIRST_VISIBLE_BAR = 35;
        public const int CHART_WIDTH_IN_BARS = 36;
        public const int CHART_WIDTH_IN_PIXELS = 37;
        public const int CHART_HEIGHT_IN_PIXELS = 38;
        public const int CHART_COLOR_BACKGROUND = 39;
        public const int CHART_COLOR_FOREGROUND = 40;
        public const int CHART_COLOR_GRID = 41;
        public const int CHART_COLOR_VOLUME = 42;
        public const int CHART_COLOR_CHART_UP = 43;
        public const int CHART_COLOR_CHART_DOWN = 44;
        public const int CHART_COLOR_CHART_LINE = 45;
        public const int CHART_COLOR_CANDLE_BULL = 46;
        public const int CHART_COLOR_CANDLE_BEAR = 47;
        public const int CHART_COLOR_BID = 48;
        public const int CHART_COLOR_ASK = 49;
        public const int CHART_COLOR_LAST = 50;
        public const int CHART_COLOR_STOP_LEVEL = 51;
        public const int CHART_SHOW_TRADE_LEVELS = 52;
        public const int CHART_DRAG_TRADE_LEVELS = 53;
        public const int CHART_SHOW_DATE_SCALE = 54;
        public const int CHART_SHOW_PRICE_SCALE = 55;
        public const int CHART_SHOW_ONE_CLICK = 56;
        public const int CHART_IS_MAXIMIZED = 57;
        public const int CHART_IS_MINIMIZED = 58;
        public const int CHART_IS_DOCKED = 59;
        public const int CHART_IS_OFFLINE = 60;
        /// <summary>
        /// This CHART_EVENT_* identifier is 61 and stands apart from the other four, which take 7
        /// to 10.
        /// </summary>
        public const int CHART_EVENT_OBJECT_CHANGE = 61;
        public const int CHART_SHOW_TRADE_HISTORY = 62;
        /// <summary>
        /// A second block of property identifiers starts at 101, leaving a gap after 62.
        /// </summary>
        public const int CHART_SHIFT_SIZE = 101;
        public const int CHART_FIXED_POSITION = 102;
        public const int CHART_FIXED_MAX = 103;
        public const int CHART_FIXED_MIN = 104;
        public const int CHART_POINTS_PER_BAR = 105;
        public const int CHART_PRICE_MIN = 106;
        public const int CHART_PRICE_MAX = 107;
        /// <summary>
        /// A third block starts at 201, with a gap after 107.
        /// </summary>
        public const int CHART_COMMENT = 201;
        public const int CHART_EXPERT_NAME = 202;
        public const int CHART_SCRIPT_NAME = 203;
        /// <summary>
        /// The drawing modes reuse the values 0 to 2. So CHART_LINE equals CHART_IS_OBJECT and
        /// CHARTEVENT_OBJECT_DRAG, and the right group has to come from context.
        /// </summary>
        public const int CHART_BARS = 0;
        public const int CHART_CANDLES = 1;
        public const int CHART_LINE = 2;
    }
}
