/*
 * Holds the chart-facing half of the MQL layer: indicator reads, a trade-history cache, ticket
 * numbers, chart properties, time/price to pixel conversion, in-memory image resources and canvas
 * text. Reads come from the `_Grafik` snapshot or, when a non-zero chart id matches an OBJ_CHART
 * object, from that object's own properties. Writes mostly do not reach the host at once: they
 * collect in `ayarKuyruk`, `gidenKuyruk`, `kYaz`, `kSil`, `kaynakDegisti` and the symbol, period
 * and comment request fields. `_CiktiAl` then hands all of these over in one `ProgramCikti` and
 * empties them, so it must run once per round after the program's code has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ZalvaRa.Ea
{
	partial class MqlBase : ExpertBase
	{
		/// <summary>
		/// Maps a numeric ticket to the string id of a deal or order. `BiletVer` fills it and
		/// `FindIdByTicket` reads it, and entries are never removed here.
		/// </summary>
		private readonly Dictionary<long, string> biletId = new Dictionary<long, string>();
		/// <summary>
		/// Base for tickets made up when an id has no numeric form. It is incremented before use,
		/// so the first made-up ticket is 900000001.
		/// </summary>
		private long biletSayac = 900000000L;

		/// <summary>
		/// Time in epoch seconds of the last history fetch, compared in `Gecmis` against the 5
		/// second window.
		/// </summary>
		private long HistZaman;
		private Deal[] hist;
		/// <summary>
		/// Bit set of requested chart events: 1 mouse move, 2 object create, 4 object delete, 8
		/// mouse wheel. `ChartSetInteger` sets and clears the bits, `ChartGetInteger` reads them
		/// and `_CiktiAl` copies them out without resetting, so a request lasts until it is turned
		/// off.
		/// </summary>
		internal int _Istek;
		/// <summary>
		/// Comment text set through `ChartSetString`; `_CiktiAl` sends it and then sets it back to
		/// null.
		/// </summary>
		private string yorumIstek;
		/// <summary>
		/// Symbol and timeframe name asked for by `ChartSetSymbolPeriod` on the main chart; both
		/// are cleared right after `_CiktiAl` copies them.
		/// </summary>
		private string sembolIstek;
		private string tfIstek;

		// ================= Grafik durumu =================

		internal GrafikAnlik _Grafik = new GrafikAnlik();

		/// <summary>Grafik ayar istekleri: {özellik, alt pencere, değer, grafik}.</summary>
		private readonly List<double[]> ayarKuyruk = new List<double[]>();

		/// <summary>
		/// Custom events queued by `EventChartCustom`, drained into `ProgramCikti.Giden`.
		/// </summary>
		private readonly List<GrafikOlayi> gidenKuyruk = new List<GrafikOlayi>();

		/// <summary>Dilden yazılan ve henüz gidiş paketine alınmamış nesneler (ad anahtarlı).</summary>
		private readonly Dictionary<string, PNesne> kYaz = new Dictionary<string, PNesne>();
		/// <summary>Dilden silinenlerin adları: sunucu kendi listesinden ayırsın diye.</summary>
		private readonly HashSet<string> kSil = new HashSet<string>();

		/// <summary>Bellekte oluşturulan kaynaklar (ad anahtarlı).</summary>
		internal readonly Dictionary<string, PKaynak> _Kaynaklar = new Dictionary<string, PKaynak>(StringComparer.Ordinal);

		/// <summary>
		/// Names of resources created or freed since the last output. A name stays here even after
		/// a later free, so `_KaynakDegisiklikleri` can turn it into a delete marker.
		/// </summary>
		private readonly HashSet<string> kaynakDegisti = new HashSet<string>(StringComparer.Ordinal);

		/// <summary>Piksel dizilerine TextOut ile yazılan metinler; dizi nesnesine bağlı tutulur.</summary>
		private readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, List<ImageText>> diziYazilari =
			new System.Runtime.CompilerServices.ConditionalWeakTable<object, List<ImageText>>();
		/// <summary>
		/// Font name and size applied to each later `TextOut`, changed only by `TextSetFont`.
		/// </summary>
		private string yaziFont = "Arial";
		private int yaziBoyut = 10;

		// ================= Nesne deposu =================

		internal readonly NesneDeposu _Nesneler = new NesneDeposu();

		// ================= Gösterge desteği =================

		protected double Ind(string kod, int[] ti, double[] di, string yontem, string fiyat, int buffer, int shift)
		{
			// The host returns a whole buffer with the newest value last, so a shift counts back
			// from the end. With 100 values, shift 0 reads index 99 and shift 99 reads index 0;
			// shift 100 or a negative shift past the end returns 0, not an error.
			double[] dizi = ActiveHost.Indicator(kod, ti, di, yontem, fiyat, buffer);
			int i = dizi.Length - 1 - shift;
			return (i >= 0 && i < dizi.Length) ? dizi[i] : 0;
		}

		/// <summary>Ortalama yöntemi kodunu ada çevirir.</summary>
		protected static string MaYontem(int m)
		{
			// Any code other than 1, 2 or 3, including 0 and negatives, falls back to the simple
			// average.
			switch (m)
			{
				case 1: return "ema";   // Üstel ortalama
				case 2: return "smma";  // Yumuşatılmış ortalama
				case 3: return "lwma";  // Doğrusal ağırlıklı ortalama
				default: return "sma";  // Basit ortalama
			}
		}

		/// <summary>
		/// Maps an applied-price code to the field name passed to the host; 0 and every unknown
		/// code give the close.
		/// </summary>
		protected static string FiyatAlan(int p)
		{
			switch (p)
			{
				case 1: return "open";
				case 2: return "high";
				case 3: return "low";
				case 4: return "median";
				case 5: return "typical";
				case 6: return "weighted";
				default: return "close";
			}
		}

		// ================= İşlem geçmişi =================

		/// <summary>İşlem geçmişini en fazla 5 saniyede bir yeniler.</summary>
		protected Deal[] Gecmis()
		{
			// The cache is refreshed when it is empty or more than 5 whole seconds old. After a
			// fetch at second 100, calls at 101 to 105 reuse it and the first call at 106 or later
			// fetches again. Each fetch asks for the full range from `DateTime.MinValue` to now.
			long sn = Saniye(DateTime.UtcNow);
			if (hist == null || sn - HistZaman > 5)
			{
				hist = ActiveHost.History(DateTime.MinValue, DateTime.UtcNow);
				HistZaman = sn;
			}
			return hist;
		}

		/// <summary>Bir işlem kimliğine sayısal bilet numarası verir.</summary>
		protected long BiletVer(string t, string id)
		{
			// An id whose text `t` parses as a number keeps that number as its ticket and takes
			// over that slot in the map.
			long no;
			if (long.TryParse(t, out no)) { biletId[no] = id; return no; }
			// Otherwise an id already seen gets its earlier ticket back. The search is linear over
			// the map.
			foreach (var kv in biletId) if (kv.Value == id) return kv.Key;
			// A new id takes the next counter value. For example, with the counter at 900000000 it
			// gets 900000001.
			no = ++biletSayac; biletId[no] = id; return no;
		}

		/// <summary>Bilet numarasına karşılık gelen kimliği bulur.</summary>
		protected string FindIdByTicket(long bilet)
		{
			string s;
			// Returns null for a ticket that `BiletVer` never issued.
			return biletId.TryGetValue(bilet, out s) ? s : null;
		}

		// ================= Kullanıcı nesneleri =================

		internal void _KullaniciYazildi(PNesne n)
		{
			// Dropping the name from the delete set means an object deleted and then rewritten in
			// the same round goes out as a write, not a delete.
			kSil.Remove(n.Ad);
			// Only the latest state per name is kept, so several writes in one round collapse into
			// one.
			kYaz[n.Ad] = n;
		}

		internal void _KullaniciSilindi(PNesne n)
		{
			// A pending write for the name is dropped so the same name is never both written and
			// deleted in one output.
			kYaz.Remove(n.Ad);
			kSil.Add(n.Ad);
			var kum = _Grafik.Kullanici;
			// The match is by reference in the user-object array. An object not in the array only
			// changes the pending sets.
			int i = Array.IndexOf(kum, n);
			if (i < 0) return;
			// A new array one element shorter replaces the old one, with the elements before and
			// after index i copied around the gap. Callers that enumerate the old array are not
			// disturbed.
			var yeni = new PNesne[kum.Length - 1];
			Array.Copy(kum, 0, yeni, 0, i);
			Array.Copy(kum, i + 1, yeni, i, kum.Length - i - 1);
			_Grafik.Kullanici = yeni;
		}

		internal PNesne _KullaniciBul(string ad)
		{
			// A null name finds nothing instead of matching an object whose name is null.
			if (ad == null) return null;
			foreach (var n in _Grafik.Kullanici) if (n.Ad == ad) return n;
			return null;
		}

		internal IEnumerable<PNesne> _TumNesneler()
		{
			// Objects created by the program come first, then user objects whose name is not taken
			// by a program object. A program object therefore hides a user object of the same
			// name, and this order sets the index used by `ObjectName`.
			foreach (var n in _Nesneler.Liste) yield return n;
			foreach (var n in _Grafik.Kullanici)
				if (_Nesneler.Bul(n.Ad) == null) yield return n;
		}

		/// <summary>Programın bu turda biriktirdiği istekleri ve değişiklikleri toplayıp kuyrukları boşaltır.</summary>
		internal ProgramCikti _CiktiAl()
		{
			// `_Istek` is copied but not reset, while the symbol and period requests are cleared
			// at once so they go out only once.
			var c = new ProgramCikti { Istek = _Istek, Yorum = yorumIstek, SembolIstek = sembolIstek, TfIstek = tfIstek };
			sembolIstek = tfIstek = null;
			// `DegistiyseAl` gives null when nothing changed, and `Degisti` is derived from that.
			c.Nesneler = _Nesneler.DegistiyseAl();
			c.Degisti = c.Nesneler != null;
			// Each queue is copied only when it has entries, so empty queues leave their output
			// fields null. Each is cleared after copying so the next round starts empty.
			if (ayarKuyruk.Count > 0)
			{
				c.Ayar = ayarKuyruk.ToArray();
				ayarKuyruk.Clear();
			}
			if (gidenKuyruk.Count > 0)
			{
				c.Giden = gidenKuyruk.ToArray();
				gidenKuyruk.Clear();
			}
			if (kYaz.Count > 0)
			{
				c.KullaniciYaz = kYaz.Values.ToArray();
				kYaz.Clear();
			}
			// Resource changes are collected through `_KaynakDegisiklikleri`, which also clears
			// its own set.
			c.Kaynaklar = _KaynakDegisiklikleri();
			if (kSil.Count > 0)
			{
				c.KullaniciSil = kSil.ToArray();
				kSil.Clear();
			}
			// The comment request is cleared only after its copy at the top, so a comment set
			// during the round goes out once.
			yorumIstek = null;
			return c;
		}

		/// <summary>Olay işleyiciden önce: düğmeye tıklanınca durumunu çevirir,
		/// metin kutusu düzenlenince metnini günceller.</summary>
		internal void _OlayOncesi(int id, string ad, string ek)
		{
			// Only program objects are looked up here; user objects get no state change before the
			// handler runs.
			var n = _Nesneler.Bul(ad);
			if (n == null) return;
			// Id 1 is the object-click event. The button's state flips: a missing state reads 0
			// and becomes 1, and 1 becomes 0.
			if (id == 1 && n.Tur == 25) // OBJ_BUTTON
			{
				long anahtar = PNesne.Anahtar(OBJPROP_STATE, 0);
				long d; n.I.TryGetValue(anahtar, out d);
				n.I[anahtar] = d != 0 ? 0 : 1;
				_Nesneler.Degisti();
			}
			// Id 3 is the end-of-edit event. The new text arrives in `ek`, and a null `ek` leaves
			// the old text in place.
			if (id == 3 && n.Tur == 27 && ek != null) // OBJ_EDIT
			{
				n.S[PNesne.Anahtar(OBJPROP_TEXT, 0)] = ek;
				_Nesneler.Degisti();
			}
		}

		private PNesne IcGrafikNesnesi(long chart)
		{
			// Chart id 0 is the main chart, which never has an object behind it.
			if (chart == 0) return null;
			foreach (var n in _Nesneler.Liste)
				if (n.Tur == OBJ_CHART && n.Int(OBJPROP_CHART_ID, 0) == chart) return n;
			return null;
		}

		/// <summary>Grafiğin sembolü; iç grafik nesnesiyse onun sembolü.</summary>
		protected string ChartSymbol(long chart = 0)
		{
			var n = IcGrafikNesnesi(chart);
			// An inner chart with a non-empty symbol property answers with that symbol. An inner
			// chart without one, an unknown id and chart 0 all answer with the host's symbol.
			return n != null ? n.Str(OBJPROP_SYMBOL, "") is string s && s.Length > 0 ? s : ActiveHost.Symbol : ActiveHost.Symbol;
		}

		/// <summary>Bu çekirdekte tek grafik vardır.</summary>
		protected long ChartFirst() { return 0; }

		/// <summary>
		/// Always -1, so enumerating charts stops after the single chart that `ChartFirst` returns.
		/// </summary>
		protected long ChartNext(long chart)
		{
			return -1;
		}

		/// <summary>
		/// Opens nothing and returns 0, the same id as the one existing chart.
		/// </summary>
		protected long ChartOpen(string symbol, int period)
		{
			return 0;
		}

		/// <summary>
		/// Always false; the single chart cannot be closed, navigated or asked for its indicators
		/// here.
		/// </summary>
		protected bool ChartClose(long chart = 0)
		{
			return false;
		}

		protected bool ChartNavigate(long chart, int position, int shift = 0)
		{
			return false;
		}

		protected int ChartIndicatorsTotal(long chart, int sub)
		{ return 0; }

		/// <summary>Zaman dilimi adını programın diline göre dönem koduna çevirir.</summary>
		internal int _DonemKodu(string tf)
		{
			// Looks the name up in `TfAdlari` and takes the code at the same index from the table
			// for the program's language. "H1" is index 11, which gives 60 for mql4 and 16385 for
			// mql5. An unknown name gives 0.
			int i = Array.IndexOf(TfAdlari, tf);
			return i >= 0 ? (NesneDili == 4 ? timeframeCodes4 : timeframeCodes5)[i] : 0;
		}

		private string DonemAdi(int p)
		{
			// Period 0 returns null, which `ChartSetSymbolPeriod` reads as "keep the host's
			// current period".
			if (p == 0) return null;
			int i = Array.IndexOf(NesneDili == 4 ? timeframeCodes4 : timeframeCodes5, p);
			// The other language's table is tried second, so an mql5 program passing 60 still
			// resolves to "H1". Codes 1 to 30 are the same in both tables.
			if (i < 0) i = Array.IndexOf(NesneDili == 4 ? timeframeCodes5 : timeframeCodes4, p);
			return i >= 0 ? TfAdlari[i] : null;
		}

		/// <summary>
		/// These three arrays run in parallel with 21 entries each; an entry added or moved in one
		/// must be mirrored in the other two at the same index. In the mql4 table each code equals
		/// the period in minutes, for example 60 for H1 and 1440 for D1.
		/// </summary>
		internal static readonly string[] TfAdlari = { "M1", "M2", "M3", "M4", "M5", "M6", "M10", "M12", "M15",
			"M20", "M30", "H1", "H2", "H3", "H4", "H6", "H8", "H12", "D1", "W1", "MN" };
		internal static readonly int[] timeframeCodes5 = { 1, 2, 3, 4, 5, 6, 10, 12, 15, 20, 30, 16385, 16386, 16387, 16388,
			16390, 16392, 16396, 16408, 32769, 49153 };
		internal static readonly int[] timeframeCodes4 = { 1, 2, 3, 4, 5, 6, 10, 12, 15, 20, 30, 60, 120, 180, 240, 360, 480,
			720, 1440, 10080, 43200 };

		protected bool ChartSetSymbolPeriod(long chart, string symbol, int period)
		{
			// For an inner chart the symbol (when not empty) and period go straight onto the
			// object. The period is stored as given, without the name check used for the main
			// chart.
			var n = IcGrafikNesnesi(chart);
			if (n != null)
			{
				if (!string.IsNullOrEmpty(symbol)) n.S[PNesne.Anahtar(OBJPROP_SYMBOL, 0)] = symbol;
				n.I[PNesne.Anahtar(OBJPROP_PERIOD, 0)] = period;
				_Nesneler.Degisti();
				return true;
			}
			// For the main chart the period is converted to a name. An unknown non-zero code fails
			// with error 4010 and leaves the requests unchanged.
			string ad = DonemAdi(period);
			if (period != 0 && ad == null) { _sonHata = 4010; return false; }
			// An empty symbol keeps the host's symbol, and period 0 keeps the host's period. The
			// host sees the request only through `_CiktiAl`.
			sembolIstek = string.IsNullOrEmpty(symbol) ? ActiveHost.Symbol : symbol;
			tfIstek = ad ?? ActiveHost.Period;
			return true;
		}

		protected int ChartPeriod(long chart = 0)
		{
			// The chart argument is ignored; the host's period name is converted with
			// `_DonemKodu`, so an unknown name reads as 0.
			return _DonemKodu(ActiveHost.Period);
		}

		private int IlkGorunur()
		{
			var k = _Grafik;
			// Gives the first visible bar as a shift from the newest bar. With 500 bars,
			// `SagIndeks` 499 and 100 visible bars: 500 - 1 - (499 - 99) = 99. The result is
			// clamped at 0.
			return Math.Max(0, k.BarSayisi - 1 - (k.SagIndeks - Math.Max(0, GorunurBar() - 1)));
		}

		private int GorunurBar()
		{
			var k = _Grafik;
			// Bar spacing 0 or less means the layout is not known yet, so 0 bars are reported.
			if (k.Aralik <= 0) return 0;
			// Counts the bars from the left edge up to the right-edge bar, capped by how many bars
			// exist and never below 1. With `SagX` 800 and spacing 8: floor(100) + 1 = 101 bars,
			// unless `SagIndeks` + 1 is smaller.
			return Math.Max(1, (int)Math.Min(k.SagIndeks + 1, Math.Floor(k.SagX / k.Aralik) + 1));
		}

		private int GenislikBar()
		{
			var k = _Grafik;
			if (k.Aralik <= 0) return 0;
			// Width in pixels divided by spacing, at least 1. For example, 1000 px at 8 px per bar
			// gives 125.
			return Math.Max(1, k.Genislik / k.Aralik);
		}

		// ================= Grafik özellikleri =================

		protected long ChartGetInteger(long chart, int prop, int sub = 0)
		{
			var g = _Grafik;
			var n = IcGrafikNesnesi(chart);
			// An inner chart answers only the properties listed below. Any other property falls
			// through to the main chart's values.
			if (n != null)
			{
				switch (prop)
				{
					case CHART_IS_OBJECT: return 1;
					// Missing inner-chart values default to scale 2, 100 x 20 pixels and both
					// scales shown.
					case CHART_SCALE: return n.Int(OBJPROP_CHART_SCALE, 2);
					case CHART_WIDTH_IN_PIXELS:
						return n.Int(OBJPROP_XSIZE, 100);
					case CHART_HEIGHT_IN_PIXELS:
						return n.Int(OBJPROP_YSIZE, 20);
					case CHART_SHOW_DATE_SCALE:
						return n.Int(OBJPROP_DATE_SCALE, 1);
					case CHART_SHOW_PRICE_SCALE:
						return n.Int(OBJPROP_PRICE_SCALE, 1);
					case CHART_WINDOWS_TOTAL: return 1;
				}
			}
			// A palette index beyond the snapshot's color array reads as 0, the same value as
			// black.
			Func<int, long> renk = i => i < g.Renk.Length ? g.Renk[i] : 0;
			switch (prop)
			{
				// Properties from here to `CHART_IS_DOCKED` have fixed answers that do not depend
				// on the snapshot.
				case CHART_SHOW: return 1;
				case CHART_IS_OBJECT: case CHART_SCALEFIX: case CHART_SCALEFIX_11:
				case CHART_SCALE_PT_PER_BAR: case CHART_IS_MINIMIZED: case CHART_IS_OFFLINE: return 0;
				case CHART_CONTEXT_MENU: case CHART_CROSSHAIR_TOOL: case CHART_MOUSE_SCROLL:
				case CHART_KEYBOARD_CONTROL: case CHART_QUICK_NAVIGATION: case CHART_SHOW_TICKER:
				case CHART_WINDOW_IS_VISIBLE: case CHART_SHOW_TRADE_LEVELS: case CHART_DRAG_TRADE_LEVELS:
				case CHART_SHOW_DATE_SCALE: case CHART_SHOW_PRICE_SCALE: case CHART_IS_MAXIMIZED:
				case CHART_IS_DOCKED: return 1;

				case CHART_EVENT_MOUSE_MOVE:
					// The four event properties read their own bit of `_Istek`, the same bits
					// `ChartSetInteger` writes.
					return (_Istek & 1) != 0 ? 1 : 0;

				case CHART_EVENT_OBJECT_CREATE:
					return (_Istek & 2) != 0 ? 1 : 0;

				case CHART_EVENT_OBJECT_DELETE:
					return (_Istek & 4) != 0 ? 1 : 0;

				case CHART_EVENT_MOUSE_WHEEL:
					return (_Istek & 8) != 0 ? 1 : 0;

				case CHART_MODE: return g.Mod;
				case CHART_FOREGROUND: return g.OnPlan ? 1 : 0;
				case CHART_SHIFT: return g.Kaydirma ? 1 : 0;
				case CHART_AUTOSCROLL: return g.OtoKaydir ? 1 : 0;
				case CHART_SCALE: return g.Olcek;
				case CHART_SHOW_OHLC: return g.Ohlc ? 1 : 0;
				case CHART_SHOW_BID_LINE: return g.BidCizgi ? 1 : 0;
				case CHART_SHOW_ASK_LINE: return g.AskCizgi ? 1 : 0;
				case CHART_SHOW_LAST_LINE: case CHART_SHOW_OBJECT_DESCR: case CHART_SHOW_ONE_CLICK:
				case CHART_SHOW_TRADE_HISTORY: return 0;
				case CHART_SHOW_PERIOD_SEP: return g.Donem ? 1 : 0;
				case CHART_SHOW_GRID: return g.Izgara ? 1 : 0;
				case CHART_SHOW_VOLUMES: return g.Hacim ? 1 : 0;
				case CHART_VISIBLE_BARS: return GorunurBar();
				// The main window plus one window per entry in `AltUst`.
				case CHART_WINDOWS_TOTAL: return 1 + g.AltUst.Length;
				case CHART_WINDOW_HANDLE: return 0;
				// Sub-window numbers start at 1 and index `AltUst` at sub - 1. The main window (0)
				// and numbers past the end give 0.
				case CHART_WINDOW_YDISTANCE: return sub <= 0 || sub > g.AltUst.Length ? 0 : g.AltUst[sub - 1];
				case CHART_FIRST_VISIBLE_BAR: return IlkGorunur();
				case CHART_WIDTH_IN_BARS: return GenislikBar();
				case CHART_WIDTH_IN_PIXELS: return g.Genislik;
				// A valid sub-window number gives that window's height; 0 or an out-of-range
				// number gives the main window's height.
				case CHART_HEIGHT_IN_PIXELS: return sub <= 0 || sub > g.AltYukseklik.Length ? g.Yukseklik : g.AltYukseklik[sub - 1];
				case CHART_COLOR_BACKGROUND: return renk(0);
				case CHART_COLOR_FOREGROUND: return renk(1);
				case CHART_COLOR_GRID: return renk(2);
				case CHART_COLOR_CHART_UP: return renk(3);
				case CHART_COLOR_CHART_DOWN: return renk(4);
				case CHART_COLOR_CANDLE_BULL: return renk(5);
				case CHART_COLOR_CANDLE_BEAR: return renk(6);
				case CHART_COLOR_CHART_LINE: return renk(7);
				case CHART_COLOR_VOLUME: return renk(8);
				case CHART_COLOR_BID: return renk(9);
				case CHART_COLOR_ASK: return renk(10);
				// The last-price line color reuses palette slot 9, the same slot as the bid line.
				case CHART_COLOR_LAST: return renk(9);
				case CHART_COLOR_STOP_LEVEL: return renk(11);
				default: return 0;
			}
		}

		protected bool ChartGetInteger(long chart, int prop, int sub, out long value)
		{
			// The out form always reports success, even for properties that just return 0.
			value = ChartGetInteger(chart, prop, sub);
			return true;
		}

		protected double ChartGetDouble(long chart, int prop, int sub = 0)
		{
			var g = _Grafik;
			switch (prop)
			{
				// A sub-window number from 1 up reads that window's range; 0 or a number past the
				// end reads the main price range.
				case CHART_PRICE_MIN: return sub > 0 && sub <= g.AltMin.Length ? g.AltMin[sub - 1] : g.FiyatMin;
				case CHART_PRICE_MAX: return sub > 0 && sub <= g.AltMax.Length ? g.AltMax[sub - 1] : g.FiyatMax;
				// The shift is stored as a fraction and returned as a percent, so 0.1 reads as 10.
				case CHART_SHIFT_SIZE: return g.KaydirmaOran * 100;
				// The fixed maximum and minimum mirror the current price range, because no
				// separate fixed range is stored.
				case CHART_FIXED_MAX: return g.FiyatMax;
				case CHART_FIXED_MIN: return g.FiyatMin;
				case CHART_POINTS_PER_BAR: return 1;
				case CHART_FIXED_POSITION: return 0;
				default: return 0;
			}
		}

		protected bool ChartGetDouble(long chart, int prop, int sub, out double value)
		{
			value = ChartGetDouble(chart, prop, sub);
			return true;
		}

		protected string ChartGetString(long chart, int prop)
		{
			// Only the chart comment is answered; a null comment and every other string property
			// give an empty string.
			return prop == CHART_COMMENT ? _Grafik.Yorum ?? "" : "";
		}

		protected bool ChartGetString(long chart, int prop, out string value)
		{
			value = ChartGetString(chart, prop);
			return true;
		}

		protected bool ChartSetInteger(long chart, int prop, long value)
		{
			// These overloads all forward to the (sub, long) form, with sub 0 when none is given
			// and booleans as 1 or 0.
			return ChartSetInteger(chart, prop, 0, value);
		}

		protected bool ChartSetInteger(long chart, int prop, bool value)
		{
			return ChartSetInteger(chart, prop, 0, value ? 1 : 0);
		}

		protected bool ChartSetInteger(long chart, int prop, int sub, bool value)
		{
			return ChartSetInteger(chart, prop, sub, value ? 1 : 0);
		}

		protected bool ChartSetInteger(long chart, int prop, int sub, long value)
		{
			// Maps the four event-request properties to their bits in `_Istek`; 0 marks any other
			// property.
			int anahtar;
			switch (prop)
			{
				case CHART_EVENT_MOUSE_MOVE: anahtar = 1; break;
				case CHART_EVENT_OBJECT_CREATE: anahtar = 2; break;
				case CHART_EVENT_OBJECT_DELETE: anahtar = 4; break;
				case CHART_EVENT_MOUSE_WHEEL: anahtar = 8; break;
				default: anahtar = 0; break;
			}
			if (anahtar != 0)
			{
				// A non-zero value sets the bit and zero clears it, without queuing anything. For
				// example, turning mouse move on with `_Istek` at 4 gives 5. Turning it off again
				// gives 4.
				if (value != 0) _Istek |= anahtar; else _Istek &= ~anahtar;
				return true;
			}
			// On an inner chart, scale and the date and price scale flags are stored on the object
			// itself. Other properties for that chart still fall through to the queue.
			var aci = IcGrafikNesnesi(chart);
			if (aci != null)
			{
				if (prop == CHART_SCALE) { aci.I[PNesne.Anahtar(OBJPROP_CHART_SCALE, 0)] = value; _Nesneler.Degisti(); return true; }
				if (prop == CHART_SHOW_DATE_SCALE) { aci.I[PNesne.Anahtar(OBJPROP_DATE_SCALE, 0)] = value; _Nesneler.Degisti(); return true; }
				if (prop == CHART_SHOW_PRICE_SCALE) { aci.I[PNesne.Anahtar(OBJPROP_PRICE_SCALE, 0)] = value; _Nesneler.Degisti(); return true; }
			}
			// Each request is queued as {property, sub-window, value, chart} in doubles. It
			// reaches the host only through `_CiktiAl`, so a read-back in the same round still
			// sees the old snapshot value.
			ayarKuyruk.Add(new[] { (double)prop, sub, (double)value, (double)chart });
			return true;
		}

		protected bool ChartSetDouble(long chart, int prop, double value)
		{
			// Double properties always go to the queue with sub-window 0. No chart or snapshot
			// state changes here.
			ayarKuyruk.Add(new[] { (double)prop, 0, value, (double)chart });
			return true;
		}

		protected bool ChartSetString(long chart, int prop, string value)
		{
			// A comment is both queued for output and passed to the host at once. Every other
			// string property is ignored but still reports success.
			if (prop == CHART_COMMENT)
			{
				yorumIstek = value ?? "";
				ActiveHost.SetComment(value ?? "");
			}
			return true;
		}

		protected bool EventChartCustom(long chart, ushort id, long lparam, double dparam, string sparam)
		{
			// The event id is offset by `CHARTEVENT_CUSTOM`, so id 5 arrives as 1005. `lparam`
			// goes into the `Updater` field, and the chart argument is not used.
			gidenKuyruk.Add(new GrafikOlayi { Id = CHARTEVENT_CUSTOM + id, Updater = lparam, D = dparam, S = sparam ?? "" });
			return true;
		}

		protected bool EventChartCustom(long chart, int id, long lparam, double dparam, string sparam)
		{
			// The cast wraps modulo 65536, so an int id of 65537 becomes 1.
			return EventChartCustom(chart, (ushort)id, lparam, dparam, sparam);
		}

		// ================= Zaman/fiyat ile piksel arası dönüşümler =================

		/// <summary>Zamanı kesirli bar indeksine çevirir.</summary>
		private double IndeksZaman_(long t)
		{
			var g = _Grafik;
			long[] z = g.Zamanlar;
			// With no bar times loaded, every time maps to the right-edge index.
			if (z.Length == 0) return g.SagIndeks;
			// After the last bar the index is extrapolated by whole bar periods. Before the first
			// bar it goes below `ZamanBas` the same way, and `Math.Max(1, …)` guards a period of
			// 0.
			if (t >= z[z.Length - 1]) return g.ZamanBas + z.Length - 1 + (double)(t - z[z.Length - 1]) / Math.Max(1, g.PeriyotSn);
			if (t <= z[0]) return g.ZamanBas + (double)(t - z[0]) / Math.Max(1, g.PeriyotSn);
			int lo = 0, hi = z.Length - 1;
			// A binary search finds the last bar whose time is at or before t, with `hi` the bar
			// after it.
			while (hi - lo > 1) { int m = (lo + hi) / 2; if (z[m] <= t) lo = m; else hi = m; }
			// The fraction between the two bars is capped at 1. With times [1000, 1060, 1120],
			// `ZamanBas` 50 and t = 1090: lo = 1, hi = 2, giving 50 + 1 + 30/60 = 51.5.
			return g.ZamanBas + lo + Math.Min(1, (double)(t - z[lo]) / Math.Max(1, z[hi] - z[lo]));
		}

		/// <summary>Fiyatı verilen alt penceredeki dikey piksel koordinatına çevirir.</summary>
		private double PriceToY(int sub, double fiyat)
		{
			var g = _Grafik;
			if (sub > 0 && sub <= g.AltUst.Length)
			{
				double a = g.AltMin[sub - 1], b = g.AltMax[sub - 1];
				// In a sub-window the range maps onto its height minus a 2 px inset at top and
				// bottom, offset by the window's top from `AltUst`.
				return g.AltUst[sub - 1] + 2 + (b - fiyat) / Math.Max(1e-12, b - a) * (g.AltYukseklik[sub - 1] - 4);
			}
			if (g.Log && g.FiyatMin > 0)
			{
				double lb = Math.Log(g.FiyatMax), la = Math.Log(g.FiyatMin);
				// On a log scale the price is floored at a thousandth of the minimum so the
				// logarithm stays finite for zero or negative prices.
				return g.UstBosluk + (lb - Math.Log(Math.Max(fiyat, g.FiyatMin * 1e-3))) / (lb - la) * (g.Yukseklik - 2 * g.UstBosluk);
			}
			// Linear mapping with a `UstBosluk` margin at top and bottom. With range 1.0 to 2.0,
			// height 420 and margin 10, price 1.5 gives 10 + 0.5 × 400 = 210.
			return g.UstBosluk + (g.FiyatMax - fiyat) / Math.Max(1e-12, g.FiyatMax - g.FiyatMin) * (g.Yukseklik - 2 * g.UstBosluk);
		}

		protected bool ChartTimePriceToXY(long chart, int sub, long time, double price, out int x, out int y)
		{
			var g = _Grafik;
			// x counts back from the right edge `SagX` by the distance in bars times the bar
			// spacing.
			x = (int)Math.Round(g.SagX - (g.SagIndeks - IndeksZaman_(time)) * g.Aralik);
			y = (int)Math.Round(PriceToY(sub, price));
			// The coordinates are always filled in, but false is returned while bar spacing is
			// unknown.
			return g.Aralik > 0;
		}

		protected bool ChartXYToTimePrice(long chart, int x, int y, out int sub, out long time, out double price)
		{
			var k = _Grafik;
			sub = 0;
			for (int i = 0; i < k.AltUst.Length; i++)
				if (y >= k.AltUst[i] && y < k.AltUst[i] + k.AltYukseklik[i]) sub = i + 1;
			// Inverse of the x formula. With `SagIndeks` 52, `SagX` 800, spacing 8 and x = 784,
			// ind = 50.
			double ind = k.Aralik > 0 ? k.SagIndeks - (k.SagX - x) / k.Aralik : k.SagIndeks;
			// Turns the rounded bar index into a position in `Zamanlar`. With `ZamanBas` 50 the
			// example above gives 0, so `Zamanlar[0]` is the time.
			int bas = (int)Math.Round(ind) - k.ZamanBas;
			long[] z = k.Zamanlar;
			// Positions outside the loaded times are extrapolated by whole bar periods from the
			// first or last time. No loaded times give 0.
			time = z.Length == 0 ? 0 : bas >= 0 && bas < z.Length ? z[bas] : bas < 0 ? z[0] + bas * k.PeriyotSn : z[z.Length - 1] + (bas - z.Length + 1) * k.PeriyotSn;
			if (sub > 0)
			{
				double a = k.AltMin[sub - 1], b = k.AltMax[sub - 1];
				// Inverse of the y formula in `PriceToY`; `Math.Max(1, …)` keeps a window of 4 px
				// or less from dividing by zero.
				price = b - (double)(y - k.AltUst[sub - 1] - 2) / Math.Max(1, k.AltYukseklik[sub - 1] - 4) * (b - a);
			}
			else if (k.Log && k.FiyatMin > 0)
			{
				double lb = Math.Log(k.FiyatMax), la = Math.Log(k.FiyatMin);
				price = Math.Exp(lb - (double)(y - k.UstBosluk) / Math.Max(1, k.Yukseklik - 2 * k.UstBosluk) * (lb - la));
			}
			else
				price = k.FiyatMax - (double)(y - k.UstBosluk) / Math.Max(1, k.Yukseklik - 2 * k.UstBosluk) * (k.FiyatMax - k.FiyatMin);
			return k.Aralik > 0;
		}

		// ================= Pencere fonksiyonları =================

		protected int WindowFirstVisibleBar()
		{
			// The mql4 window functions reuse the chart helpers above, so both API styles give the
			// same numbers.
			return IlkGorunur();
		}

		protected int WindowBarsPerChart()
		{
			return GenislikBar();
		}

		/// <summary>
		/// The index is a sub-window number, as in `ChartGetDouble`; 0 reads the main window.
		/// </summary>
		protected double WindowPriceMax(int index = 0)
		{
			return ChartGetDouble(0, CHART_PRICE_MAX, index);
		}

		protected double WindowPriceMin(int index = 0)
		{
			return ChartGetDouble(0, CHART_PRICE_MIN, index);
		}

		protected int WindowsTotal()
		{
			// Same count as `CHART_WINDOWS_TOTAL`.
			return 1 + _Grafik.AltUst.Length;
		}

		protected bool WindowIsVisible(int index)
		{
			// Valid indexes are the main window (0) through the last sub-window.
			return index >= 0 && index <= _Grafik.AltUst.Length;
		}

		/// <summary>
		/// No window handle exists here, so 0 is returned.
		/// </summary>
		protected int WindowHandle(string symbol, int timeframe)
		{
			return 0;
		}

		/// <summary>
		/// The drop functions report window 0, coordinates -1 and zero time and price, as if
		/// nothing had been dropped.
		/// </summary>
		protected int WindowOnDropped()
		{
			return 0;
		}

		protected int WindowXOnDropped()
		{
			return -1;
		}

		protected int WindowYOnDropped()
		{
			return -1;
		}

		protected double WindowPriceOnDropped()
		{
			return 0;
		}

		protected long WindowTimeOnDropped()
		{
			return 0;
		}

		/// <summary>
		/// Screenshots are not produced; both calls return false and write no file.
		/// </summary>
		protected bool WindowScreenShot(string file, int w, int h, int start = -1, int scale = -1, int mode = -1)
		{
			return false;
		}

		protected bool ChartScreenShot(long chart, string file, int w, int h, int align = 0)
		{
			return false;
		}

		internal PKaynak[] _KaynakDegisiklikleri()
		{
			// Returns null when nothing changed, so `ProgramCikti.Kaynaklar` stays empty.
			if (kaynakDegisti.Count == 0) return null;
			// A name still in `_Kaynaklar` sends its current image. A name removed since becomes a
			// marker with `Sil` set, so the receiver drops its copy.
			var cikti = kaynakDegisti.Select(a => _Kaynaklar.TryGetValue(a, out var k) ? k : new PKaynak { Ad = a, Sil = true }).ToArray();
			kaynakDegisti.Clear();
			return cikti;
		}

		private static string KaynakAdi(string ad)
		{
			// A null name is treated as empty. A leading "::" and any leading slashes or
			// backslashes are stripped, so "::\\logo" and "logo" name the same resource.
			ad = ad ?? "";
			if (ad.StartsWith("::")) ad = ad.Substring(2);
			return ad.TrimStart('\\', '/');
		}

		internal void _DiziYaziEkle(object dizi, ImageText y)
		{
			// Texts are kept per array object in a weak table, so a list lives only as long as its
			// array.
			var liste = diziYazilari.GetOrCreateValue(dizi);
			// A text at the same x, y and anchor replaces the earlier one instead of stacking on
			// it.
			liste.RemoveAll(o => o.X == y.X && o.Y == y.Y && o.Hiza == y.Hiza);
			liste.Add(y);
			// At most 500 texts (`FW_MEDIUM`) are kept per array; the oldest are dropped first.
			if (liste.Count > FW_MEDIUM) liste.RemoveRange(0, liste.Count - FW_MEDIUM);
		}

		/// <summary>
		/// Writes the whole image from offset (0, 0) with a row stride equal to the width.
		/// </summary>
		internal bool _KaynakYaz(string ad, MqlArray<int> d, int w, int h, int bicim) { return ResourceCreate(ad, d, w, h, 0, 0, w, bicim); }
		internal void _KaynakSil(string ad) { ResourceFree(ad); }

		internal void _DiziYaziTemizle(object dizi)
		{
			// Called by `ArrayInitialize` on int arrays, so clearing a pixel array also drops the
			// texts drawn onto it.
			if (dizi != null && diziYazilari.TryGetValue(dizi, out var liste)) liste.Clear();
		}

		protected static int ColorToARGB(int clr, int alpha = 255)
		{
			// The input color keeps red in the low byte, and the bytes are reordered into
			// alpha-red-green-blue. For example, `clrRed` (255) with alpha 255 gives 0xFFFF0000.
			return (alpha & 255) << 24 | (clr & 255) << 16 | ((clr >> 8) & 255) << 8 | ((clr >> 16) & 255);
		}

		protected static int ARGB(int a, int r, int g, int b)
		{
			return (a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255);
		}

		protected static int GETRGB(int argb)
		{
			// Drops the alpha byte and keeps the low 24 bits unchanged.
			return argb & 0xFFFFFF;
		}

		protected bool ResourceCreate(string name, MqlArray<int> data, int width, int height, int x, int y, int row, int format)
		{
			// Sizes that are zero, negative or above 4,000,000 pixels fail with error 4018. The
			// product is computed in long so large sizes cannot overflow first. 2000 × 2000 passes
			// and 2001 × 2000 fails.
			if (width <= 0 || height <= 0 || (long)width * height > 4000000L) { _sonHata = 4018; return false; }
			string ad = KaynakAdi(name);
			var ham = data == null ? new int[0] : data.Ham();
			// A row value of 0 or less means the source rows are `width` long.
			int satir = row > 0 ? row : width;
			var piksel = new int[width * height];
			// Copies a width × height window starting at (x, y) in the source, and any pixel
			// outside the source reads as 0. With width 2, height 2, x 1, y 0 and row 4, the
			// source indexes used are 1, 2, 5 and 6.
			for (int i = 0; i < height; i++) for (int j = 0; j < width; j++)
				{ int k = (y + i) * satir + x + j; piksel[i * width + j] = k >= 0 && k < ham.Length ? ham[k] : 0; }
			List<ImageText> liste;
			// Takes a snapshot of the texts placed on this array by `TextOut`; later `TextOut`
			// calls do not change this resource until it is created again.
			var yazilar = data != null && diziYazilari.TryGetValue(data, out liste) ? liste.Select(t => t).ToArray() : new ImageText[0];
			// A resource with the same normalized name is replaced, and the name is marked for
			// output.
			_Kaynaklar[ad] = new PKaynak { Ad = ad, W = width, H = height, Bicim = format, Piksel = piksel, Yazilar = yazilar };
			kaynakDegisti.Add(ad);
			return true;
		}

		protected bool ResourceCreate(string name, string path)
		{
			// Loading from a file is not supported here; the call always fails with error 4018.
			_sonHata = 4018; return false;
		}

		protected bool ResourceFree(string name)
		{
			string ad = KaynakAdi(name);
			// An unknown name returns false and changes nothing. A known one is removed and marked
			// so a delete marker goes out.
			if (!_Kaynaklar.Remove(ad)) return false;
			kaynakDegisti.Add(ad);
			return true;
		}

		protected bool ResourceReadImage(string name, MqlArray<int> data, out int width, out int height)
		{
			// Both sizes are 0 when the resource is missing.
			width = height = 0;
			PKaynak k;
			if (!_Kaynaklar.TryGetValue(KaynakAdi(name), out k)) return false;
			width = k.W; height = k.H;
			// The array is resized to exactly the pixel count and overwritten. Texts stored with
			// the resource are not returned.
			if (data != null) { data.Resize(k.Piksel.Length); for (int i = 0; i < k.Piksel.Length; i++) data[i] = k.Piksel[i]; }
			return true;
		}

		// ================= Canvas çizimleri =================

		protected bool TextSetFont(string name, int size, int flags = 0, int orientation = 0)
		{
			yaziFont = string.IsNullOrEmpty(name) ? "Arial" : name;
			// A negative size is taken in tenths of a point, so -120 means 12. Either way the size
			// is at least 1.
			yaziBoyut = size < 0 ? Math.Max(1, -size / 10) : Math.Max(1, size); // mql4'te 0,1 pt birimi
			// Only weights of `FW_SEMIBOLD` (600) and above count as bold; the italic, underline
			// and strikeout flags are too small to pass this test.
			yaziKalin = (flags >= FW_SEMIBOLD) ? 1 : 0;
			// The orientation is given in tenths of a degree, so 900 becomes 90.0.
			yaziAci = orientation / 10.0;
			return true;
		}

		private int yaziKalin;
		private double yaziAci;

		/// <summary>
		/// Width values for the 95 printable ASCII characters 32 to 126, indexed by character code
		/// minus 32. `MeasureText` sums them per character and divides by 1000.
		/// </summary>
		private static readonly short[] arialGen = {
			278,278,355,556,556,889,667,191,333,333,389,584,278,333,278,278,
			556,556,556,556,556,556,556,556,556,556,278,278,584,584,584,556,
			1015,667,667,722,722,667,611,778,722,278,500,667,556,833,722,778,
			667,778,722,667,611,722,667,944,667,667,611,278,278,278,469,556,
			333,556,556,500,556,556,278,556,556,222,222,500,222,833,556,556,
			556,556,333,500,278,556,500,722,500,500,500,334,260,334,584 };

		internal static void MeasureText(string metin, int boyut, bool kalin, out int w, out int h)
		{
			// Converts points to pixels at 96 dpi, so 12 pt becomes 16 px.
			double px = boyut * 96.0 / 72.0, en = 0; char c;
			string s = metin ?? "";
			// Characters outside 32 to 126 all use the fixed value 556.
			for (int i = 0; i < s.Length; i++) { c = s[i]; en += (c >= 32 && c <= 126 ? arialGen[c - 32] : 556); }
			// A string whose values sum to 1000 at 12 pt measures 16 px wide, or 17 px when bold
			// (16 × 1.07 = 17.12, rounded up).
			w = (int)Math.Ceiling(en / 1000.0 * px * (kalin ? 1.07 : 1.0));
			// The height depends only on the size: 16 px × 1.15 = 18.4, rounded up to 19.
			h = (int)Math.Ceiling(px * 1.15);
		}

		protected bool TextGetSize(string text, out int width, out int height)
		{
			// Uses the size and weight from the last `TextSetFont`; the font name and angle do not
			// affect the estimate.
			MeasureText(text, yaziBoyut, yaziKalin != 0, out width, out height);
			return true;
		}

		protected bool TextOut(string text, int x, int y, int anchor, MqlArray<int> data, int width, int height,
			int color, int format)
		{
			// No pixels are drawn. The text is stored against the array, and `ResourceCreate`
			// attaches it to the resource it builds from that array. Width, height and format are
			// not used.
			if (data == null) return false;
			_DiziYaziEkle(data, new ImageText
			{
				Metin = text ?? "", X = x, Y = y, Hiza = anchor, Renk = color,
				Font = yaziFont, Boyut = yaziBoyut, Kalin = yaziKalin, Aci = yaziAci
			});
			return true;
		}
	}
}
