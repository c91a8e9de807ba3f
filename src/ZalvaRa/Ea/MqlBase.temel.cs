/*
 * Provides the MQL array, math, time, string and environment functions on top of `MqlArray<T>` and
 * the active host. Array functions accept null and return -1 or 0 for it, leave fixed-size arrays
 * (`Sabit`) at their length, and copy elements through `OgeKopya`. Times are whole seconds since
 * 1970, as used across the class, and `TimeCurrent` falls back to the clock until a tick arrives.
 */
using System;
using System.Globalization;
using System.Linq;

namespace ZalvaRa.Ea
{
	public abstract partial class MqlBase : ExpertBase
	{
		// ================= Diziler =================

		protected void ArraySetAsSeries<T>(MqlArray<T> a, bool s)
		{
			// A null array is ignored, so series mode can be set on arrays that are not yet
			// allocated.
			if (a != null) a.AsSeries = s;
		}

		protected bool ArrayGetAsSeries<T>(MqlArray<T> a) { return a != null && a.AsSeries; }

		protected bool ArrayIsSeries<T>(MqlArray<T> a) { return a != null && a.AsSeries; }

		protected int ArrayResize<T>(MqlArray<T> a, int n)
		{
			// Returns -1 for null. A fixed array keeps its size and reports its current length
			// instead of the size asked for.
			if (a == null) return -1;
			if (a.Sabit) return a.Length;
			a.Resize(n);
			return a.Length;
		}

		/// <summary>
		/// The reserve amount is not used.
		/// </summary>
		protected int ArrayResize<T>(MqlArray<T> a, int n, int yedek) { return ArrayResize(a, n); }

		protected int ArraySize<T>(MqlArray<T> a) { return a != null ? a.Length : 0; }

		/// <summary>
		/// Every dimension reports the total length.
		/// </summary>
		protected int ArrayRange<T>(MqlArray<T> a, int boyut) { return ArraySize(a); }

		protected void ArrayFree<T>(MqlArray<T> a)
		{
			if (a != null && !a.Sabit) a.Resize(0);
		}

		protected int ArrayInitialize(MqlArray<double> a, double v)
		{
			if (a == null) return 0;
			double[] ham = a.Ham();
			for (int i = 0; i < ham.Length; i++) ham[i] = v;
			return ham.Length;
		}

		protected int ArrayInitialize(MqlArray<int> a, int v)
		{
			if (a == null) return 0;
			// Drops the `TextOut` texts on this pixel array, so refilling a canvas also clears its
			// text.
			_DiziYaziTemizle(a);
			int[] ham = a.Ham();
			for (int i = 0; i < ham.Length; i++) ham[i] = v;
			return ham.Length;
		}

		protected int ArrayInitialize(MqlArray<long> a, long v)
		{
			if (a == null) return 0;
			long[] ham = a.Ham();
			for (int i = 0; i < ham.Length; i++) ham[i] = v;
			return ham.Length;
		}

		protected void ArrayFill<T>(MqlArray<T> a, int bas, int adet, T v)
		{
			if (a == null) return;
			// The range is not clamped here; out-of-range indexes are left to the indexer.
			for (int i = bas; i < bas + adet; i++) a[i] = v;
		}

		protected int ArrayMaximum(MqlArray<double> a, int bas = 0, int adet = int.MaxValue) { return UcIndeks(a, bas, adet, true); }

		protected int ArrayMinimum(MqlArray<double> a, int bas = 0, int adet = int.MaxValue) { return UcIndeks(a, bas, adet, false); }

		private static int UcIndeks(MqlArray<double> a, int bas, int adet, bool buyuk)
		{
			if (a == null || a.Length == 0) return -1;
			// The end is computed in long so the default count of `int.MaxValue` added to `bas`
			// cannot overflow. With length 10 and `bas` 3 it ends at 10.
			int son = (int)Math.Min((long)a.Length, (long)bas + adet);
			int en = -1;
			double deger = 0;
			for (int i = Math.Max(0, bas); i < son; i++)
			{
				double v = a[i];
				// The strict comparison keeps the first index when values tie. A negative `bas`
				// starts at 0.
				if (en < 0 || (buyuk ? v > deger : v < deger)) { en = i; deger = v; }
			}
			return en;
		}

		protected int ArrayCopy<T>(MqlArray<T> hedef, MqlArray<T> kaynak, int hedefBas = 0, int kaynakBas = 0, int adet = int.MaxValue)
		{
			if (hedef == null || kaynak == null) return 0;
			// The count is limited by what remains in the source after `kaynakBas`; nothing left
			// returns 0.
			int n = (int)Math.Min((long)adet, (long)kaynak.Length - kaynakBas);
			if (n <= 0) return 0;
			// A target that is not fixed grows to fit; a fixed target is written without growing.
			if (!hedef.Sabit && hedef.Length < hedefBas + n) hedef.Resize(hedefBas + n);
			for (int i = 0; i < n; i++) hedef[hedefBas + i] = MqlArray<T>.OgeKopya(kaynak[kaynakBas + i]);
			return n;
		}

		// ================= Matematik =================

		protected static int MathMax(int a, int b) { return Math.Max(a, b); }
		protected static int MathMin(int a, int b) { return Math.Min(a, b); }
		protected static long MathMax(long a, long b) { return Math.Max(a, b); }
		protected static long MathMin(long a, long b) { return Math.Min(a, b); }
		protected static int MathAbs(int x) { return Math.Abs(x); }
		protected static double fmax(double a, double b) { return Math.Max(a, b); }
		protected static double fmin(double a, double b) { return Math.Min(a, b); }
		protected static double fabs(double x) { return Math.Abs(x); }
		protected static bool MathIsValidNumber(double x) { return !double.IsNaN(x) && !double.IsInfinity(x); }
		protected static double MathArctan(double x) { return Math.Atan(x); }
		protected static double MathSin(double x) { return Math.Sin(x); }
		protected static double MathCos(double x) { return Math.Cos(x); }
		protected static double MathTan(double x) { return Math.Tan(x); }
		protected static double MathLog10(double x) { return Math.Log10(x); }
		protected static double MathArccos(double x) { return Math.Acos(x); }
		protected static double MathArcsin(double x) { return Math.Asin(x); }
		protected static double MathAbs(double x) { return Math.Abs(x); }
		protected static double MathMax(double a, double b) { return Math.Max(a, b); }
		protected static double MathMin(double a, double b) { return Math.Min(a, b); }
		/// <summary>
		/// Halves round away from zero, so 2.5 gives 3 and -2.5 gives -3.
		/// </summary>
		protected static double MathRound(double x) { return Math.Round(x, MidpointRounding.AwayFromZero); }
		protected static double MathFloor(double x) { return Math.Floor(x); }
		protected static double MathCeil(double x) { return Math.Ceiling(x); }
		protected static double MathSqrt(double x) { return Math.Sqrt(x); }
		protected static double MathPow(double a, double b) { return Math.Pow(a, b); }
		/// <summary>
		/// The result keeps the sign of a, so -7 % 3 gives -1.
		/// </summary>
		protected static double MathMod(double a, double b) { return a % b; }
		protected static double MathLog(double x) { return Math.Log(x); }
		protected static double MathExp(double x) { return Math.Exp(x); }

		/// <summary>
		/// One shared generator for all instances, accessed under a lock.
		/// </summary>
		private static readonly Random rnd = new Random();

		/// <summary>
		/// `System.Random` is not thread-safe, so every call locks the one shared instance. Results
		/// run from 0 to 32767.
		/// </summary>
		protected static int MathRand() { lock (rnd) { return rnd.Next(0, 32768); } }

		protected static double NormalizeDouble(double v, int digits)
		{
			// Digits are clamped to 0..15, the range `Math.Round` accepts, and halves round away
			// from zero.
			return Math.Round(v, Math.Max(0, Math.Min(15, digits)), MidpointRounding.AwayFromZero);
		}

		// ================= Zaman =================

		/// <summary>Son fiyat zamanı; henüz fiyat gelmediyse şimdiki zaman (saniye).</summary>
		protected long TimeCurrent()
		{
			DateTime t = ActiveHost.LastTick;
			// `DateTime.MinValue` means no tick has arrived yet, so the clock is used.
			return t > DateTime.MinValue ? Saniye(t) : Saniye(DateTime.UtcNow);
		}

		protected long TimeLocal()
		{
			return Saniye(DateTime.Now.ToUniversalTime());
		}

		/// <summary>Tarihi 1970'ten bu yana geçen saniyeye çevirir.</summary>
		protected static long Saniye(DateTime t)
		{
			// The epoch date has unspecified kind and is taken as UTC. `ToUniversalTime` converts
			// local and unspecified inputs, and fractional seconds are cut off.
			return (long)(t.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds;
		}

		/// <summary>1970'ten bu yana geçen saniyeyi tarihe çevirir.</summary>
		protected static DateTime Tarih(long s)
		{
			// Returns a DateTime with unspecified kind; callers treat it as UTC.
			return new DateTime(1970, 1, 1).AddSeconds(s);
		}

		// ================= Metin dönüşümleri =================

		protected static string StringConcatenate(params object[] a)
		{
			return string.Concat(a.Select(FormatValue));
		}

		protected static int StringLen(string s) { return s != null ? s.Length : 0; }

		protected static double StringToDouble(string s)
		{
			double v;
			// Parsed with the invariant culture, so "1.5" works whatever the machine's locale;
			// text that fails to parse gives 0.
			double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out v);
			return v;
		}

		protected static int StringToInteger(string s)
		{
			int v;
			// Text that fails to parse gives 0.
			int.TryParse(s, out v);
			return v;
		}

		protected static string DoubleToString(double v, int d)
		{
			// Fixed-point with d decimals, and a negative d is treated as 0: (2.345, 1) gives
			// "2.3".
			return v.ToString("F" + Math.Max(0, d), CultureInfo.InvariantCulture);
		}

		protected static string DoubleToStr(double v, int d) { return DoubleToString(v, d); }

		protected static string IntegerToString(long v)
		{
			return v.ToString(CultureInfo.InvariantCulture);
		}

		// ================= Ortam durumu =================

		protected bool IsTradeAllowed()
		{
			return ActiveHost.TradeAllowed;
		}

		/// <summary>
		/// Testing and optimization always report false, refreshing rates always succeeds, and
		/// `Sleep` returns at once without waiting.
		/// </summary>
		protected bool IsTesting() { return false; }

		protected bool IsOptimization() { return false; }

		protected bool RefreshRates() { return true; }

		protected void Sleep(int ms) { }
	}
}
