/*
 * Provides the MQL object functions in both the mql4 form (name first) and the mql5 form (chart id
 * first); the chart id is never used. Every overload ends in a few private helpers that find an
 * object first in the program's store `_Nesneler` and then among user objects in
 * `_Grafik.Kullanici`. A change is recorded through `Degisti_`: a user object is queued as a
 * pending write and a program object marks the store as changed. Failures set `_sonHata` and
 * return false, 0 or an empty string.
 */
using System;
using System.Linq;

namespace ZalvaRa.Ea
{
	partial class MqlBase : ExpertBase
	{
		/// <summary>Nesne dili: mql4 programları için 4, diğerleri için 5.</summary>
		private int NesneDili
		{
			get
			{
				// mql4 programs get stricter create rules, different timeframe defaults and a
				// different `ObjectsDeleteAll(int, int)` meaning.
				return this is Mql4Program ? 4 : 5;
			}
		}

		/// <summary>
		/// Chart id 0 is the main chart everywhere in this class. The redraw calls do nothing,
		/// because changes leave through the next output anyway.
		/// </summary>
		protected long ChartID()
		{
			return 0;
		}

		protected void ChartRedraw()
		{
		}

		protected void ChartRedraw(long chart)
		{
		}

		protected void WindowRedraw()
		{
		}

		// ================ Nesne işlevleri ================

		protected bool ObjectCreate(long chart, string name, int type, int sub, long t1, double p1) { return Olustur(name, type, sub, new[] { t1 }, new[] { p1 }); }
		/// <summary>
		/// The create overloads differ only in how many time/price pairs they pass; `Olustur`
		/// stores at most five.
		/// </summary>
		protected bool ObjectCreate(long chart, string name, int type, int sub, long t1, double p1, long t2, double p2)
		{
			return Olustur(name, type, sub, new[] { t1, t2 }, new[] { p1, p2 });
		}
		protected bool ObjectCreate(long chart, string name, int type, int sub, long t1, double p1, long t2, double p2, long t3, double p3)
		{
			return Olustur(name, type, sub, new[] { t1, t2, t3 }, new[] { p1, p2, p3 });
		}
		protected bool ObjectCreate(long chart, string name, int type, int sub, long t1, double p1, long t2, double p2, long t3, double p3, long t4, double p4)
		{
			return Olustur(name, type, sub, new[] { t1, t2, t3, t4 }, new[] { p1, p2, p3, p4 });
		}
		protected bool ObjectCreate(long chart, string name, int type, int sub, long t1, double p1, long t2, double p2, long t3, double p3, long t4, double p4, long t5, double p5)
		{
			return Olustur(name, type, sub, new[] { t1, t2, t3, t4, t5 }, new[] { p1, p2, p3, p4, p5 });
		}

		protected bool ObjectDelete(long chart, string name) { return Sil(name); }

		/// <summary>
		/// In these filters a window or type below 0 matches everything, and an empty prefix
		/// matches every name. The prefix is compared case-sensitively.
		/// </summary>
		protected int ObjectsDeleteAll(long chart) { return SilHepsi_(n => true); }
		protected int ObjectsDeleteAll(long chart, int sub, int type = -1)
		{
			return SilHepsi_(n => (sub < 0 || n.Pencere == sub) && (type < 0 || n.Tur == type));
		}
		protected int ObjectsDeleteAll(long chart, string prefix, int sub = -1, int type = -1)
		{
			return SilHepsi_(n => (string.IsNullOrEmpty(prefix) || n.Ad.StartsWith(prefix, StringComparison.Ordinal))
				&& (sub < 0 || n.Pencere == sub) && (type < 0 || n.Tur == type));
		}

		/// <summary>
		/// Returns the object's window, or -1 when the name is unknown; no error code is set.
		/// </summary>
		protected int ObjectFind(long chart, string name) { var n = Bul_(name); return n != null ? n.Pencere : -1; }
		protected int ObjectsTotal(long chart, int sub = -1, int type = -1)
		{
			// Counts over `_TumNesneler`, so a user object hidden by a program object of the same
			// name is not counted.
			return _TumNesneler().Count(n => (sub < 0 || n.Pencere == sub) && (type < 0 || n.Tur == type));
		}
		protected string ObjectName(long chart, int pos, int sub = -1, int type = -1)
		{
			var liste = _TumNesneler().Where(n => (sub < 0 || n.Pencere == sub) && (type < 0 || n.Tur == type)).ToList();
			// The position indexes the filtered list in `_TumNesneler` order; a position out of
			// range gives "".
			return pos >= 0 && pos < liste.Count ? liste[pos].Ad : "";
		}

		protected bool ObjectMove(long chart, string name, int point, long time, double price) { return Tasi(name, point, time, price); }
		protected bool ObjectSetInteger(long chart, string name, int prop, long value) { return Yaz(name, prop, 0, value); }
		protected bool ObjectSetInteger(long chart, string name, int prop, bool value) { return Yaz(name, prop, 0, value ? 1 : 0); }
		protected bool ObjectSetInteger(long chart, string name, int prop, int mod, long value) { return Yaz(name, prop, mod, value); }
		protected bool ObjectSetInteger(long chart, string name, int prop, int mod, bool value) { return Yaz(name, prop, mod, value ? 1 : 0); }
		protected bool ObjectSetDouble(long chart, string name, int prop, double value) { return YazD(name, prop, 0, value); }
		protected bool ObjectSetDouble(long chart, string name, int prop, int mod, double value) { return YazD(name, prop, mod, value); }
		protected bool ObjectSetString(long chart, string name, int prop, string value) { return YazS(name, prop, 0, value); }
		protected bool ObjectSetString(long chart, string name, int prop, int mod, string value) { return YazS(name, prop, mod, value); }
		protected long ObjectGetInteger(long chart, string name, int prop, int mod = 0) { return OkuI(name, prop, mod); }
		protected double ObjectGetDouble(long chart, string name, int prop, int mod = 0) { return OkuD(name, prop, mod); }
		protected string ObjectGetString(long chart, string name, int prop, int mod = 0)
		{
			var n = Al(name);
			if (n == null) return "";
			// `OBJPROP_NAME` returns the actual name. A missing font reads as "Arial" and other
			// missing strings read as "".
			return prop == OBJPROP_NAME ? n.Ad : n.Str(prop, mod, prop == OBJPROP_FONT ? "Arial" : "");
		}
		protected bool ObjectGetInteger(long chart, string name, int prop, int mod, out long value)
		{
			// The value goes through `Al`, so a missing object sets the error code and reads as 0.
			// The bool then reports whether the object exists.
			value = OkuI(name, prop, mod); return Bul_(name) != null;
		}
		protected bool ObjectGetDouble(long chart, string name, int prop, int mod, out double value)
		{
			value = OkuD(name, prop, mod); return Bul_(name) != null;
		}
		protected bool ObjectGetString(long chart, string name, int prop, int mod, out string value)
		{
			value = ObjectGetString(chart, name, prop, mod); return Bul_(name) != null;
		}

		protected long ObjectGetTimeByValue(long chart, string name, double value, int line = 0)
		{
			var n = Al(name);
			if (n == null) return 0;
			// Interpolates the time along the line through the first two points. With (1000, 1.0)
			// and (2000, 2.0), value 1.5 gives 1500; equal prices return the first point's time.
			return n.P[1] == n.P[0] ? n.T[0] : n.T[0] + (long)Math.Round((value - n.P[0]) * (n.T[1] - n.T[0]) / (n.P[1] - n.P[0]));
		}
		protected int ObjectGetShiftByValue(string name, double value)
		{
			long t = ObjectGetTimeByValue(0, name, value);
			var bar = ActiveHost.Bars;
			if (bar.Length == 0) return -1;
			// Bars are searched from the newest, and the shift of the first bar at or before t is
			// returned, counted from the end. With 5 bars and a match at index 3 the shift is 1.
			// If no bar matches, the oldest shift is returned.
			for (int i = bar.Length - 1; i >= 0; i--) if (Saniye(bar[i].Time) <= t) return bar.Length - 1 - i;
			return bar.Length - 1;
		}
		protected double ObjectGetValueByTime(long chart, string name, long time, int line = 0)
		{
			return CizgiDegeri(Al(name), time);
		}

		/// <summary>Eski (mql4) biçim: pencere ve en çok üç nokta.</summary>
		protected bool ObjectCreate(string name, int type, int window, long t1, double p1, long t2 = 0, double p2 = 0, long t3 = 0, double p3 = 0)
		{
			// The mql4 form always passes three points, so omitted points are stored as time 0 and
			// price 0.
			return Olustur(name, type, window, new[] { t1, t2, t3 }, new[] { p1, p2, p3 });
		}
		protected bool ObjectDelete(string name) { return Sil(name); }
		protected int ObjectsDeleteAll() { return SilHepsi_(n => true); }
		/// <summary>Eski biçim: mql4'te (pencere, tür); aksi halde yalnız ikinci değer pencere olarak kullanılır.</summary>
		protected int ObjectsDeleteAll(int a, int b)
		{
			// In mql4 the arguments are (window, type). Otherwise only the second argument is
			// used, as a window, and objects of any type are deleted.
			return NesneDili == 4
				? SilHepsi_(n => (a < 0 || n.Pencere == a) && (b < 0 || n.Tur == b))
				: SilHepsi_(n => b < 0 || n.Pencere == b);
		}
		protected int ObjectFind(string name) { return ObjectFind(0, name); }
		protected int ObjectsTotal() { return _TumNesneler().Count(); }
		protected string ObjectName(int pos) { return ObjectName(0, pos, -1, -1); }
		protected int ObjectType(string name) { var n = Bul_(name); return n != null ? n.Tur : -1; }
		protected bool ObjectMove(string name, int point, long time, double price) { return Tasi(name, point, time, price); }
		protected bool ObjectSet(string name, int prop, double value)
		{
			// Properties 0 to 5 alternate time and price: an even id writes `T[id/2]` and an odd
			// id writes `P[id/2]`. `OBJPROP_PRICE2` (3) therefore sets `P[1]`.
			if (prop >= 0 && prop <= 5)
			{
				var n = Al(name);
				if (n == null) return false;
				if (prop % 2 == 0) n.T[prop / 2] = (long)value; else n.P[prop / 2] = value;
				Degisti_(n);
				return true;
			}
			if (prop == OBJPROP_ANGLE || prop == OBJPROP_SCALE || prop == OBJPROP_DEVIATION)
				return YazD(name, prop, 0, value);
			// Ids 210 to 241 address level values 0 to 31 of `OBJPROP_LEVELVALUE`, and
			// `OBJPROP_FIBOLEVELS` maps to `OBJPROP_LEVELS`.
			if (prop >= OBJPROP_FIRSTLEVEL && prop < OBJPROP_FIRSTLEVEL + 32)
				return YazD(name, OBJPROP_LEVELVALUE, prop - OBJPROP_FIRSTLEVEL, value);
			if (prop == OBJPROP_FIBOLEVELS) return Yaz(name, OBJPROP_LEVELS, 0, (long)value);
			// Every other property is truncated toward zero and stored as an integer.
			return Yaz(name, prop, 0, (long)value);
		}
		protected bool ObjectSet(string name, int prop, bool value) { return ObjectSet(name, prop, value ? 1.0 : 0.0); }
		protected double ObjectGet(string name, int prop)
		{
			var n = Al(name);
			if (n == null) return 0;
			// Mirrors `ObjectSet`, returning doubles for times and integer properties.
			if (prop >= 0 && prop <= 5) return prop % 2 == 0 ? n.T[prop / 2] : n.P[prop / 2];
			if (prop == OBJPROP_ANGLE || prop == OBJPROP_SCALE || prop == OBJPROP_DEVIATION)
				return n.Dbl(prop, 0, 0);
			if (prop >= OBJPROP_FIRSTLEVEL && prop < OBJPROP_FIRSTLEVEL + 32)
				return n.Dbl(OBJPROP_LEVELVALUE, prop - OBJPROP_FIRSTLEVEL, 0);
			if (prop == OBJPROP_FIBOLEVELS) return n.Int(OBJPROP_LEVELS, 0);
			return OkuI(name, prop, 0);
		}
		/// <summary>
		/// Font size 0, a null or empty font and color -2 mean "leave unchanged". The text is
		/// always set, with null stored as "".
		/// </summary>
		protected bool ObjectSetText(string name, string text, int font_size = 0, string font = null, int color = -2)
		{
			var n = Al(name);
			if (n == null) return false;
			n.S[PNesne.Anahtar(OBJPROP_TEXT, 0)] = text ?? "";
			if (font_size > 0) n.I[PNesne.Anahtar(OBJPROP_FONTSIZE, 0)] = font_size;
			if (!string.IsNullOrEmpty(font)) n.S[PNesne.Anahtar(OBJPROP_FONT, 0)] = font;
			if (color != -2) n.I[PNesne.Anahtar(OBJPROP_COLOR, 0)] = color;
			Degisti_(n);
			return true;
		}
		protected string ObjectDescription(string name)
		{
			var n = Bul_(name); return n != null ? n.Str(OBJPROP_TEXT, "") : "";
		}
		protected bool ObjectSetFiboDescription(string name, int index, string text)
		{
			return YazS(name, OBJPROP_LEVELTEXT, index, text);
		}
		protected string ObjectGetFiboDescription(string name, int index)
		{
			var n = Bul_(name); return n != null ? n.Str(OBJPROP_LEVELTEXT, index, "") : "";
		}
		protected double ObjectGetValueByShift(string name, int shift)
		{
			var bar = ActiveHost.Bars;
			int i = bar.Length - 1 - shift;
			// The shift is turned into that bar's time and the line is evaluated there; a shift
			// outside the bars gives 0.
			return i >= 0 && i < bar.Length ? CizgiDegeri(Bul_(name), Saniye(bar[i].Time)) : 0;
		}

		// ---------------- Program dışından gelen nesne işlemleri ----------------
		internal bool _NesneOlustur(string ad, int tur, int pencere, long t, double p)
		{
			// Calls coming from outside the program replace an existing object of the same name,
			// whatever its type, so they never hit the already-exists error.
			if (Bul_(ad) != null) Sil(ad);
			return Olustur(ad, tur, pencere, new[] { t }, new[] { p });
		}
		internal void _NesneTam(string ad, int prop, long v) { Yaz(ad, prop, 0, v); }
		internal void _NesneMetin(string ad, int prop, string v) { YazS(ad, prop, 0, v); }
		internal void _NesneSil(string ad) { Sil(ad); }

		// ---------------- İç yardımcılar ----------------

		private PNesne Al(string ad)
		{
			var n = _Nesneler.Bul(ad) ?? _KullaniciBul(ad);
			// Unlike `Bul_`, this lookup records `ERR_OBJECT_DOES_NOT_EXIST`, so only the
			// functions using it update the last error.
			if (n == null) _sonHata = ERR_OBJECT_DOES_NOT_EXIST;
			return n;
		}

		private PNesne Bul_(string ad) { return _Nesneler.Bul(ad) ?? _KullaniciBul(ad); }

		private void Degisti_(PNesne n)
		{
			if (n.Kullanici) _KullaniciYazildi(n); else _Nesneler.Degisti();
		}

		/// <summary>
		/// Shared by every instance; only its last two digits go into an inner chart's id.
		/// </summary>
		private static int icGrafikSayac;

		private bool Olustur(string ad, int tur, int pencere, long[] t, double[] p)
		{
			// Types must lie between `OBJ_VLINE` (0) and `OBJ_CHART` (43), and the name must not
			// be empty.
			if (string.IsNullOrEmpty(ad) || tur < OBJ_VLINE || tur > OBJ_CHART) { _sonHata = ERR_UNKNOWN_OBJECT_TYPE; return false; }
			var mevcut = Bul_(ad);
			if (mevcut != null)
			{
				// An existing name fails with error 4200 in mql4 or when the type differs. For a
				// same-type object in mql5 the call succeeds and only moves its points.
				if (NesneDili == 4 || mevcut.Tur != tur) { _sonHata = ERR_OBJECT_ALREADY_EXISTS; return false; }
				for (int i = 0; i < t.Length && i < 5; i++) { mevcut.T[i] = t[i]; mevcut.P[i] = p[i]; }
				Degisti_(mevcut);
				return true;
			}
			// A negative window is stored as 0. The creation time is kept in epoch seconds for
			// `OBJPROP_CREATETIME`.
			var n = new PNesne { Ad = ad, Tur = tur, Pencere = Math.Max(0, pencere), Dil = NesneDili, Olusturma = Saniye(DateTime.UtcNow) };
			if (tur == OBJ_CHART)
				n.I[PNesne.Anahtar(OBJPROP_CHART_ID, 0)] = 130000000000L + DateTime.UtcNow.Ticks / 10000 % 100000000L * 100 + (++icGrafikSayac) % 100;
			// At most five points are copied, even if more are passed.
			for (int i = 0; i < t.Length && i < 5; i++) { n.T[i] = t[i]; n.P[i] = p[i]; }
			_Nesneler.Ekle(n);
			return true;
		}

		private bool Sil(string ad)
		{
			// Program objects are removed before user objects; a name found in neither sets the
			// error code.
			if (_Nesneler.Sil(ad)) return true;
			var k = _KullaniciBul(ad);
			if (k != null) { _KullaniciSilindi(k); return true; }
			_sonHata = ERR_OBJECT_DOES_NOT_EXIST; return false;
		}

		private int SilHepsi_(Func<PNesne, bool> f)
		{
			int sayi = _Nesneler.SilHepsi(f);
			// Matching user objects are collected into a list first, because each deletion swaps
			// in a new `_Grafik.Kullanici` array.
			foreach (var k in _Grafik.Kullanici.Where(f).ToList()) { _KullaniciSilindi(k); sayi++; }
			return sayi;
		}

		private bool Tasi(string ad, int nokta, long t, double p)
		{
			var n = Al(ad);
			// Valid point indexes are 0 to 4. A bad index returns false without setting an error
			// code.
			if (n == null || nokta < 0 || nokta > 4) return false;
			n.T[nokta] = t; n.P[nokta] = p;
			Degisti_(n);
			return true;
		}

		private bool Yaz(string ad, int prop, int mod, long v)
		{
			var n = Al(ad);
			if (n == null) return false;
			// Even ids 0, 2 and 4 set point times directly, and `OBJPROP_TIME` uses the modifier
			// as the point index.
			if (prop >= 0 && prop <= 5 && prop % 2 == 0) n.T[prop / 2] = v;
			else if (prop == OBJPROP_TIME) { if (mod >= 0 && mod < 5) n.T[mod] = v; }
			else if (prop == OBJPROP_TYPE || prop == OBJPROP_NAME || prop == OBJPROP_CREATETIME) return false;
			else n.I[PNesne.Anahtar(prop, mod)] = v;
			Degisti_(n);
			return true;
		}

		private bool YazD(string ad, int prop, int mod, double v)
		{
			var n = Al(ad);
			if (n == null) return false;
			// Odd ids 1, 3 and 5 set point prices, and `OBJPROP_PRICE` uses the modifier as the
			// point index. Everything else goes to the double map under (property, modifier).
			if (prop >= 0 && prop <= 5 && prop % 2 == 1) n.P[prop / 2] = v;
			else if (prop == OBJPROP_PRICE) { if (mod >= 0 && mod < 5) n.P[mod] = v; }
			else n.D[PNesne.Anahtar(prop, mod)] = v;
			Degisti_(n);
			return true;
		}

		private bool YazS(string ad, int prop, int mod, string v)
		{
			var n = Al(ad);
			if (n == null) return false;
			// Strings are keyed by (property, modifier) like the other maps, with null stored as
			// "".
			n.S[PNesne.Anahtar(prop, mod)] = v ?? "";
			Degisti_(n);
			return true;
		}

		private long OkuI(string ad, int prop, int mod)
		{
			var n = Al(ad);
			if (n == null) return 0;
			// Type, creation time and point times come from fields; all other ids come from the
			// integer map.
			if (prop == OBJPROP_TYPE) return n.Tur;
			if (prop == OBJPROP_CREATETIME) return n.Olusturma;
			if (prop == OBJPROP_TIME)
				return mod >= 0 && mod < 5 ? n.T[mod] : 0;
			if (prop >= 0 && prop <= 5 && prop % 2 == 0) return n.T[prop / 2];
			// Defaults for unset properties: size 10, width 1, color 255 (`clrRed`), selectable 1,
			// and the ray flag on for trend lines. The timeframe mask defaults to 511 (2^9 - 1) in
			// mql4 and to 2097151 (2^21 - 1) otherwise.
			return n.Int(prop, mod, prop == OBJPROP_FONTSIZE ? 10
				: prop == OBJPROP_WIDTH ? 1
				: prop == OBJPROP_COLOR ? 255
				: prop == OBJPROP_TIMEFRAMES ? (NesneDili == 4 ? 511 : 2097151)
				: prop == OBJPROP_SELECTABLE ? 1
				: prop == OBJPROP_RAY && (n.Tur == OBJ_TREND || n.Tur == OBJ_TRENDBYANGLE) ? 1 : 0);
		}

		private double OkuD(string ad, int prop, int mod)
		{
			var n = Al(ad);
			if (n == null) return 0;
			if (prop == OBJPROP_PRICE)
				return mod >= 0 && mod < 5 ? n.P[mod] : 0;
			if (prop >= 0 && prop <= 5 && prop % 2 == 1) return n.P[prop / 2];
			// Only `OBJPROP_SCALE` defaults to 1; every other unset double reads as 0.
			return n.Dbl(prop, mod, prop == OBJPROP_SCALE ? 1 : 0);
		}

		private static double CizgiDegeri(PNesne n, long t)
		{
			if (n == null) return 0;
			// A horizontal line, or two points at the same time, gives the first price.
			if (n.Tur == OBJ_HLINE || n.T[1] == n.T[0]) return n.P[0];
			// Linear in time through the first two points. With (1000, 1.0) and (2000, 2.0), t =
			// 1250 gives 1.25; times outside the two points extrapolate.
			return n.P[0] + (n.P[1] - n.P[0]) * (t - n.T[0]) / ((double)(n.T[1] - n.T[0]));
		}
	}
}
