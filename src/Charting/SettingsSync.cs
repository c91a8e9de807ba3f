using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using App;
using ZalvaRa.Terminal;
using Resources;

namespace Charting
{
    /// <summary>Yerel ayar dosyalarını sunucu üzerinden kullanıcının hesabıyla eşitler.</summary>
    public static class SettingsSync
    {
        private static readonly object syncLock = new object();
        /// <summary>
        /// The limit is raised to int.MaxValue so large known-key lists still serialize.
        /// </summary>
        private static readonly JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        public static string LastStatus = StringTable.GetString18();
        private static ApiClient api;
        private static string userHash;
        private static Action<string> statusChanged;

        /// <summary>Senkronizasyon durum mesajı değiştiğinde çağrılacak dinleyiciyi ekler.</summary>
        public static void AddChangeListener(Action<string> listener)
        {
            // Lock-free add: the combined delegate is written only if no other thread changed the
            // field in between; otherwise the loop tries again with the newer value.
            Action<string> current = statusChanged;
            Action<string> previous;
            do
            {
                previous = current;
                Action<string> combined = (Action<string>)Delegate.Combine(previous, listener);
                current = Interlocked.CompareExchange(ref statusChanged, combined, previous);
            }
            while ((object)current != (object)previous);
        }

        /// <summary>
        /// Same compare-and-swap loop as AddChangeListener, so removals from several threads do not
        /// lose one another's changes.
        /// </summary>
        public static void RemoveChangeListener(Action<string> listener)
        {
            Action<string> current = statusChanged;
            Action<string> previous;
            do
            {
                previous = current;
                Action<string> reduced = (Action<string>)Delegate.Remove(previous, listener);
                current = Interlocked.CompareExchange(ref statusChanged, reduced, previous);
            }
            while ((object)current != (object)previous);
        }

        /// <summary>Yerel klasör adı ile sunucudaki kategori adı eşleşmeleri.</summary>
        private static readonly string[][] folderMap = new string[][]
        {
            new string[] { StringTable.iv(), StringTable.GetString237() },
            new string[] { StringTable.Jg(), StringTable.GetString234() },
            new string[] { StringTable.Jh(), StringTable.GetString1265() }
        };

        private static string FindCategory(string folder)
        {
            foreach (string[] array in folderMap)
            {
                if (array[0] == folder)
                    return array[1];
            }
            return null;
        }

        /// <summary>Giriş sonrası istemciyi ve kullanıcıyı ayarlar, eşitlemeyi arka planda başlatır.</summary>
        public static void StartSync(ApiClient client, string user)
        {
            api = client;
            // The user name is hashed into the known-keys file name, so each account keeps its own
            // record of synced keys.
            userHash = HashName(user ?? StringTable.GetString18());
            ThreadPool.QueueUserWorkItem(SyncInBackground);
        }

        /// <summary>Sunucudaki dosya adını oluşturur: '.', '_', '-' korunur, geri kalanı '-' olur; sona adın özeti eklenir.</summary>
        public static string BuildFileName(string category, string name)
        {
            StringBuilder stringBuilder = new StringBuilder();
            string text = (name ?? StringTable.GetString18()).ToLowerInvariant();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                switch (c)
                {
                case 'ı':
                    c = 'i';
                    break;
                case 'ş':
                    c = 's';
                    break;
                case 'ğ':
                    c = 'g';
                    break;
                case 'ü':
                    c = 'u';
                    break;
                case 'ö':
                    c = 'o';
                    break;
                case 'ç':
                    c = 'c';
                    break;
                }
                stringBuilder.Append((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '.' || c == '_' || c == '-' ? c : '-');
            }
            string text2 = stringBuilder.ToString();
            string str = StringTable.GetString1424() + category + StringTable.GetString239();
            // The readable part is cut so that prefix, category, separator and name part stay
            // within 64 characters, with 9 set aside for the hash suffix. With a 20-character
            // prefix the name keeps at most 35 characters.
            if (text2.Length > 64 - str.Length - 9)
                text2 = text2.Substring(0, 64 - str.Length - 9);
            // The hash is taken from the original name, so two names that become the same after
            // cleaning or cutting still give different keys.
            return str + text2 + StringTable.GetString1943() + HashName(name ?? StringTable.GetString18());
        }

        /// <summary>
        /// 32-bit FNV-1a: offset basis 2166136261 and prime 16777619, with unchecked uint
        /// wraparound on each multiply.
        /// </summary>
        private static string HashName(string value)
        {
            uint num = 2166136261u;
            foreach (char c in value)
            {
                num ^= c;
                num *= 16777619u;
            }
            return num.ToString(StringTable.GetString1944());
        }

        private static string LocalPath(string folder, string name)
        {
            return Path.Combine(TAyar.Klasor, folder, name + StringTable.GetString1945());
        }

        private static string KnownKeysPath
        {
            get { return Path.Combine(TAyar.Klasor, StringTable.GetString1946() + userHash + StringTable.GetString1945()); }
        }

        /// <summary>Yerel dosyayı arka planda sunucuya yükler.</summary>
        public static void QueueUpload(string folder, string name)
        {
            string category = FindCategory(folder);
            if (api == null || category == null)
                return;
            ThreadPool.QueueUserWorkItem(delegate
            {
                lock (syncLock)
                {
                    try
                    {
                        // The key is marked known only when Upload has sent the file, not when it
                        // skips a missing or oversized one.
                        if (Upload(folder, category, name))
                            MarkKnown(BuildFileName(category, name), true);
                    }
                    catch (Exception ex)
                    {
                        SetStatus(StringTable.GetString1947() + name + StringTable.GetString401() + ex.Message);
                    }
                }
            });
        }

        /// <summary>Kaldırılan (silinmiş) dosyayı sunucudan kaldırır.</summary>
        public static void QueueDelete(string folder, string name)
        {
            string category = FindCategory(folder);
            if (api == null || category == null)
                return;
            ThreadPool.QueueUserWorkItem(delegate
            {
                lock (syncLock)
                {
                    try
                    {
                        string text = BuildFileName(category, name);
                        // A null value under the key removes the remote entry; the key is then
                        // forgotten locally so a later full sync does not treat the file as
                        // deleted remotely.
                        api.Put(StringTable.GetString1416(), new Dictionary<string, object>
                        {
                            { StringTable.GetString1423(), text },
                            { StringTable.GetString1951(), null }
                        });
                        MarkKnown(text, false);
                    }
                    catch (Exception ex)
                    {
                        SetStatus(StringTable.GetString4805() + name + StringTable.GetString401() + ex.Message);
                    }
                }
            });
        }

        private static bool Upload(string folder, string category, string name)
        {
            string path = LocalPath(folder, name);
            if (!File.Exists(path))
                return false;
            string text = File.ReadAllText(path);
            // Files over 1,000,000 UTF-8 bytes are skipped with a status message and are not sent.
            if (Encoding.UTF8.GetByteCount(text) > 1000000)
            {
                SetStatus(StringTable.GetString1947() + name + StringTable.GetString1948());
                return false;
            }
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                { StringTable.GetString1949(), category },
                { StringTable.GetString777(), name },
                { StringTable.GetString1950(), text }
            };
            Dictionary<string, object> dictionary2 = JsonHelper.AsDictionary(api.Put(StringTable.GetString1416(), new Dictionary<string, object>
            {
                { StringTable.GetString1423(), BuildFileName(category, name) },
                { StringTable.GetString1951(), dictionary }
            }));
            // The server timestamp, in Unix milliseconds, is copied onto the local file so the
            // next full sync sees both sides as equal.
            long num = (long)JsonHelper.GetDouble(dictionary2, StringTable.GetString660());
            if (num > 0L)
            {
                try
                {
                    File.SetLastWriteTimeUtc(path, TimeFrames.FromUnixMs(num));
                }
                catch
                {
                }
            }
            return true;
        }

        private static HashSet<string> LoadKnownKeys()
        {
            // A missing file gives an empty set, which makes every local file without a remote
            // copy count as new; an unreadable one gives null, so MarkKnown does not write over it.
            if (!File.Exists(KnownKeysPath))
                return new HashSet<string>();
            try
            {
                return new HashSet<string>(serializer.Deserialize<List<string>>(File.ReadAllText(KnownKeysPath)));
            }
            catch
            {
                return null;
            }
        }

        private static void SaveKnownKeys(HashSet<string> keys)
        {
            // In test mode the known-keys file is never written.
            if (TAyar.SinamaModu)
                return;
            try
            {
                File.WriteAllText(KnownKeysPath, serializer.Serialize(new List<string>(keys)));
            }
            catch
            {
            }
        }

        private static void MarkKnown(string key, bool known)
        {
            HashSet<string> hashSet = LoadKnownKeys();
            if (hashSet == null)
                return;
            if (known)
                hashSet.Add(key);
            else
                hashSet.Remove(key);
            SaveKnownKeys(hashSet);
        }

        private static void SetStatus(string message)
        {
            // Listener exceptions are swallowed so a failing status handler cannot stop a sync.
            LastStatus = message;
            Action<string> action = statusChanged;
            if (action == null)
                return;
            try
            {
                action(message);
            }
            catch
            {
            }
        }

        /// <summary>Tam eşitleme: yerel dosya daha yeniyse yükler, sunucudaki daha yeniyse indirir; sunucuda olmayan dosyayı önceden eşitlenmişse siler, değilse yükler.</summary>
        private static void Sync()
        {
            // Holds the same lock as the queued upload and delete jobs, so a full sync never runs
            // alongside them.
            lock (syncLock)
            {
                Dictionary<string, object> dictionary = JsonHelper.AsDictionary(api.Get(StringTable.GetString1416()));
                Dictionary<string, long> dictionary2 = new Dictionary<string, long>();
                foreach (object item in JsonHelper.AsArray(JsonHelper.GetValue(dictionary, StringTable.GetString1417())))
                {
                    Dictionary<string, object> dictionary3 = JsonHelper.AsDictionary(item);
                    string text = JsonHelper.GetString(dictionary3, StringTable.GetString1423());
                    // Only remote keys with the sync prefix are considered; other entries on the
                    // account are left alone.
                    if (text.StartsWith(StringTable.GetString1424()))
                        dictionary2[text] = (long)JsonHelper.GetDouble(dictionary3, StringTable.GetString660());
                }
                HashSet<string> hashSet = LoadKnownKeys() ?? new HashSet<string>();
                // The new known set starts as everything now on the server and only grows with
                // this run's uploads, so keys removed remotely drop out.
                HashSet<string> hashSet2 = new HashSet<string>(dictionary2.Keys);
                int num = 0;
                int num2 = 0;
                int num3 = 0;
                Dictionary<string, string[]> dictionary4 = new Dictionary<string, string[]>();
                foreach (string[] array in folderMap)
                {
                    foreach (string text2 in ChartStorage.ListNames(array[0]))
                    {
                        dictionary4[BuildFileName(array[1], text2)] = new string[] { array[0], text2, array[1] };
                    }
                }
                foreach (KeyValuePair<string, long> keyValuePair in dictionary2)
                {
                    string[] value = null;
                    long num4 = 0L;
                    if (dictionary4.TryGetValue(keyValuePair.Key, out value))
                    {
                        // Local time is measured in Unix milliseconds to compare directly with the
                        // server value.
                        TimeSpan timeSpan = File.GetLastWriteTimeUtc(LocalPath(value[0], value[1])) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        num4 = (long)timeSpan.TotalMilliseconds;
                    }
                    // A 2000 ms tolerance absorbs file-time rounding; local is uploaded only if it
                    // is more than 2 s newer, for example local 10500 against remote 8000.
                    if (value != null && num4 > keyValuePair.Value + 2000L)
                    {
                        if (Upload(value[0], value[2], value[1]))
                            num2++;
                    }
                    else if (value == null || Math.Abs(num4 - keyValuePair.Value) > 2000L)
                    {
                        Dictionary<string, object> dictionary5 = JsonHelper.AsDictionary(JsonHelper.GetValue(JsonHelper.AsDictionary(api.Get(StringTable.GetString1952() + Uri.EscapeDataString(keyValuePair.Key))), StringTable.GetString1951()));
                        if (dictionary5 != null)
                        {
                            string text3 = null;
                            foreach (string[] array in folderMap)
                            {
                                if (array[1] == JsonHelper.GetString(dictionary5, StringTable.GetString1949()))
                                    text3 = array[0];
                            }
                            string text4 = ChartStorage.ToSafeFileName(JsonHelper.GetString(dictionary5, StringTable.GetString777()));
                            // Downloads are dropped when the category has no local folder or the
                            // cleaned name is the value rejected here.
                            if (text3 != null && !(text4 == StringTable.GetString925()))
                            {
                                string text5 = LocalPath(text3, text4);
                                Directory.CreateDirectory(Path.GetDirectoryName(text5));
                                File.WriteAllText(text5, JsonHelper.GetString(dictionary5, StringTable.GetString1950()));
                                try
                                {
                                    File.SetLastWriteTimeUtc(text5, TimeFrames.FromUnixMs(keyValuePair.Value));
                                }
                                catch
                                {
                                }
                                num++;
                            }
                        }
                    }
                }
                foreach (KeyValuePair<string, string[]> keyValuePair2 in dictionary4)
                {
                    if (!dictionary2.ContainsKey(keyValuePair2.Key))
                    {
                        // A local file absent from the server but recorded as synced before is
                        // treated as deleted elsewhere and removed locally.
                        if (hashSet.Contains(keyValuePair2.Key))
                        {
                            try
                            {
                                File.Delete(LocalPath(keyValuePair2.Value[0], keyValuePair2.Value[1]));
                                num3++;
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // Never synced before, so it is treated as a new local file and
                            // uploaded.
                            try
                            {
                                if (Upload(keyValuePair2.Value[0], keyValuePair2.Value[2], keyValuePair2.Value[1]))
                                {
                                    hashSet2.Add(keyValuePair2.Key);
                                    num2++;
                                }
                            }
                            catch (Exception ex)
                            {
                                SetStatus(StringTable.GetString1947() + keyValuePair2.Value[1] + StringTable.GetString401() + ex.Message);
                            }
                        }
                    }
                }
                SaveKnownKeys(hashSet2);
                SetStatus(StringTable.GetString1953() + dictionary2.Count + StringTable.GetString1954() + num + StringTable.GetString1955() + num2 + StringTable.GetString1956() + num3);
            }
        }

        /// <summary>Eşitlemeyi çağıran iş parçacığında hemen çalıştırır.</summary>
        public static void RunSync()
        {
            Sync();
        }

        private static void SyncInBackground(object state)
        {
            try
            {
                Sync();
            }
            catch (Exception ex)
            {
                // Background failures only set LastStatus, so listeners are not notified of them.
                LastStatus = StringTable.GetString931() + ex.Message;
            }
        }
    }
}
