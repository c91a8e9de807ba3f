/*
 * Declares the named constants that MQL programs and the other parts of `MqlBase` use: colors as
 * integers with red in the low byte, pointer kinds, chart event ids, chart property ids, text
 * alignment and weight values, object error codes, object types and properties, and anchor, border
 * and alignment values. The chart and object code switch and compare on these values, so the
 * numbers matter more than the names. Values within one switch must stay distinct, because C#
 * rejects duplicate case labels, and values that are stored or sent must keep their meaning.
 */
namespace ZalvaRa.Ea
{
	public abstract partial class MqlBase : ExpertBase
	{
		/// <summary>Renk yok</summary>
		protected const int clrNONE = -1;

		/// <summary>Renk yok</summary>
		protected const int CLR_NONE = -1;

		// ================= Renkler (mql4 uyumlu BGR tamsayı değerleri) =================

		protected const int AliceBlue = 16775408;
		/// <summary>
		/// Colors store blue in the high byte and red in the low byte, the order `ColorToARGB`
		/// expects when it reorders bytes. For example, `Blue` is 0xFF0000 and `Lime` is 0x00FF00.
		/// </summary>
		protected const int AntiqueWhite = 14150650;
		/// <summary>
		/// `Aqua` and `Cyan` share the value 16776960 (0xFFFF00, blue plus green), so the two names
		/// cannot be told apart once stored.
		/// </summary>
		protected const int Aqua = 16776960;
		protected const int Aquamarine = 13959039;
		protected const int Azure = 16777200;
		protected const int Beige = 14480885;
		protected const int Bisque = 12903679;
		/// <summary>
		/// Black is 0, the same value `ChartGetInteger` returns for a palette slot missing from the
		/// snapshot.
		/// </summary>
		protected const int Black = 0;
		protected const int BlanchedAlmond = 13495295;
		/// <summary>
		/// 16711680 is 0xFF0000: full blue and no green or red.
		/// </summary>
		protected const int Blue = 16711680;
		protected const int BlueViolet = 14822282;
		protected const int Brown = 2763429;
		protected const int BurlyWood = 8894686;
		protected const int CadetBlue = 10526303;
		protected const int Chartreuse = 65407;
		protected const int Chocolate = 1993170;
		protected const int Coral = 5275647;
		protected const int CornflowerBlue = 15570276;
		protected const int Cornsilk = 14481663;
		protected const int Crimson = 3937500;
		protected const int Cyan = 16776960;
		protected const int DarkBlue = 9109504;
		protected const int DarkCyan = 9145088;
		protected const int DarkGoldenrod = 755384;
		protected const int DarkGray = 11119017;
		protected const int DarkGreen = 25600;
		protected const int DarkKhaki = 7059389;
		protected const int DarkMagenta = 9109643;
		protected const int DarkOliveGreen = 3107669;
		protected const int DarkOrange = 36095;
		protected const int DarkOrchid = 13382297;
		protected const int DarkRed = 139;
		protected const int DarkSalmon = 8034025;
		protected const int DarkSeaGreen = 9157775;
		protected const int DarkSlateBlue = 9125192;
		protected const int DarkSlateGray = 5197615;
		protected const int DarkTurquoise = 13749760;
		protected const int DarkViolet = 13828244;
		protected const int DeepPink = 9639167;
		protected const int DeepSkyBlue = 16760576;
		protected const int DimGray = 6908265;
		protected const int DodgerBlue = 16748574;
		protected const int Firebrick = 2237106;
		protected const int FloralWhite = 15792895;
		protected const int ForestGreen = 2263842;
		/// <summary>
		/// `Fuchsia` and `Magenta` share 16711935 (0xFF00FF), blue plus red.
		/// </summary>
		protected const int Fuchsia = 16711935;
		protected const int Gainsboro = 14474460;
		protected const int GhostWhite = 16775416;
		protected const int Gold = 55295;
		protected const int Goldenrod = 2139610;
		/// <summary>
		/// All three bytes are 0x80, so `Gray` reads the same in either byte order.
		/// </summary>
		protected const int Gray = 8421504;
		protected const int Green = 32768;
		protected const int GreenYellow = 3145645;
		protected const int Honeydew = 15794160;
		protected const int HotPink = 11823615;
		protected const int IndianRed = 6053069;
		protected const int Indigo = 8519755;
		protected const int Ivory = 15794175;
		protected const int Khaki = 9234160;
		protected const int Lavender = 16443110;
		protected const int LavenderBlush = 16118015;
		protected const int LawnGreen = 64636;
		protected const int LemonChiffon = 13499135;
		protected const int LightBlue = 15128749;
		protected const int LightCoral = 8421616;
		protected const int LightCyan = 16777184;
		protected const int LightGoldenrodYellow = 13826810;
		protected const int LightGray = 13882323;
		protected const int LightGreen = 9498256;
		protected const int LightPink = 12695295;
		protected const int LightSalmon = 8036607;
		protected const int LightSeaGreen = 11186720;
		protected const int LightSkyBlue = 16436871;
		protected const int LightSlateGray = 10061943;
		protected const int LightSteelBlue = 14599344;
		protected const int LightYellow = 14745599;
		/// <summary>
		/// 65280 is 0x00FF00: green sits in the middle byte in either order.
		/// </summary>
		protected const int Lime = 65280;
		protected const int LimeGreen = 3329330;
		protected const int Linen = 15134970;
		protected const int Magenta = 16711935;
		protected const int Maroon = 128;
		protected const int MediumAquamarine = 11193702;
		protected const int MediumBlue = 13434880;
		protected const int MediumOrchid = 13850042;
		protected const int MediumPurple = 14381203;
		protected const int MediumSeaGreen = 7451452;
		protected const int MediumSlateBlue = 15624315;
		protected const int MediumSpringGreen = 10156544;
		protected const int MediumTurquoise = 13422920;
		protected const int MediumVioletRed = 8721863;
		protected const int MidnightBlue = 7346457;
		protected const int MintCream = 16449525;
		protected const int MistyRose = 14804223;
		protected const int Moccasin = 11920639;
		protected const int NavajoWhite = 11394815;
		protected const int Navy = 8388608;
		protected const int OldLace = 15136253;
		protected const int Olive = 32896;
		protected const int OliveDrab = 2330219;
		protected const int Orange = 42495;
		protected const int OrangeRed = 17919;
		protected const int Orchid = 14053594;
		protected const int PaleGoldenrod = 11200750;
		protected const int PaleGreen = 10025880;
		protected const int PaleTurquoise = 15658671;
		protected const int PaleVioletRed = 9662683;
		protected const int PapayaWhip = 14020607;
		protected const int PeachPuff = 12180223;
		protected const int Peru = 4163021;
		protected const int Pink = 13353215;
		protected const int Plum = 14524637;
		protected const int PowderBlue = 15130800;
		protected const int Purple = 8388736;
		/// <summary>
		/// Red is 255, low byte only. It is also the default `OkuI` returns for an unset
		/// `OBJPROP_COLOR`.
		/// </summary>
		protected const int Red = 255;
		protected const int RosyBrown = 9408444;
		protected const int RoyalBlue = 14772545;
		protected const int SaddleBrown = 1262987;
		protected const int Salmon = 7504122;
		protected const int SandyBrown = 6333684;
		protected const int SeaGreen = 5737262;
		protected const int SeaShell = 15660543;
		protected const int Sienna = 2970272;
		protected const int Silver = 12632256;
		protected const int SkyBlue = 15453831;
		protected const int SlateBlue = 13458026;
		protected const int SlateGray = 9470064;
		protected const int Snow = 16448255;
		protected const int SpringGreen = 8388352;
		protected const int SteelBlue = 11829830;
		protected const int Tan = 9221330;
		protected const int Teal = 8421376;
		protected const int Thistle = 14204888;
		protected const int Tomato = 4678655;
		protected const int Turquoise = 13688896;
		protected const int Violet = 15631086;
		protected const int Wheat = 11788021;
		/// <summary>
		/// 0xFFFFFF is the largest value `GETRGB` can return.
		/// </summary>
		protected const int White = 16777215;
		protected const int WhiteSmoke = 16119285;
		/// <summary>
		/// 65535 is 0x00FFFF, red plus green in this byte order.
		/// </summary>
		protected const int Yellow = 65535;
		protected const int YellowGreen = 3329434;

		/// <summary>
		/// Each clr-prefixed name repeats the value of the unprefixed name above it. A value
		/// changed in one table should be changed in the other, or the two spellings will draw
		/// different colors.
		/// </summary>
		protected const int clrAliceBlue = 16775408;
		protected const int clrAntiqueWhite = 14150650;
		protected const int clrAqua = 16776960;
		protected const int clrAquamarine = 13959039;
		protected const int clrAzure = 16777200;
		protected const int clrBeige = 14480885;
		protected const int clrBisque = 12903679;
		protected const int clrBlack = 0;
		protected const int clrBlanchedAlmond = 13495295;
		protected const int clrBlue = 16711680;
		protected const int clrBlueViolet = 14822282;
		protected const int clrBrown = 2763429;
		protected const int clrBurlyWood = 8894686;
		protected const int clrCadetBlue = 10526303;
		protected const int clrChartreuse = 65407;
		protected const int clrChocolate = 1993170;
		protected const int clrCoral = 5275647;
		protected const int clrCornflowerBlue = 15570276;
		protected const int clrCornsilk = 14481663;
		protected const int clrCrimson = 3937500;
		/// <summary>
		/// Equal to `clrAqua`, like the unprefixed pair.
		/// </summary>
		protected const int clrCyan = 16776960;
		protected const int clrDarkBlue = 9109504;
		protected const int clrDarkCyan = 9145088;
		protected const int clrDarkGoldenrod = 755384;
		protected const int clrDarkGray = 11119017;
		protected const int clrDarkGreen = 25600;
		protected const int clrDarkKhaki = 7059389;
		protected const int clrDarkMagenta = 9109643;
		protected const int clrDarkOliveGreen = 3107669;
		protected const int clrDarkOrange = 36095;
		protected const int clrDarkOrchid = 13382297;
		protected const int clrDarkRed = 139;
		protected const int clrDarkSalmon = 8034025;
		protected const int clrDarkSeaGreen = 9157775;
		protected const int clrDarkSlateBlue = 9125192;
		protected const int clrDarkSlateGray = 5197615;
		protected const int clrDarkTurquoise = 13749760;
		protected const int clrDarkViolet = 13828244;
		protected const int clrDeepPink = 9639167;
		protected const int clrDeepSkyBlue = 16760576;
		protected const int clrDimGray = 6908265;
		protected const int clrDodgerBlue = 16748574;
		protected const int clrFirebrick = 2237106;
		protected const int clrFloralWhite = 15792895;
		protected const int clrForestGreen = 2263842;
		/// <summary>
		/// Equal to `clrMagenta`, like the unprefixed pair.
		/// </summary>
		protected const int clrFuchsia = 16711935;
		protected const int clrGainsboro = 14474460;
		protected const int clrGhostWhite = 16775416;
		protected const int clrGold = 55295;
		protected const int clrGoldenrod = 2139610;
		protected const int clrGray = 8421504;
		protected const int clrGreen = 32768;
		protected const int clrGreenYellow = 3145645;
		protected const int clrHoneydew = 15794160;
		protected const int clrHotPink = 11823615;
		protected const int clrIndianRed = 6053069;
		protected const int clrIndigo = 8519755;
		protected const int clrIvory = 15794175;
		protected const int clrKhaki = 9234160;
		protected const int clrLavender = 16443110;
		protected const int clrLavenderBlush = 16118015;
		protected const int clrLawnGreen = 64636;
		protected const int clrLemonChiffon = 13499135;
		protected const int clrLightBlue = 15128749;
		protected const int clrLightCoral = 8421616;
		protected const int clrLightCyan = 16777184;
		protected const int clrLightGoldenrodYellow = 13826810;
		protected const int clrLightGray = 13882323;
		protected const int clrLightGreen = 9498256;
		protected const int clrLightPink = 12695295;
		protected const int clrLightSalmon = 8036607;
		protected const int clrLightSeaGreen = 11186720;
		protected const int clrLightSkyBlue = 16436871;
		protected const int clrLightSlateGray = 10061943;
		protected const int clrLightSteelBlue = 14599344;
		protected const int clrLightYellow = 14745599;
		protected const int clrLime = 65280;
		protected const int clrLimeGreen = 3329330;
		protected const int clrLinen = 15134970;
		protected const int clrMagenta = 16711935;
		protected const int clrMaroon = 128;
		protected const int clrMediumAquamarine = 11193702;
		protected const int clrMediumBlue = 13434880;
		protected const int clrMediumOrchid = 13850042;
		protected const int clrMediumPurple = 14381203;
		protected const int clrMediumSeaGreen = 7451452;
		protected const int clrMediumSlateBlue = 15624315;
		protected const int clrMediumSpringGreen = 10156544;
		protected const int clrMediumTurquoise = 13422920;
		protected const int clrMediumVioletRed = 8721863;
		protected const int clrMidnightBlue = 7346457;
		protected const int clrMintCream = 16449525;
		protected const int clrMistyRose = 14804223;
		protected const int clrMoccasin = 11920639;
		protected const int clrNavajoWhite = 11394815;
		protected const int clrNavy = 8388608;
		protected const int clrOldLace = 15136253;
		protected const int clrOlive = 32896;
		protected const int clrOliveDrab = 2330219;
		protected const int clrOrange = 42495;
		protected const int clrOrangeRed = 17919;
		protected const int clrOrchid = 14053594;
		protected const int clrPaleGoldenrod = 11200750;
		protected const int clrPaleGreen = 10025880;
		protected const int clrPaleTurquoise = 15658671;
		protected const int clrPaleVioletRed = 9662683;
		protected const int clrPapayaWhip = 14020607;
		protected const int clrPeachPuff = 12180223;
		protected const int clrPeru = 4163021;
		protected const int clrPink = 13353215;
		protected const int clrPlum = 14524637;
		protected const int clrPowderBlue = 15130800;
		protected const int clrPurple = 8388736;
		/// <summary>
		/// `clrRed` is 255, so `ColorToARGB(clrRed)` gives 0xFFFF0000.
		/// </summary>
		protected const int clrRed = 255;
		protected const int clrRosyBrown = 9408444;
		protected const int clrRoyalBlue = 14772545;
		protected const int clrSaddleBrown = 1262987;
		protected const int clrSalmon = 7504122;
		protected const int clrSandyBrown = 6333684;
		protected const int clrSeaGreen = 5737262;
		protected const int clrSeaShell = 15660543;
		protected const int clrSienna = 2970272;
		protected const int clrSilver = 12632256;
		protected const int clrSkyBlue = 15453831;
		protected const int clrSlateBlue = 13458026;
		protected const int clrSlateGray = 9470064;
		protected const int clrSnow = 16448255;
		protected const int clrSpringGreen = 8388352;
		protected const int clrSteelBlue = 11829830;
		protected const int clrTan = 9221330;
		protected const int clrTeal = 8421376;
		protected const int clrThistle = 14204888;
		protected const int clrTomato = 4678655;
		protected const int clrTurquoise = 13688896;
		protected const int clrViolet = 15631086;
		protected const int clrWheat = 11788021;
		protected const int clrWhite = 16777215;
		protected const int clrWhiteSmoke = 16119285;
		protected const int clrYellow = 65535;
		protected const int clrYellowGreen = 3329434;

		// ================= Nesne işaretçisi türü =================

		/// <summary>Geçersiz nesne işaretçisi</summary>
		protected const int POINTER_INVALID = 0;

		/// <summary>Dinamik oluşturulan nesne işaretçisi</summary>
		protected const int POINTER_DYNAMIC = 1;

		/// <summary>Otomatik nesne işaretçisi</summary>
		protected const int POINTER_AUTOMATIC = 2;

		// ================= Matematik sabitleri =================

		protected const double M_PI = 3.14159265358979323846;
		/// <summary>
		/// `CheckPointer` returns only `POINTER_DYNAMIC` or `POINTER_INVALID`, never
		/// `POINTER_AUTOMATIC`.
		/// </summary>
		protected const double M_E = 2.71828182845904523536;

		// ================= Grafik olay kimlikleri (EventChartCustom) =================

		/// <summary>Klavyede bir tuşa basılması olayı.</summary>
		protected const int CHARTEVENT_KEYDOWN = 0;

		/// <summary>Grafik nesnesine tıklanması olayı.</summary>
		protected const int CHARTEVENT_OBJECT_CLICK = 1;

		/// <summary>Grafik nesnesinin yerinin değiştirilmesi olayı.</summary>
		protected const int CHARTEVENT_OBJECT_DRAG = 2;

		/// <summary>Kullanıcının bir metin kutusunu düzenlemeyi bitirmesi olayı.</summary>
		protected const int CHARTEVENT_OBJECT_ENDEDIT = 3;

		/// <summary>Grafiğin herhangi bir yerinde fare düğmesinin tıklanması olayı.</summary>
		protected const int CHARTEVENT_CLICK = 4;

		/// <summary>Nesnenin silinmesi olayı.</summary>
		protected const int CHARTEVENT_OBJECT_DELETE = 6;

		/// <summary>Yeni bir nesne eklenmesi olayı.</summary>
		protected const int CHARTEVENT_OBJECT_CREATE = 7;

		/// <summary>Grafik nesnesinin değiştirilmesi olayı.</summary>
		protected const int CHARTEVENT_OBJECT_CHANGE = 8;

		/// <summary>Grafiğin boyutunun veya ayarlarının değiştirilmesi olayı.</summary>
		protected const int CHARTEVENT_CHART_CHANGE = 9;

		/// <summary>Fare hareketi ve fare düğmesi olayı.</summary>
		protected const int CHARTEVENT_MOUSE_MOVE = 10;

		/// <summary>Fare tekerleği olayı.</summary>
		protected const int CHARTEVENT_MOUSE_WHEEL = 11;

		/// <summary>Kullanıcı olaylarının başlangıç kimliği.</summary>
		protected const int CHARTEVENT_CUSTOM = 1000;

		/// <summary>Son kullanıcı olayı kimliği.</summary>
		protected const int CHARTEVENT_CUSTOM_LAST = 66534;
		/// <summary>
		/// Integer chart property ids handled by `ChartGetInteger` and `ChartSetInteger`. Many of
		/// them are case labels in one switch, so two ids with the same value would not compile.
		/// </summary>
		protected const int CHART_SHOW = 1;
		protected const int CHART_IS_OBJECT = 2;
		protected const int CHART_BRING_TO_TOP = 3;
		protected const int CHART_CONTEXT_MENU = 4;
		protected const int CHART_CROSSHAIR_TOOL = 5;
		protected const int CHART_MOUSE_SCROLL = 6;
		/// <summary>
		/// The four event-request ids map to `_Istek` bits that do not follow their order: mouse
		/// wheel to 8, mouse move to 1, object create to 2 and object delete to 4.
		/// </summary>
		protected const int CHART_EVENT_MOUSE_WHEEL = 7;
		protected const int CHART_EVENT_MOUSE_MOVE = 8;
		protected const int CHART_EVENT_OBJECT_CREATE = 9;
		protected const int CHART_EVENT_OBJECT_DELETE = 10;
		/// <summary>
		/// This id has no bit in `ChartSetInteger`, so setting it is queued as an ordinary chart
		/// setting.
		/// </summary>
		protected const int CHART_EVENT_OBJECT_CHANGE = 61;
		/// <summary>
		/// `CHART_MODE` returns the snapshot's `Mod`, which is compared against `CHART_BARS`,
		/// `CHART_CANDLES` and `CHART_LINE` below.
		/// </summary>
		protected const int CHART_MODE = 11;
		protected const int CHART_FOREGROUND = 12;
		protected const int CHART_SHIFT = 13;
		protected const int CHART_AUTOSCROLL = 14;
		protected const int CHART_KEYBOARD_CONTROL = 15;
		protected const int CHART_QUICK_NAVIGATION = 16;
		protected const int CHART_SCALE = 17;
		protected const int CHART_SCALEFIX = 18;
		protected const int CHART_SCALEFIX_11 = 19;
		protected const int CHART_SCALE_PT_PER_BAR = 20;
		protected const int CHART_SHOW_TICKER = 21;
		protected const int CHART_SHOW_OHLC = 22;
		protected const int CHART_SHOW_BID_LINE = 23;
		protected const int CHART_SHOW_ASK_LINE = 24;
		protected const int CHART_SHOW_LAST_LINE = 25;
		protected const int CHART_SHOW_PERIOD_SEP = 26;
		protected const int CHART_SHOW_GRID = 27;
		protected const int CHART_SHOW_VOLUMES = 28;
		protected const int CHART_SHOW_OBJECT_DESCR = 29;
		/// <summary>
		/// Window and size ids are answered from the layout numbers in `_Grafik` by `GorunurBar`,
		/// `IlkGorunur`, `GenislikBar` and the `AltUst` and `AltYukseklik` arrays.
		/// </summary>
		protected const int CHART_VISIBLE_BARS = 30;
		protected const int CHART_WINDOWS_TOTAL = 31;
		protected const int CHART_WINDOW_IS_VISIBLE = 32;
		protected const int CHART_WINDOW_HANDLE = 33;
		protected const int CHART_WINDOW_YDISTANCE = 34;
		protected const int CHART_FIRST_VISIBLE_BAR = 35;
		protected const int CHART_WIDTH_IN_BARS = 36;
		protected const int CHART_WIDTH_IN_PIXELS = 37;
		protected const int CHART_HEIGHT_IN_PIXELS = 38;
		protected const int CHART_COLOR_BACKGROUND = 39;
		protected const int CHART_COLOR_FOREGROUND = 40;
		protected const int CHART_COLOR_GRID = 41;
		protected const int CHART_COLOR_VOLUME = 42;
		protected const int CHART_COLOR_CHART_UP = 43;
		protected const int CHART_COLOR_CHART_DOWN = 44;
		protected const int CHART_COLOR_CHART_LINE = 45;
		protected const int CHART_COLOR_CANDLE_BULL = 46;
		protected const int CHART_COLOR_CANDLE_BEAR = 47;
		protected const int CHART_COLOR_BID = 48;
		protected const int CHART_COLOR_ASK = 49;
		protected const int CHART_COLOR_LAST = 50;
		protected const int CHART_COLOR_STOP_LEVEL = 51;
		protected const int CHART_SHOW_TRADE_LEVELS = 52;
		protected const int CHART_DRAG_TRADE_LEVELS = 53;
		protected const int CHART_SHOW_DATE_SCALE = 54;
		protected const int CHART_SHOW_PRICE_SCALE = 55;
		protected const int CHART_SHOW_ONE_CLICK = 56;
		protected const int CHART_IS_MAXIMIZED = 57;
		protected const int CHART_IS_MINIMIZED = 58;
		protected const int CHART_IS_DOCKED = 59;
		protected const int CHART_IS_OFFLINE = 60;
		protected const int CHART_SHOW_TRADE_HISTORY = 62;
		/// <summary>
		/// Ids from 101 to 107 are read by `ChartGetDouble`; `ChartSetDouble` queues any id it is
		/// given.
		/// </summary>
		protected const int CHART_SHIFT_SIZE = 101;
		protected const int CHART_FIXED_POSITION = 102;
		protected const int CHART_FIXED_MAX = 103;
		protected const int CHART_FIXED_MIN = 104;
		protected const int CHART_POINTS_PER_BAR = 105;
		protected const int CHART_PRICE_MIN = 106;
		protected const int CHART_PRICE_MAX = 107;
		/// <summary>
		/// The only string id `ChartGetString` answers and the only one `ChartSetString` acts on;
		/// the expert and script names read as "".
		/// </summary>
		protected const int CHART_COMMENT = 201;
		protected const int CHART_EXPERT_NAME = 202;
		protected const int CHART_SCRIPT_NAME = 203;
		/// <summary>
		/// Values for `CHART_MODE`. They overlap other groups numerically, which is fine because
		/// they are never case labels in the same switch.
		/// </summary>
		protected const int CHART_BARS = 0;
		protected const int CHART_CANDLES = 1;
		protected const int CHART_LINE = 2;
		/// <summary>
		/// Positions for `ChartNavigate`, which always returns false and does not read them.
		/// </summary>
		protected const int CHART_BEGIN = 0;
		protected const int CHART_CURRENT_POS = 1;
		protected const int CHART_END = 2;

		// ================= Renk biçimi (color format) =================

		/// <summary>RGB R+(G<<8)+(B<<16) biçiminde alfa bilgisi olmadan</summary>
		protected const int COLOR_FORMAT_XRGB_NOALPHA = 0;

		/// <summary>ARGB biçiminde, bileşenler olduğu gibi</summary>
		protected const int COLOR_FORMAT_ARGB_RAW = 1;

		/// <summary>ARGB biçiminde alfa normalize edilir</summary>
		protected const int COLOR_FORMAT_ARGB_NORMALIZE = 2;

		// ================= Yatay hizalama (metin hizalama) =================

		protected const int TA_LEFT = 0;
		/// <summary>
		/// Horizontal values use the low bits and vertical values (4, 8) the next ones, so the two
		/// can be combined. `TA_RIGHT` | `TA_BOTTOM` = 5 is stored as-is as the text anchor.
		/// </summary>
		protected const int TA_RIGHT = 1;
		protected const int TA_CENTER = 2;

		// ================= Dikey hizalama (metin hizalama) =================

		protected const int TA_TOP = 0;
		/// <summary>
		/// `_DiziYaziEkle` treats two texts as the same slot only when their anchors are exactly
		/// equal, so 5 and 1 are different slots.
		/// </summary>
		protected const int TA_BOTTOM = 4;
		protected const int TA_VCENTER = 8;

		// ================= Yazı kalınlığı =================

		protected const int FW_DONTCARE = 0;
		/// <summary>
		/// `TextSetFont` treats a weight of 600 (`FW_SEMIBOLD`) or more as bold. `FW_MEDIUM` (500)
		/// also caps the number of texts kept per array.
		/// </summary>
		protected const int FW_THIN = 100;
		protected const int FW_LIGHT = 300;
		protected const int FW_NORMAL = 400;
		protected const int FW_MEDIUM = 500;
		protected const int FW_SEMIBOLD = 600;
		protected const int FW_BOLD = 700;
		protected const int FW_HEAVY = 900;

		// ================= Yazı biçimi (font) =================

		protected const int FONT_ITALIC = 2;
		/// <summary>
		/// These style flags are far below 600, so passing them alone to `TextSetFont` never makes
		/// the text bold.
		/// </summary>
		protected const int FONT_UNDERLINE = 4;
		protected const int FONT_STRIKEOUT = 8;

		// ================= Hatalar =================

		private const int ERR_OBJECT_ALREADY_EXISTS = 4200;
		/// <summary>
		/// Object error codes stored in `_sonHata`. `GetLastError` returns one and resets it to 0,
		/// while `_LastError` reads without resetting.
		/// </summary>
		private const int ERR_OBJECT_DOES_NOT_EXIST = 4202;
		private const int ERR_UNKNOWN_OBJECT_TYPE   = 4203;

		// ================= Nesne türleri =================

		/// <summary>Dikey çizgi</summary>
		protected const int OBJ_VLINE = 0;

		/// <summary>Yatay çizgi</summary>
		protected const int OBJ_HLINE = 1;

		/// <summary>Trend çizgisi</summary>
		protected const int OBJ_TREND = 2;

		/// <summary>Trend çizgi (açı)</summary>
		protected const int OBJ_TRENDBYANGLE = 3;

		/// <summary>Regresyon kanalı</summary>
		protected const int OBJ_REGRESSION = 4;

		/// <summary>Kanal</summary>
		protected const int OBJ_CHANNEL = 5;

		/// <summary>Standart sapma kanalı</summary>
		protected const int OBJ_STDDEVCHANNEL = 6;

		/// <summary>GANNLINE</summary>
		protected const int OBJ_GANNLINE = 7;

		/// <summary>GANNFAN</summary>
		protected const int OBJ_GANNFAN = 8;

		/// <summary>GANNGRID</summary>
		protected const int OBJ_GANNGRID = 9;

		/// <summary>Fibo düzeltmesi</summary>
		protected const int OBJ_FIBO = 10;

		/// <summary>Fibo zamanı</summary>
		protected const int OBJ_FIBOTIMES = 11;

		/// <summary>Fibo yelpazesi</summary>
		protected const int OBJ_FIBOFAN = 12;

		/// <summary>Fibo yayları</summary>
		protected const int OBJ_FIBOARC = 13;

		/// <summary>Fibonacci uzantısı</summary>
		protected const int OBJ_EXPANSION = 14;

		/// <summary>Fibo kanalı</summary>
		protected const int OBJ_FIBOCHANNEL = 15;

		/// <summary>Dikdörtgen</summary>
		protected const int OBJ_RECTANGLE = 16;

		/// <summary>Üçgen</summary>
		protected const int OBJ_TRIANGLE = 17;

		/// <summary>Elips</summary>
		protected const int OBJ_ELLIPSE = 18;

		/// <summary>Andrews çatalı</summary>
		protected const int OBJ_PITCHFORK = 19;

		/// <summary>Döngü çizgileri</summary>
		protected const int OBJ_CYCLES = 20;

		/// <summary>Metin</summary>
		protected const int OBJ_TEXT = 21;

		/// <summary>Ok</summary>
		protected const int OBJ_ARROW = 22;

		/// <summary>Label</summary>
		protected const int OBJ_LABEL = 23;

		/// <summary>Düğme</summary>
		protected const int OBJ_BUTTON = 25;

		/// <summary>Resim</summary>
		protected const int OBJ_BITMAP = 26;

		/// <summary>Resim etiketi</summary>
		protected const int OBJ_BITMAP_LABEL = 24;

		/// <summary>Metin kutusu</summary>
		protected const int OBJ_EDIT = 27;

		/// <summary>Olay</summary>
		protected const int OBJ_EVENT = 42;

		/// <summary>Dikdörtgen etiket</summary>
		protected const int OBJ_RECTANGLE_LABEL = 28;

		/// <summary>Başparmak yukarı</summary>
		protected const int OBJ_ARROW_THUMB_UP = 29;

		/// <summary>Başparmak aşağı</summary>
		protected const int OBJ_ARROW_THUMB_DOWN = 30;

		/// <summary>Yukarı ok</summary>
		protected const int OBJ_ARROW_UP = 31;

		/// <summary>Aşağı ok</summary>
		protected const int OBJ_ARROW_DOWN = 32;

		/// <summary>Dur işareti</summary>
		protected const int OBJ_ARROW_STOP = 33;

		/// <summary>Onay işareti</summary>
		protected const int OBJ_ARROW_CHECK = 34;

		/// <summary>Sol fiyat etiketi</summary>
		protected const int OBJ_ARROW_LEFT_PRICE = 35;

		/// <summary>Sağ fiyat etiketi</summary>
		protected const int OBJ_ARROW_RIGHT_PRICE = 36;

		/// <summary>Alış işareti</summary>
		protected const int OBJ_ARROW_BUY = 37;

		/// <summary>Satış işareti</summary>
		protected const int OBJ_ARROW_SELL = 38;

		/// <summary>Ok çizgi</summary>
		protected const int OBJ_ARROWED_LINE = 39;

		/// <summary>Elliott itki dalgası</summary>
		protected const int OBJ_ELLIOTWAVE5 = 40;

		/// <summary>Elliott düzeltme dalgası</summary>
		protected const int OBJ_ELLIOTWAVE3 = 41;

		/// <summary>Child chart</summary>
		protected const int OBJ_CHART = 43;

		// ================= Grafik objesi özellikleri =================

		/// <summary>1. noktanın zamanı</summary>
		protected const int OBJPROP_TIME1 = 0;

		/// <summary>1. noktanın fiyatı</summary>
		protected const int OBJPROP_PRICE1 = 1;

		/// <summary>2. noktanın zamanı</summary>
		protected const int OBJPROP_TIME2 = 2;

		/// <summary>2. noktanın fiyatı</summary>
		protected const int OBJPROP_PRICE2 = 3;

		/// <summary>3. noktanın zamanı</summary>
		protected const int OBJPROP_TIME3 = 4;

		/// <summary>3. noktanın fiyatı</summary>
		protected const int OBJPROP_PRICE3 = 5;

		/// <summary>Renk</summary>
		protected const int OBJPROP_COLOR = 6;

		/// <summary>Çizgi stili</summary>
		protected const int OBJPROP_STYLE = 7;

		/// <summary>Çizgi kalınlığı</summary>
		protected const int OBJPROP_WIDTH = 8;

		/// <summary>Arka planda çizilsin mi</summary>
		protected const int OBJPROP_BACK = 9;

		/// <summary>Işın olarak uzatılsın mı</summary>
		protected const int OBJPROP_RAY = 10;

		/// <summary>Elips olarak çizilsin mi</summary>
		protected const int OBJPROP_ELLIPSE = 11;

		/// <summary>Ölçek</summary>
		protected const int OBJPROP_SCALE = 12;

		/// <summary>Açı</summary>
		protected const int OBJPROP_ANGLE = 13;

		/// <summary>Ok simgesi kodu</summary>
		protected const int OBJPROP_ARROWCODE = 14;

		/// <summary>Görünür olduğu zaman dilimleri</summary>
		protected const int OBJPROP_TIMEFRAMES = 15;

		/// <summary>Kanal sapması</summary>
		protected const int OBJPROP_DEVIATION = 16;

		/// <summary>Yazı boyutu</summary>
		protected const int OBJPROP_FONTSIZE = 100;

		/// <summary>Bağlantı köşesi</summary>
		protected const int OBJPROP_CORNER = 101;

		/// <summary>Köşeden yatay uzaklık (piksel)</summary>
		protected const int OBJPROP_XDISTANCE = 102;

		/// <summary>Köşeden dikey uzaklık (piksel)</summary>
		protected const int OBJPROP_YDISTANCE = 103;

		/// <summary>Fibo düzey sayısı</summary>
		protected const int OBJPROP_FIBOLEVELS = 200;

		/// <summary>Düzey çizgilerinin rengi</summary>
		protected const int OBJPROP_LEVELCOLOR = 201;

		/// <summary>Düzey çizgilerinin stili</summary>
		protected const int OBJPROP_LEVELSTYLE = 202;

		/// <summary>Düzey çizgilerinin kalınlığı</summary>
		protected const int OBJPROP_LEVELWIDTH = 203;

		/// <summary>İlk düzeyin değeri (sonrakiler ardışık)</summary>
		protected const int OBJPROP_FIRSTLEVEL = 210;

		/// <summary>Noktanın zamanı</summary>
		protected const int OBJPROP_TIME = 1001;

		/// <summary>Noktanın fiyatı</summary>
		protected const int OBJPROP_PRICE = 1002;

		/// <summary>Metin</summary>
		protected const int OBJPROP_TEXT = 1003;

		/// <summary>Yazı tipi</summary>
		protected const int OBJPROP_FONT = 1004;

		/// <summary>Seçilebilir mi</summary>
		protected const int OBJPROP_SELECTABLE = 1005;

		/// <summary>Seçili mi</summary>
		protected const int OBJPROP_SELECTED = 1006;

		/// <summary>Nesne listesinde gizli mi</summary>
		protected const int OBJPROP_HIDDEN = 1007;

		/// <summary>Tıklama önceliği</summary>
		protected const int OBJPROP_ZORDER = 1008;

		/// <summary>Bağlantı noktası</summary>
		protected const int OBJPROP_ANCHOR = 1009;

		/// <summary>Genişlik (piksel)</summary>
		protected const int OBJPROP_XSIZE = 1010;

		/// <summary>Yükseklik (piksel)</summary>
		protected const int OBJPROP_YSIZE = 1011;

		/// <summary>Arka plan rengi</summary>
		protected const int OBJPROP_BGCOLOR = 1012;

		/// <summary>Kenar rengi</summary>
		protected const int OBJPROP_BORDER_COLOR = 1013;

		/// <summary>Bordür (sınır) tipi</summary>
		protected const int OBJPROP_BORDER_TYPE = 1014;

		/// <summary>Dolgu</summary>
		protected const int OBJPROP_FILL = 1015;

		/// <summary>Sağa uzatma</summary>
		protected const int OBJPROP_RAY_RIGHT = 1016;

		/// <summary>Sola uzatma</summary>
		protected const int OBJPROP_RAY_LEFT = 1017;

		/// <summary>Düğmenin basılı durumu</summary>
		protected const int OBJPROP_STATE = 1018;

		/// <summary>İpucu metni</summary>
		protected const int OBJPROP_TOOLTIP = 1019;

		/// <summary>Metin hizalaması</summary>
		protected const int OBJPROP_ALIGN = 1020;

		/// <summary>Salt okunur mu</summary>
		protected const int OBJPROP_READONLY = 1021;

		/// <summary>Düzey sayısı</summary>
		protected const int OBJPROP_LEVELS = 1022;

		/// <summary>Düzey değeri</summary>
		protected const int OBJPROP_LEVELVALUE = 1023;

		/// <summary>Düzey metni</summary>
		protected const int OBJPROP_LEVELTEXT = 1024;

		/// <summary>Nesne adı</summary>
		protected const int OBJPROP_NAME = 1025;

		/// <summary>Nesne tipi</summary>
		protected const int OBJPROP_TYPE = 1026;

		/// <summary>Oluşturulma zamanı</summary>
		protected const int OBJPROP_CREATETIME = 1027;

		/// <summary>Resim içindeki yatay kayma</summary>
		protected const int OBJPROP_XOFFSET = 1028;

		/// <summary>Resim içindeki dikey kayma</summary>
		protected const int OBJPROP_YOFFSET = 1029;

		/// <summary>İç grafiğin dönemi</summary>
		protected const int OBJPROP_PERIOD = 1030;

		// ================= Bağlantı noktaları =================

		protected const int ANCHOR_LEFT_UPPER = 0;
		/// <summary>
		/// The anchor ids run 0 to 8 and go round the box from the upper-left corner.
		/// </summary>
		protected const int ANCHOR_LEFT = 1;
		protected const int ANCHOR_LEFT_LOWER = 2;
		protected const int ANCHOR_LOWER = 3;
		protected const int ANCHOR_RIGHT_LOWER = 4;
		protected const int ANCHOR_RIGHT = 5;
		protected const int ANCHOR_RIGHT_UPPER = 6;
		protected const int ANCHOR_UPPER = 7;
		protected const int ANCHOR_CENTER = 8;
		/// <summary>
		/// `ANCHOR_TOP` and `ANCHOR_BOTTOM` reuse 0 and 1, the values of `ANCHOR_LEFT_UPPER` and
		/// `ANCHOR_LEFT`, so a stored anchor of 0 or 1 does not say which set it came from.
		/// </summary>
		protected const int ANCHOR_TOP = 0;
		protected const int ANCHOR_BOTTOM = 1;

		// ================= Kenar tipleri =================

		protected const int BORDER_FLAT = 0;
		/// <summary>
		/// Border type values, stored on an object through `OBJPROP_BORDER_TYPE`.
		/// </summary>
		protected const int BORDER_RAISED = 1;
		protected const int BORDER_SUNKEN = 2;

		// ================= Hizalama =================

		protected const int ALIGN_LEFT = 0;
		/// <summary>
		/// `ALIGN_CENTER` is 2 and `ALIGN_RIGHT` is 1, matching `TA_CENTER` and `TA_RIGHT`.
		/// </summary>
		protected const int ALIGN_CENTER = 2;
		protected const int ALIGN_RIGHT = 1;

		// ================= Nesne özellikleri (ek sürüm) =================

		/// <summary>İç grafikte zaman ölçeği gösterilsin mi</summary>
		protected const int OBJPROP_DATE_SCALE = 1031;

		/// <summary>İç grafikte fiyat ölçeği gösterilsin mi</summary>
		protected const int OBJPROP_PRICE_SCALE = 1032;

		/// <summary>İç grafiğin ölçeği</summary>
		protected const int OBJPROP_CHART_SCALE = 1033;

		/// <summary>Resim dosyası</summary>
		protected const int OBJPROP_BMPFILE = 1034;

		/// <summary>İç grafiğin sembolü</summary>
		protected const int OBJPROP_SYMBOL = 1035;

		/// <summary>
		/// The next four ids have no special handling. Written through `ObjectSetInteger` they go
		/// into the object's integer map under (id, modifier), and an unset value reads back as 0.
		/// </summary>
		protected const int OBJPROP_DIRECTION = 1036;

		/// <summary>
		/// Handled like any other id, with no special default.
		/// </summary>
		protected const int OBJPROP_DEGREE = 1037;

		/// <summary>
		/// Handled like any other id, with no special default.
		/// </summary>
		protected const int OBJPROP_DRAWLINES = 1038;

		/// <summary>
		/// Handled like any other id, with no special default.
		/// </summary>
		protected const int OBJPROP_ELLIPSE5 = 1039;

		/// <summary>İç grafiğin kimliği</summary>
		protected const int OBJPROP_CHART_ID = 1040;
	}
}
