using System;
using System.Collections.Generic;

namespace ZalvaRa.Ea
{
	/// <summary>
	/// Çekirdeğin mql4/mql5 ortak katmanı. Bir MQL betiğinin üstünde çalışacağı Host'u alır
	/// ve sembol/zaman/fiyat/işlem çağrılarını <c>IExpertHost</c> üzerinden döndürür.
	/// </summary>
	public abstract partial class MqlBase : ExpertBase
	{
		/// <summary>Etkin örnek (iş parçacığı başına).</summary>
		[ThreadStatic]
		internal static MqlBase Aktif;

		/// <summary>_LastError için tutulan hata değeri.</summary>
		protected int _sonHata;

		/// <summary>
		/// Binding also makes this instance the active one for the calling thread, so later calls
		/// on that thread route through its host.
		/// </summary>
		internal override void Bagla(IExpertHost h)
		{
			base.Bagla(h);
			// Aktif is per thread, so binding a second program on the same thread redirects
			// ActiveHost for every instance there.
			Aktif = this;
		}

		/// <summary>Bu örneğin kendi Host'u.</summary>
		internal IExpertHost HostIc { get { return Host; } }

		/// <summary>Çağrılara dönük Host. Etkin örneğin Host'u varsa o, yoksa bu örneğin Host'u kullanılır.</summary>
		protected IExpertHost ActiveHost
		{
			// Falls back to this instance's own Host when no instance is active on the thread or
			// the active one has no host yet.
			get { return (Aktif != null && Aktif.HostIc != null) ? Aktif.HostIc : Host; }
		}

		/// <summary>Son hatayı döndürüp hata değerini sıfırlar.</summary>
		public int GetLastError()
		{
			// Reading the error clears it, so a second call right after returns 0.
			int e = _sonHata;
			_sonHata = 0;
			return e;
		}

		/// <summary>Bir global değişkene değer atar; kayıt zamanı (saniye) döner.</summary>
		protected long GlobalVariableSet(string name, double value)
		{
			// The store returns milliseconds; integer division yields whole seconds, e.g.
			// 1700000000123 becomes 1700000000.
			return GlobalDegiskenler.Ayarla(name, value) / 1000;
		}

		/// <summary>Bir global değişkenin değerini okur.</summary>
		protected double GlobalVariableGet(string name)
		{
			double v;
			// On a missing name v keeps the value TryGet wrote to it and error 4501 is recorded;
			// the caller cannot tell a missing variable from a real value without checking the
			// error.
			if (!GlobalDegiskenler.TryGet(name, out v)) _sonHata = 4501;
			return v;
		}

		/// <summary>Okuyup başarıyı bool, değeri out ile verir.</summary>
		protected bool GlobalVariableGet(string name, out double value)
		{
			// Same failure code as the single-value overload, but here the bool also reports the
			// miss.
			bool ok = GlobalDegiskenler.TryGet(name, out value);
			if (!ok) _sonHata = 4501;
			return ok;
		}

		/// <summary>Bir global değişkenin var olup olmadığını söyler.</summary>
		protected bool GlobalVariableCheck(string name)
		{
			return GlobalDegiskenler.Var(name);
		}

		/// <summary>Bir global değişkenin son kayıt zamanı (saniye).</summary>
		protected long GlobalVariableTime(string name)
		{
			// Milliseconds to seconds, truncated like GlobalVariableSet.
			return GlobalDegiskenler.Zaman(name) / 1000;
		}

		/// <summary>Bir global değişkeni siler.</summary>
		protected bool GlobalVariableDel(string name)
		{
			return GlobalDegiskenler.Remove(name);
		}

		/// <summary>Tüm global değişkenleri siler (hepsini).</summary>
		protected int GlobalVariablesDeleteAll() { return GlobalDegiskenler.HepsiniSil(null); }

		/// <summary>Ön eki verilen global değişkenleri siler.</summary>
		protected int GlobalVariablesDeleteAll(string prefix) { return GlobalDegiskenler.HepsiniSil(prefix); }

		/// <summary>Ön ekli olanları siler; limit yok sayılır.</summary>
		protected int GlobalVariablesDeleteAll(string prefix, long limit) { return GlobalDegiskenler.HepsiniSil(prefix); }

		/// <summary>Global değişken sayısı.</summary>
		protected int GlobalVariablesTotal() { return GlobalDegiskenler.Toplam; }

		/// <summary>Sıradaki global değişkenin adı.</summary>
		protected string GlobalVariableName(int index) { return GlobalDegiskenler.Isim(index); }

		/// <summary>Geçici bir global değişken olup olmadığı.</summary>
		protected bool GlobalVariableTemp(string name) { return GlobalDegiskenler.Gecici(name); }

		/// <summary>Koşullu atama.</summary>
		protected bool GlobalVariableSetOnCondition(string name, double value, double check_value)
		{ return GlobalDegiskenler.KosulluAyarla(name, value, check_value); }

		/// <summary>Global değişkenleri diske yazar.</summary>
		protected void GlobalVariablesFlush() { GlobalDegiskenler.Diske(); }

		/// <summary>_LastError değişkeni: son işlemin hata kodu.</summary>
		public int _LastError { get { return _sonHata; } }

		/// <summary>_LastError değişkenini sıfırlar.</summary>
		protected void ResetLastError()
		{
			// Clears the error without reading it, unlike GetLastError.
			_sonHata = 0;
		}

		/// <summary>Programın durdurulup durdurulmadığı; bu çekirdekte hep false.</summary>
		protected bool IsStopped()
		{
			// Programs polling this in a loop never see a stop request from this layer.
			return false;
		}

		// ================= Program ömrü ve yaşamdöngüsü =================

		/// <summary>Üyelerin yıkım işlemlerini çalıştırır.</summary>
		public virtual void DisposeMembers()
		{
			// MqlStructure.UyeleriYik receives this instance; overrides that skip the base call
			// bypass it.
			MqlStructure.UyeleriYik(this);
		}

		/// <summary>Global düzeydeki nesnelerin yıkımı için; varsayılan olarak boş.</summary>
		public virtual void _GlobalYik() { }

		// ================= ÖMÜR KAPSAMI: kapsam kapanırken DisposeMembers =================

		/// <summary>İç içe açılan ömür kapsamları; her kapsamda kaydedilen nesneler kapanışta sondan başa yıkılır.</summary>
		[ThreadStatic] private static List<List<MqlBase>> kapsamlar;
		/// <summary>
		/// Each call pushes a fresh list onto the thread's scope stack and hands it back as an
		/// opaque token for _KapsamKapat.
		/// </summary>
		protected static object _KapsamAc()
		{
			// The stack is created lazily because a ThreadStatic initializer would run only on the
			// first thread.
			if (kapsamlar == null) kapsamlar = new List<List<MqlBase>>();
			var k = new List<MqlBase>();
			kapsamlar.Add(k);
			return k;
		}
		protected static void _KapsamKapat(object k)
		{
			// Closing before any scope was opened on this thread does nothing.
			if (kapsamlar == null) return;
			// LastIndexOf finds the innermost matching scope; an unknown token is ignored.
			int i = kapsamlar.LastIndexOf((List<MqlBase>)k);
			if (i < 0) return;
			var list = kapsamlar[i];
			// Removing everything from i upward also drops any inner scopes left open, so they are
			// never disposed on their own.
			kapsamlar.RemoveRange(i, kapsamlar.Count - i);
			// Disposal runs in reverse registration order so later objects go before the ones they
			// may depend on.
			for (int j = list.Count - 1; j >= 0; j--) list[j].DisposeMembers();
		}

		/// <summary>Nesneyi en içteki açık kapsama kaydeder.</summary>
		protected static T _Kayit<T>(T o) where T : class
		{
			// Only MqlBase objects are tracked; other references pass through unchanged.
			var m = o as MqlBase;
			// With no open scope the object is returned untracked and nothing disposes it
			// automatically.
			if (m != null && kapsamlar != null && kapsamlar.Count > 0) kapsamlar[kapsamlar.Count - 1].Add(m);
			return o;
		}

		/// <summary>Nesneyi hemen yıkar.</summary>
		protected static void Delete(object o)
		{
			// Non-MqlBase objects and null are ignored.
			var m = o as MqlBase;
			if (m != null) m.DisposeMembers();
		}

		/// <summary>GetPointer(o): referansı olduğu gibi döndürür.</summary>
		protected static T GetPointer<T>(T o) where T : class { return o; }

		/// <summary>CheckPointer(o): nesne referansının geçerli olup olmadığını döndürür.
		/// Bu çekirdekte referans geçerliyse POINTER_DYNAMIC, değilse POINTER_INVALID döner.</summary>
		protected static int CheckPointer(object o) { return o != null ? POINTER_DYNAMIC : POINTER_INVALID; }

		/// <summary>Dinamik tür dönüşümü; tür uymazsa null döner.</summary>
		protected static T _DinamikDonustur<T>(object o) where T : class { return o as T; }

		/// <summary>Print/Alert/Comment için değeri metne çevirir.</summary>
		protected static string _Metin(object o)
		{
			// Goes through FormatValue, so doubles and bools print invariant and lowercase.
			return FormatValue(o);
		}
	}
}
