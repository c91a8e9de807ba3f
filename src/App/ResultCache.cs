/*
 * Compiles indicator script files from the cache directory and runs them in a sandboxed engine
 * obtained from SandboxHost, caching one result per GostergeAyar object. RunIndicator builds a
 * source key (file, compiled output, failure count, symbol, inputs, price) and a tail key from the
 * candles. It returns the stored result when neither key changed, sends only the newest candles
 * when the earlier ones are unchanged, and otherwise runs over the whole series. When the engine
 * reports a missing dependency, FindBestMatch locates the file, it is compiled, and the run
 * repeats up to six times. A marker file naming the indicator is written before each full run and
 * removed after, so a marker found at the next start blocks that file until RecordFailure clears
 * it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Charting;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;
using Resources;

namespace App
{
	public static partial class ResultCache
	{
		/// <summary>
		/// Raised only through NotifyLog with three strings; subscribers are added and removed with
		/// AddLogHandler and RemoveLogHandler.
		/// </summary>
		private static event Action<string, string, string> logRaised;

		/// <summary>
		/// Ties a CacheEntry to each settings object by reference identity without keeping the
		/// settings object alive; once it is collected, its entry is dropped too.
		/// </summary>
		private static readonly ConditionalWeakTable<GostergeAyar, ResultCache.CacheEntry> arkadaYollar = new ConditionalWeakTable<GostergeAyar, ResultCache.CacheEntry>();

		/// <summary>
		/// Incremented atomically to give every new CacheEntry a distinct Id, which is the instance
		/// id passed to the engine's Hesapla, GostergeOlay and Birak.
		/// </summary>
		private static int arkadaAgi;

		/// <summary>
		/// Per-file counter, case-insensitive, raised by RecordFailure; its value is part of
		/// RunIndicator's source key, so any increment invalidates that file's cached results.
		/// </summary>
		private static readonly Dictionary<string, int> onculer = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Set by the first TekTekBakilanDosyayi call so the marker file is read at most once per
		/// process.
		/// </summary>
		private static bool bakisHazir;

		/// <summary>
		/// Files named by a leftover marker; RunIndicator refuses them until RecordFailure removes
		/// them. The set is also the lock that guards bakisHazir.
		/// </summary>
		private static readonly HashSet<string> bakilanDosyalar = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Installs this class's methods as the hooks used for custom indicator providers, catalog
		/// entries and short names; this runs before any static member of the class is first used.
		/// </summary>
		static ResultCache()
		{
			OzelKopru.Saglayici = ResultCache.CreateProvider;
			IndicatorCatalog.CustomFactory = ResultCache.CreateInfo;
			IndicatorCatalog.CustomNameFactory = ResultCache.GetShortName;
		}

		public static string GetCacheDirectory()
		{
			return Path.Combine(TAyar.Klasor, StringTable.GetString441());
		}

		public static void AddLogHandler(Action<string, string, string> handler)
		{
			ResultCache.logRaised += handler;
		}

		public static void RemoveLogHandler(Action<string, string, string> handler)
		{
			ResultCache.logRaised -= handler;
		}

		/// <summary>
		/// Exceptions from handlers are swallowed so logging never breaks the caller, though a
		/// throwing handler stops the handlers after it in the invocation list.
		/// </summary>
		internal static void NotifyLog(string kod, string tf, string surumEt)
		{
			// Copying the delegate first keeps an unsubscribe between the null check and the call
			// from causing a null invocation.
			Action<string, string, string> action = ResultCache.logRaised;
			if (action == null)
			{
				return;
			}
			try
			{
				action(kod, tf, surumEt);
			}
			catch
			{
			}
		}

		public static void ReloadPending()
		{
			ResultCache.TekTekBakilanDosyayi();
		}

		private static string BakisDosyasi()
		{
			return Path.Combine(TAyar.Klasor, StringTable.GetString3042());
		}

		/// <summary>
		/// The check-and-set under the lock lets only the first caller read the marker; later and
		/// concurrent callers return at once.
		/// </summary>
		private static void TekTekBakilanDosyayi()
		{
			lock (ResultCache.bakilanDosyalar)
			{
				if (ResultCache.bakisHazir)
				{
					return;
				}
				ResultCache.bakisHazir = true;
			}
			try
			{
				string yol = ResultCache.BakisDosyasi();
				if (File.Exists(yol))
				{
					string ad = File.ReadAllText(yol).Trim();
					// The marker is deleted right after reading, so the block lasts only for this
					// process unless a later full run rewrites the marker and the process ends
					// before clearing it.
					File.Delete(yol);
					if (ad.Length > 0)
					{
						lock (ResultCache.bakilanDosyalar)
						{
							ResultCache.bakilanDosyalar.Add(ad);
						}
						ResultCache.NotifyLog(Path.GetFileNameWithoutExtension(ad), Translations.Translate(StringTable.GetString3043()), StringTable.GetString320());
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Passing null deletes the marker, and any other name overwrites it. All I/O errors are
		/// ignored, so a failed write only means a crash goes unrecorded.
		/// </summary>
		private static void BakisDosyasiniYaz(string ad)
		{
			try
			{
				if (ad == null)
				{
					File.Delete(ResultCache.BakisDosyasi());
				}
				else
				{
					Directory.CreateDirectory(TAyar.Klasor);
					File.WriteAllText(ResultCache.BakisDosyasi(), ad);
				}
			}
			catch
			{
			}
		}

		public static bool IsKeyActive(string ad)
		{
			lock (ResultCache.bakilanDosyalar)
			{
				// A null name is replaced by the same fallback string that RecordFailure removes.
				return ResultCache.bakilanDosyalar.Contains(ad ?? StringTable.GetString18());
			}
		}

		public static string[] GetCachedFiles()
		{
			// Program files whose names begin with the excluded prefix are left out of every
			// lookup, including FindBestMatch.
			return ExpertCompiler.ListProgramFiles(ResultCache.GetCacheDirectory())
				.Where((string g) => !g.StartsWith(StringTable.GetString3055(), StringComparison.OrdinalIgnoreCase))
				.ToArray<string>();
		}

		/// <summary>
		/// Returns the compiled output path or null. When compilation succeeds and cozumle is set,
		/// RecordFailure unblocks the file, clears the engine's resolutions and bumps the counter,
		/// so cached results for it are recomputed.
		/// </summary>
		public static string LoadScript(string ad, List<string> sessiz, bool cozumle)
		{
			string dosyaYol = ExpertCompiler.CompileIndicatorDll(ad, sessiz, cozumle);
			if (dosyaYol != null && cozumle)
			{
				ResultCache.RecordFailure(ad);
			}
			return dosyaYol;
		}

		private static void FlushLogs(KumMotor motor)
		{
			try
			{
				// Each engine record is forwarded as its first three strings; an error while
				// reading the records stops forwarding silently.
				foreach (string[] kayit in motor.Gunlukler())
				{
					ResultCache.NotifyLog(kayit[0], kayit[1], kayit[2]);
				}
			}
			catch
			{
			}
		}

		private static bool ResolveDependency(KumMotor motor, string anahtar)
		{
			if (string.IsNullOrEmpty(anahtar))
			{
				return false;
			}
			// The key is split at its last bar: "a|b|c" gives plugin "a|b" and folder "c". Without
			// a bar the whole key is the plugin; an empty folder becomes null so no folder is
			// preferred.
			int ayrac = anahtar.LastIndexOf('|');
			string plugin = (ayrac >= 0) ? anahtar.Substring(0, ayrac) : anahtar;
			string kutuphaneKlasoru = (ayrac >= 0) ? anahtar.Substring(ayrac + 1) : StringTable.GetString18();
			string yol = ResultCache.FindBestMatch(plugin, (kutuphaneKlasoru.Length > 0) ? kutuphaneKlasoru : null);
			string iceriyenYol = null;
			if (yol != null)
			{
				List<string> sessizKonusma = new List<string>();
				iceriyenYol = ExpertCompiler.CompileIndicatorDll(yol, sessizKonusma, false);
				if (iceriyenYol == null)
				{
					// Only compile lines containing the marker string are logged, at most ten.
					foreach (string s in sessizKonusma.Where((string x) => x.Contains(StringTable.GetString1400())).Take(10))
					{
						ResultCache.NotifyLog(Translations.Translate(StringTable.GetString915()), s, StringTable.GetString320());
					}
				}
			}
			try
			{
				// Cozum is called even when no file was found or compilation failed, with fallback
				// strings, so the engine always gets an answer; false comes back only when Cozum
				// throws.
				motor.Cozum(anahtar, yol ?? StringTable.GetString18(), iceriyenYol ?? StringTable.GetString18());
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the dependency key when the error starts with the marker prefix, dropping the
		/// first five characters; null results, results without an error, and other errors give
		/// null.
		/// </summary>
		private static string Gunluk(OzelSonuc s)
		{
			if (s == null || s.Hata == null || !s.Hata.StartsWith(StringTable.GetString3044()))
			{
				return null;
			}
			return s.Hata.Substring(5);
		}

		/// <summary>
		/// Besides counting, this clears the engine's resolved dependencies when sandboxed and
		/// lifts any marker block on the file.
		/// </summary>
		public static void RecordFailure(string plugin)
		{
			if (SandboxHost.IsSandboxed())
			{
				try
				{
					SandboxHost.GetOrCreateMotor().CozumleriTemizle();
				}
				catch
				{
				}
			}
			lock (ResultCache.bakilanDosyalar)
			{
				ResultCache.bakilanDosyalar.Remove(plugin ?? StringTable.GetString18());
			}
			int eski;
			lock (ResultCache.onculer)
			{
				ResultCache.onculer.TryGetValue(plugin, out eski);
				ResultCache.onculer[plugin] = eski + 1;
			}
		}

		public static int GetFailureCount(string plugin)
		{
			lock (ResultCache.onculer)
			{
				int v;
				// Files never recorded report zero.
				return ResultCache.onculer.TryGetValue(plugin ?? StringTable.GetString18(), out v) ? v : 0;
			}
		}

		public static OzelSonuc RunIndicator(GostergeAyar ay, IList<Candle> ozeti, SembolAnlik sembol, GrafikAnlik grafik = null)
		{
			// Returns an error result without creating a cache entry.
			if (ay == null || string.IsNullOrEmpty(ay.Dosya))
			{
				return new OzelSonuc
				{
					Hata = Translations.Translate(StringTable.GetString3047()),
					Ad = StringTable.GetString925(),
					KisaAd = StringTable.GetString925()
				};
			}
			ResultCache.TekTekBakilanDosyayi();
			// The first call for a settings object creates its entry with a fresh Id; later calls
			// reuse it.
			ResultCache.CacheEntry kayit = ResultCache.arkadaYollar.GetValue(ay, (GostergeAyar k) => new ResultCache.CacheEntry
			{
				Id = Interlocked.Increment(ref ResultCache.arkadaAgi)
			});
			string kisaAd = Path.GetFileNameWithoutExtension(ay.Dosya);
			// Stores the error as the cached result while keeping the previous AltPencere flag, so
			// the indicator keeps its sub-window placement.
			Func<string, OzelSonuc> reddet = delegate(string m)
			{
				kayit.cachedResult = new OzelSonuc
				{
					Hata = m,
					Ad = kisaAd,
					KisaAd = kisaAd,
					AltPencere = (kayit.cachedResult != null && kayit.cachedResult.AltPencere)
				};
				return kayit.cachedResult;
			};
			if (!File.Exists(Path.Combine(ResultCache.GetCacheDirectory(), ay.Dosya)))
			{
				return reddet(Translations.Translate(StringTable.GetString3047()) + StringTable.GetString3048() + ay.Dosya);
			}
			if (ResultCache.IsKeyActive(ay.Dosya))
			{
				return reddet(Translations.Translate(StringTable.GetString3043()));
			}
			List<string> sessizKonusma = new List<string>();
			string dusum = ExpertCompiler.CompileIndicatorDll(ay.Dosya, sessizKonusma, false);
			if (dusum == null)
			{
				// Picks the first line containing the marker string, else the first line, else a
				// translated fallback.
				string koksuz = sessizKonusma.FirstOrDefault((string s) => s.Contains(StringTable.GetString1400())) ?? sessizKonusma.FirstOrDefault<string>() ?? Translations.Translate(StringTable.GetString424());
				// Logs the compiler lines (at most twenty) only when the message differs from the
				// one last reported, so repeated calls with the same error do not flood the log.
				if (kayit.outputKey != koksuz)
				{
					kayit.outputKey = koksuz;
					foreach (string s in sessizKonusma.Take(20))
					{
						ResultCache.NotifyLog(Translations.Translate(StringTable.GetString915()), s, s.Contains(StringTable.GetString916()) ? StringTable.GetString409() : StringTable.GetString320());
					}
				}
				return reddet(koksuz);
			}
			int sayi = ozeti.Count;
			// Inputs are sorted by key so dictionary order cannot change the source key.
			string girdiMetni = (ay.Girdiler != null) ? string.Join(StringTable.GetString798(), (from p in ay.Girdiler
			orderby p.Key
			select p.Key + StringTable.GetString1435() + p.Value).ToArray<string>()) : StringTable.GetString18();
			string anahtar = string.Concat(new object[]
			{
				ay.Dosya,
				StringTable.GetString609(),
				dusum,
				StringTable.GetString609(),
				ResultCache.GetFailureCount(ay.Dosya),
				StringTable.GetString609(),
				(sembol != null) ? (sembol.Kod + StringTable.GetString609() + sembol.Tf) : StringTable.GetString18(),
				StringTable.GetString609(),
				girdiMetni,
				StringTable.GetString609(),
				ay.Fiyat
			});
			string son;
			if (sayi != 0)
			{
				// The tail key changes when the bar count, the first or last timestamp, or the
				// last bar's close, high, low or volume changes, which catches updates to a
				// forming bar.
				string bicim = StringTable.GetString1155();
				son = string.Concat(new object[]
				{
					sayi,
					StringTable.GetString609(),
					ozeti[0].Ts,
					StringTable.GetString609(),
					ozeti[sayi - 1].Ts,
					StringTable.GetString609(),
					ozeti[sayi - 1].C.ToString(bicim),
					StringTable.GetString609(),
					ozeti[sayi - 1].H.ToString(bicim),
					StringTable.GetString609(),
					ozeti[sayi - 1].L.ToString(bicim),
					StringTable.GetString609(),
					ozeti[sayi - 1].V
				});
			}
			else
			{
				son = StringTable.GetString592();
			}
			// Both keys unchanged and a result present: the engine is not called.
			if (anahtar == kayit.sourceKey && son == kayit.lastKey && kayit.cachedResult != null)
			{
				return kayit.cachedResult;
			}
			// A new source key clears the failed flag and cached count, which forces a full run
			// below.
			if (anahtar != kayit.sourceKey)
			{
				kayit.sourceKey = anahtar;
				kayit.failed = false;
				kayit.cachedCount = 0;
			}
			kayit.lastKey = son;
			// A failed entry keeps returning its stored error until the source key changes.
			if (kayit.failed)
			{
				return kayit.cachedResult;
			}
			// The order of tests matters: cachedCount zero and a shrunk series are ruled out
			// before indexing ozeti[cachedCount - 1]. Example: 100 cached bars, same first and
			// 100th timestamps, now 101 bars gives baslangic 99 and a two-candle slice,
			// recomputing the old last bar plus the new one.
			bool ilkGelis = kayit.cachedCount == 0 || sayi < kayit.cachedCount || sayi == 0 || ozeti[0].Ts != kayit.firstTimestamp || ozeti[kayit.cachedCount - 1].Ts != kayit.lastTimestamp;
			int baslangic = ilkGelis ? 0 : (kayit.cachedCount - 1);
			Candle[] dilim = new Candle[sayi - baslangic];
			for (int j = baslangic; j < sayi; j++)
			{
				dilim[j - baslangic] = ozeti[j];
			}
			if (ilkGelis)
			{
				// The marker is written only for full runs, which are the ones given the longer
				// time limit.
				ResultCache.BakisDosyasiniYaz(ay.Dosya);
			}
			KumMotor motor;
			try
			{
				motor = SandboxHost.GetOrCreateMotor();
			}
			catch (Exception e)
			{
				// The marker is cleared here because no run will follow to clear it.
				if (ilkGelis)
				{
					ResultCache.BakisDosyasiniYaz(null);
				}
				return reddet(Translations.Translate(StringTable.GetString3049()) + StringTable.GetString401() + SandboxHost.DescribeException(e));
			}
			int motorId = kayit.Id;
			Dictionary<string, string> girdiler = ay.Girdiler;
			string fiyat = ay.Fiyat;
			string yerelHata;
			// Alinmazken gets a limit of 10000 for full runs and 3000 for incremental ones; its
			// out string becomes the error text when the result is null.
			OzelSonuc r = ResultCache.Alinmazken<OzelSonuc>(() => motor.Hesapla(motorId, anahtar, dusum, kisaAd, girdiler, fiyat, sembol, dilim, baslangic, sayi, ilkGelis, grafik), ilkGelis ? 10000 : 3000, out yerelHata);
			// This specific error string makes the call rerun as a full run over every candle.
			if (r != null && r.Hata == StringTable.GetString3050())
			{
				Candle[] hepsi = new Candle[sayi];
				for (int a = 0; a < sayi; a++)
				{
					hepsi[a] = ozeti[a];
				}
				ResultCache.BakisDosyasiniYaz(ay.Dosya);
				ilkGelis = true;
				r = ResultCache.Alinmazken<OzelSonuc>(() => motor.Hesapla(motorId, anahtar, dusum, kisaAd, girdiler, fiyat, sembol, hepsi, 0, sayi, true, grafik), 10000, out yerelHata);
			}
			// Up to six rounds: each flushes logs, resolves the missing dependency and reruns over
			// all candles; if resolution fails, the result becomes an error naming the key.
			for (int onaratur = 0; onaratur < 6 && r != null; onaratur++)
			{
				string log = ResultCache.Gunluk(r);
				if (log == null)
				{
					break;
				}
				ResultCache.FlushLogs(motor);
				if (!ResultCache.ResolveDependency(motor, log))
				{
					r = new OzelSonuc
					{
						Hata = Translations.Translate(StringTable.GetString3051()) + StringTable.GetString401() + log,
						Ad = kisaAd,
						KisaAd = kisaAd
					};
					break;
				}
				Candle[] hepsi2 = new Candle[sayi];
				for (int b = 0; b < sayi; b++)
				{
					hepsi2[b] = ozeti[b];
				}
				ResultCache.BakisDosyasiniYaz(ay.Dosya);
				ilkGelis = true;
				r = ResultCache.Alinmazken<OzelSonuc>(() => motor.Hesapla(motorId, anahtar, dusum, kisaAd, girdiler, fiyat, sembol, hepsi2, 0, sayi, true, grafik), 10000, out yerelHata);
			}
			// A dependency still pending after six rounds is also turned into an error.
			if (ResultCache.Gunluk(r) != null)
			{
				r = new OzelSonuc
				{
					Hata = Translations.Translate(StringTable.GetString3051()) + StringTable.GetString401() + ResultCache.Gunluk(r),
					Ad = kisaAd,
					KisaAd = kisaAd
				};
			}
			ResultCache.FlushLogs(motor);
			// ilkGelis may have been set by a retry, so the marker is cleared whenever any full
			// run happened.
			if (ilkGelis)
			{
				ResultCache.BakisDosyasiniYaz(null);
			}
			// A null result marks the entry failed, logs, and releases the engine instance;
			// cachedCount zero ensures the next run starts over.
			if (r == null)
			{
				kayit.failed = true;
				ResultCache.NotifyLog(kisaAd, yerelHata ?? Translations.Translate(StringTable.GetString424()), StringTable.GetString320());
				try
				{
					motor.Birak(motorId);
				}
				catch
				{
				}
				kayit.cachedCount = 0;
				return reddet(yerelHata ?? StringTable.GetString925());
			}
			// When the engine reports the objects unchanged, the previous object list is carried
			// over.
			if (r.NesneAyni && kayit.cachedResult != null)
			{
				r.Nesneler = kayit.cachedResult.Nesneler;
			}
			kayit.cachedResult = r;
			// Count and boundary timestamps are the basis for the next call's incremental check.
			kayit.cachedCount = sayi;
			kayit.firstTimestamp = ((sayi > 0) ? ozeti[0].Ts : 0L);
			kayit.lastTimestamp = ((sayi > 0) ? ozeti[sayi - 1].Ts : 0L);
			return r;
		}

		/// <summary>
		/// Compiles the file and asks the engine for its definition with the given inputs, applying
		/// the same six-round dependency loop with a 5000 limit; no cache entry is read or written.
		/// A failed resolution ends the loop with the pending-dependency result as it is.
		/// </summary>
		public static KumTanim LoadDefinition(string dosyaYol, Dictionary<string, string> girdiler)
		{
			string kisaAd = Path.GetFileNameWithoutExtension(dosyaYol);
			List<string> sessizKonusma = new List<string>();
			string dusum = ExpertCompiler.CompileIndicatorDll(dosyaYol, sessizKonusma, false);
			if (dusum == null)
			{
				return new KumTanim
				{
					Meta = new OzelSonuc
					{
						Hata = (sessizKonusma.FirstOrDefault((string s) => s.Contains(StringTable.GetString1400())) ?? sessizKonusma.FirstOrDefault<string>() ?? Translations.Translate(StringTable.GetString424())),
						Ad = kisaAd,
						KisaAd = kisaAd
					}
				};
			}
			KumMotor motor;
			try
			{
				motor = SandboxHost.GetOrCreateMotor();
			}
			catch (Exception e)
			{
				return new KumTanim
				{
					Meta = new OzelSonuc
					{
						Hata = Translations.Translate(StringTable.GetString3049()) + StringTable.GetString401() + SandboxHost.DescribeException(e),
						Ad = kisaAd,
						KisaAd = kisaAd
					}
				};
			}
			string hata;
			KumTanim tanim = ResultCache.Alinmazken<KumTanim>(() => motor.Tanit(dusum, kisaAd, girdiler), 5000, out hata);
			for (int onaratur = 0; onaratur < 6; onaratur++)
			{
				if (tanim == null || ResultCache.Gunluk(tanim.Meta) == null)
				{
					break;
				}
				ResultCache.FlushLogs(motor);
				if (!ResultCache.ResolveDependency(motor, ResultCache.Gunluk(tanim.Meta)))
				{
					break;
				}
				tanim = ResultCache.Alinmazken<KumTanim>(() => motor.Tanit(dusum, kisaAd, girdiler), 5000, out hata);
			}
			ResultCache.FlushLogs(motor);
			// A null definition is replaced by one carrying the time-limit message from the last
			// attempt.
			return tanim ?? new KumTanim
			{
				Meta = new OzelSonuc
				{
					Hata = hata,
					Ad = kisaAd,
					KisaAd = kisaAd
				}
			};
		}

		/// <summary>
		/// Forwards an event to the engine instance of an indicator whose cached result succeeded;
		/// otherwise returns null without calling the engine.
		/// </summary>
		public static ProgramCikti RunProgram(GostergeAyar ay, int i, long ts, double deger, string Yorum, string renk, GrafikAnlik grafik)
		{
			ResultCache.CacheEntry ed;
			if (ay == null || !ResultCache.arkadaYollar.TryGetValue(ay, out ed) || ed.cachedResult == null || ed.cachedResult.Hata != null || ed.failed)
			{
				return null;
			}
			KumMotor Fkv;
			try
			{
				Fkv = SandboxHost.GetOrCreateMotor();
			}
			catch
			{
				return null;
			}
			int Fki = ed.Id;
			string fin;
			ProgramCikti cikti = ResultCache.Alinmazken<ProgramCikti>(() => Fkv.GostergeOlay(Fki, i, ts, deger, Yorum, renk, grafik), 3000, out fin);
			ResultCache.FlushLogs(Fkv);
			// A null output with a message marks the entry failed, releases the instance and
			// stores the message as the cached error while keeping name and AltPencere.
			if (cikti == null && fin != null)
			{
				ed.failed = true;
				ResultCache.NotifyLog(Path.GetFileNameWithoutExtension(ay.Dosya), fin, StringTable.GetString320());
				try
				{
					Fkv.Birak(Fki);
				}
				catch
				{
				}
				ed.cachedCount = 0;
				ed.cachedResult = new OzelSonuc
				{
					Hata = fin,
					Ad = ed.cachedResult.Ad,
					KisaAd = ed.cachedResult.KisaAd,
					AltPencere = ed.cachedResult.AltPencere
				};
				return null;
			}
			// An error reported by the engine marks the entry failed without releasing the
			// instance.
			if (cikti != null && cikti.Hata != null)
			{
				ed.cachedResult = new OzelSonuc
				{
					Hata = cikti.Hata,
					Ad = ed.cachedResult.Ad,
					KisaAd = ed.cachedResult.KisaAd,
					AltPencere = ed.cachedResult.AltPencere
				};
				ed.failed = true;
				return null;
			}
			// Changed objects replace the list in the cached result in place.
			if (cikti != null && cikti.Degisti)
			{
				ed.cachedResult.Nesneler = cikti.Nesneler;
			}
			return cikti;
		}

		public static OzelSonuc GetCachedResult(GostergeAyar ay)
		{
			ResultCache.CacheEntry ed;
			if (ay == null || !ResultCache.arkadaYollar.TryGetValue(ay, out ed))
			{
				return null;
			}
			// Null when the settings object has never been run.
			return ed.cachedResult;
		}

		public static void EvictEntry(GostergeAyar ay)
		{
			ResultCache.CacheEntry ed;
			if (ay == null || !ResultCache.arkadaYollar.TryGetValue(ay, out ed))
			{
				return;
			}
			// The entry is removed first; the engine instance is then released on a pool thread so
			// the caller does not wait, and only when sandboxed.
			ResultCache.arkadaYollar.Remove(ay);
			if (SandboxHost.IsSandboxed())
			{
				int ag = ed.Id;
				ThreadPool.QueueUserWorkItem(delegate(object o)
				{
					try
					{
						SandboxHost.GetOrCreateMotor().Birak(ag);
					}
					catch
					{
					}
				});
			}
		}

		/// <summary>
		/// Catalog info comes from the cached result when there is one, falling back to the file
		/// name, no labels and no bounds.
		/// </summary>
		private static IndicatorInfo CreateInfo(GostergeAyar ay)
		{
			OzelSonuc oz = ResultCache.GetCachedResult(ay);
			string kisaAd = (oz != null) ? oz.KisaAd : Path.GetFileNameWithoutExtension(ay.Dosya ?? StringTable.GetString925());
			return new IndicatorInfo(StringTable.GetString920(), kisaAd, StringTable.GetString924(), oz != null && oz.AltPencere, (oz != null) ? oz.Etiketler.ToArray<string>() : new string[0], (oz != null) ? oz.Min : null, (oz != null) ? oz.Max : null);
		}

		private static string GetShortName(GostergeAyar ay)
		{
			OzelSonuc oz = ResultCache.GetCachedResult(ay);
			if (oz == null || string.IsNullOrEmpty(oz.KisaAd))
			{
				// Falls back to the file name when no result or short name exists.
				return Path.GetFileNameWithoutExtension(ay.Dosya ?? StringTable.GetString925());
			}
			return oz.KisaAd;
		}

		public static string ResolveFileName(string plugin)
		{
			return ResultCache.FindBestMatch(plugin, null);
		}

		/// <summary>
		/// Slashes become backslashes and leading backslashes are removed; each known prefix is
		/// then stripped in turn when it matches.
		/// </summary>
		public static string FindBestMatch(string plugin, string kutuphaneKlasoru)
		{
			if (string.IsNullOrEmpty(plugin))
			{
				return null;
			}
			plugin = plugin.Replace('/', '\\').TrimStart(new char[]
			{
				'\\'
			});
			string[] onekiler = new string[]
			{
				StringTable.GetString420(),
				StringTable.GetString3052(),
				StringTable.GetString3053()
			};
			for (int i = 0; i < onekiler.Length; i++)
			{
				string on2 = onekiler[i];
				if (plugin.StartsWith(on2, StringComparison.OrdinalIgnoreCase))
				{
					plugin = plugin.Substring(on2.Length);
				}
			}
			// OrderBy is stable, so files ending with the preferred folder come first and list
			// order is otherwise kept.
			string[] adaylar = ResultCache.GetCachedFiles().OrderBy(delegate(string p)
			{
				if (kutuphaneKlasoru == null || !p.EndsWith(kutuphaneKlasoru, StringComparison.OrdinalIgnoreCase))
				{
					return 1;
				}
				return 0;
			}).ToArray<string>();
			// Matches are tried as the exact relative path, then the path without extension, then
			// the bare file name, the first hit winning.
			string yol = adaylar.FirstOrDefault((string p) => p.Equals(plugin, StringComparison.OrdinalIgnoreCase)) ?? adaylar.FirstOrDefault((string p) => Path.ChangeExtension(p, null).Equals(Path.ChangeExtension(plugin, null), StringComparison.OrdinalIgnoreCase));
			if (yol != null)
			{
				return yol;
			}
			string zarf = Path.GetFileNameWithoutExtension(plugin);
			return adaylar.FirstOrDefault((string p) => Path.GetFileNameWithoutExtension(p).Equals(zarf, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Resolves the plugin, preferring the folder that fits the active program kind, and
		/// compiles it. Returns null after logging when either step fails; otherwise a delegate
		/// that queries the engine on each call.
		/// </summary>
		private static Func<int, double[]> CreateProvider(IExpertHost host, string plugin, object[] argumanlar)
		{
			MqlBase ctx = MqlBase.Aktif;
			string disk = ResultCache.FindBestMatch(plugin, (ctx is Mql4Program) ? global::App.FileExtensions.Mql4 : ((ctx is Mql5Object) ? global::App.FileExtensions.Mql5 : null));
			if (disk == null)
			{
				host.Log(StringTable.GetString3054() + Translations.Translate(StringTable.GetString3051()) + StringTable.GetString401() + plugin, StringTable.GetString320());
				return null;
			}
			List<string> sessizKonusma = new List<string>();
			string dusum = ExpertCompiler.CompileIndicatorDll(disk, sessizKonusma, false);
			if (dusum == null)
			{
				foreach (string s in sessizKonusma.Where((string x) => x.Contains(StringTable.GetString1400())).Take(5))
				{
					host.Log(StringTable.GetString3054() + s, StringTable.GetString320());
				}
				return null;
			}
			// The argument key ties the compiled output, the host's hash code and the arguments
			// formatted with the invariant culture, so each host and argument set is kept apart.
			string argl = string.Concat(new object[]
			{
				dusum,
				StringTable.GetString609(),
				host.GetHashCode(),
				StringTable.GetString609(),
				string.Join(StringTable.GetString2769(), (from p in argumanlar
				select Convert.ToString(p, CultureInfo.InvariantCulture)).ToArray<string>())
			});
			string ad = Path.GetFileNameWithoutExtension(disk);
			KumMotor motor = SandboxHost.GetOrCreateMotor();
			return delegate(int tsh)
			{
				// The symbol and bars are read from the host on every call, so each query sees
				// current prices.
				SembolAnlik sembol = new SembolAnlik
				{
					Kod = host.Symbol,
					Ad = host.Symbol,
					Tf = host.Period,
					Fp = host.Digits,
					Bid = host.Bid,
					Ask = host.Ask,
					Cs = host.ContractSize,
					MinLot = host.MinVolume,
					MaxLot = host.MaxVolume
				};
				Bar[] barlar = host.Bars;
				// Up to six attempts; each missing dependency is resolved before the next, and any
				// unresolved one yields null.
				for (int b = 0; b < 6; b++)
				{
					double[] s = motor.Disaridan(argl, dusum, ad, argumanlar, sembol, barlar, tsh);
					ResultCache.FlushLogs(motor);
					if (s != null)
					{
						return s;
					}
					string log = motor.SonGerekenAl();
					if (log == null || !ResultCache.ResolveDependency(motor, log))
					{
						return null;
					}
				}
				return null;
			};
		}

		/// <summary>
		/// Per-settings state shared by RunIndicator, RunProgram, GetCachedResult and EvictEntry.
		/// </summary>
		private sealed class CacheEntry
		{
			/// <summary>
			/// Engine instance id, unique within the process.
			/// </summary>
			public int Id;

			/// <summary>
			/// Source key of the last run; a change resets the entry.
			/// </summary>
			public string sourceKey;

			/// <summary>
			/// Tail key of the last call, compared with the source key to skip the engine.
			/// </summary>
			public string lastKey;

			/// <summary>
			/// Candles covered by cachedResult; zero forces a full run.
			/// </summary>
			public int cachedCount;

			/// <summary>
			/// First candle timestamp at the last run; a mismatch means history changed and forces
			/// a full run.
			/// </summary>
			public long firstTimestamp;

			/// <summary>
			/// Timestamp of the last covered candle, checked the same way as firstTimestamp.
			/// </summary>
			public long lastTimestamp;

			public OzelSonuc cachedResult;

			/// <summary>
			/// Once set, RunIndicator returns the stored error and RunProgram returns null until
			/// the source key changes.
			/// </summary>
			public bool failed;

			/// <summary>
			/// Last compile message logged, used to avoid repeating it.
			/// </summary>
			public string outputKey;
		}
	}
}
