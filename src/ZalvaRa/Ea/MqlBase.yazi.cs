/*
 * Turns program output into text for the host. `FormatValue` gives doubles, booleans and other
 * values a culture-independent form, and `Print`, `Alert` and `Comment` join their arguments with
 * it. `PrintFormat` and `printf` rewrite printf placeholders into .NET `{n}` ones before
 * formatting.
 */
using System;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ZalvaRa.Ea
{
	partial class MqlBase : ExpertBase
	{
		// ================= Metin çıktısı ve günlük =================

		/// <summary>Değeri değişmez kültürle metne çevirir.</summary>
		internal static string FormatValue(object o)
		{
			// Up to eight decimals with trailing zeros dropped: 2.0 prints "2" and 1.50 prints
			// "1.5".
			if (o is double) return ((double)o).ToString("0.########", CultureInfo.InvariantCulture);
			if (o is bool) return (bool)o ? "true" : "false";
			return Convert.ToString(o, CultureInfo.InvariantCulture);
		}

		protected void Print(params object[] a)
		{
			ActiveHost.Log(string.Concat(a.Select(FormatValue)), "bilgi");
		}

		protected void PrintFormat(string f, params object[] a)
		{
			ActiveHost.Log(SafeFormat(f, a), "bilgi");
		}

		protected void printf(string f, params object[] a)
		{
			ActiveHost.Log(SafeFormat(f, a), "bilgi");
		}

		protected void Alert(params object[] a)
		{
			ActiveHost.Log(string.Concat(a.Select(FormatValue)), "uyari");
			// The sound is optional, and any failure while playing it is swallowed so it never
			// stops the alert.
			try { if (App.MessageDialogs.SoundAvailable) System.Media.SystemSounds.Exclamation.Play(); }
			catch { }
		}

		protected void Comment(params object[] a)
		{
			ActiveHost.SetComment(string.Concat(a.Select(FormatValue)));
		}

		/// <summary>printf biçimini uygular; biçim hatalıysa metni ve değerleri yan yana yazar.</summary>
		private static string SafeFormat(string f, object[] a)
		{
			try
			{
				return string.Format(CultureInfo.InvariantCulture, PrintfDuzelt(f), a);
			}
			catch
			{
				// When formatting throws, for example because there are fewer arguments than
				// placeholders, the raw format and the joined values are printed instead.
				return string.Concat(f, " ", string.Concat(a.Select(FormatValue)));
			}
		}

		/// <summary>printf yer tutucularını (%d, %s, ...) sıralı {n} yer tutucularına çevirir.</summary>
		private static string PrintfDuzelt(string f)
		{
			int sira = 0;
			var sb = new StringBuilder();
			for (int i = 0; i < f.Length; i++)
			{
				if (f[i] == '%' && i + 1 < f.Length)
				{
					// "%%" becomes a single literal %.
					if (f[i + 1] == '%') { sb.Append('%'); i++; continue; }
					int j = i + 1;
					while (j < f.Length && "diouxXeEfgGsc".IndexOf(f[j]) < 0) j++;
					if (j < f.Length)
					{
						sb.Append('{').Append(sira++).Append('}');
						i = j;
						continue;
					}
				}
				// Literal braces are doubled so `string.Format` does not read them as
				// placeholders. A % with no conversion letter after it is kept as text.
				if (f[i] == '{' || f[i] == '}') sb.Append(f[i]);
				sb.Append(f[i]);
			}
			return sb.ToString();
		}
	}
}
