/*
 * Keeps chart setting files in three local folders in step with per-user copies on a server, via
 * ApiClient Get and Put calls. StartSync stores the client and a hashed user id, then runs a full
 * Sync on the thread pool; QueueUpload and QueueDelete push single-file changes the same way.
 * Every server operation holds syncLock, so the full sync and single-file jobs never interleave
 * their reads and writes of the per-user known-keys file. That file records which server keys have
 * been synced before, which lets Sync tell a file deleted on another device (delete locally) from
 * a file never uploaded (upload it). Progress and errors go to LastStatus and any registered
 * listeners.
 */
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
        /// <summary>
        /// Serializes Sync, uploads and deletes across thread-pool jobs, including the
        /// load-modify-save of the known-keys file.
        /// </summary>
        private static readonly object syncLock = new object();
        /// <summary>
        /// MaxJsonLength is raised to int.MaxValue so large known-keys lists can be read and
        /// written.
        /// </summary>
        private static readonly JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        /// <summary>
        /// Public so callers can read the latest message without subscribing; SetStatus and
        /// SyncInBackground write it from background threads.
        /// </summary>
        public static string LastStatus = StringTable.GetString18();
        private static ApiClient api;
        /// <summary>
        /// FNV-1a hash of the user name set by StartSync; it makes the known-keys file name differ
        /// per user.
        /// </summary>
        private static string userHash;
        private static Action<string> statusChanged;

        /// <summary>Senkronizasyon durum mesajı değiştiğinde çağrılacak dinleyiciyi ekler.</summary>
        public static void AddChangeListener(Action<string> listener)
        {
            // Lock-free add: if another thread replaced statusChanged between the read and the
            // exchange, CompareExchange returns the newer value and the combine is retried on it.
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

        public static void RemoveChangeListener(Action<string> listener)
        {
            // Same retry loop as AddChangeListener, removing the listener instead.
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

        /// <summary>
        /// Returns null for a folder with no mapping, which makes QueueUpload and QueueDelete do
        /// nothing.
        /// </summary>
        private static string FindCategory(string folder)
        {
            foreach (string[] mapping in folderMap)
            {
                if (mapping[0] == folder)
                    return mapping[1];
            }
            return null;
        }

        /// <summary>Giriş sonrası istemciyi ve kullanıcıyı ayarlar, eşitlemeyi arka planda başlatır.</summary>
        public static void StartSync(ApiClient client, string user)
        {
            // Must be called before RunSync or any queued job can reach the server; api and
            // userHash are used by all of them.
            api = client;
            userHash = HashName(user ?? StringTable.GetString18());
            // The first full sync runs on a pool thread; its failures are caught in
            // SyncInBackground.
            ThreadPool.QueueUserWorkItem(SyncInBackground);
        }

        /// <summary>Sunucudaki dosya adını oluşturur: '.', '_', '-' korunur, geri kalanı '-' olur; sona adın özeti eklenir.</summary>
        public static string BuildFileName(string category, string name)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // A null name is treated as StringTable.GetString18(), in both the cleaned part and
            // the hash.
            string lowerName = (name ?? StringTable.GetString18()).ToLowerInvariant();
            for (int i = 0; i < lowerName.Length; i++)
            {
                char c = lowerName[i];
                switch (c)
                {
                // Turkish letters are mapped to ASCII after lowercasing, and every character
                // outside a–z, 0–9, '.', '_' and '-' becomes '-'. Example: "Trend Çizgi" becomes
                // "trend-cizgi".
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
            string cleanName = stringBuilder.ToString();
            string prefix = StringTable.GetString1424() + category + StringTable.GetString239();
            // Caps the cleaned name at 64 minus the prefix length minus 9 characters; with a
            // 10-character prefix it keeps at most 45.
            if (cleanName.Length > 64 - prefix.Length - 9)
                cleanName = cleanName.Substring(0, 64 - prefix.Length - 9);
            // The hash is taken from the original name, not the cleaned one, so names that clean
            // to the same text, such as ones differing only in case, still get different keys.
            return prefix + cleanName + StringTable.GetString1943() + HashName(name ?? StringTable.GetString18());
        }

        private static string HashName(string value)
        {
            // 32-bit FNV-1a: each character is XORed in and then multiplied by the FNV prime,
            // wrapping modulo 2^32.
            uint hash = 2166136261u;
            foreach (char c in value)
            {
                hash ^= c;
                hash *= 16777619u;
            }
            return hash.ToString(StringTable.GetString1944());
        }

        private static string LocalPath(string folder, string name)
        {
            return Path.Combine(TAyar.Klasor, folder, name + StringTable.GetString1945());
        }

        private static string KnownKeysPath
        {
            // One known-keys file per user, named from userHash, stored beside the setting folders
            // under TAyar.Klasor.
            get { return Path.Combine(TAyar.Klasor, StringTable.GetString1946() + userHash + StringTable.GetString1945()); }
        }

        /// <summary>Yerel dosyayı arka planda sunucuya yükler.</summary>
        public static void QueueUpload(string folder, string name)
        {
            // Does nothing before StartSync has set a client or for an unmapped folder.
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
            // Same guards as QueueUpload; the job then sends a Put with a null data value for the
            // file's key.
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
                        api.Put(StringTable.GetString1416(), new Dictionary<string, object>
                        {
                            { StringTable.GetString1423(), text },
                            { StringTable.GetString1951(), null }
                        });
                        // The key is dropped from the known set, so a later Sync does not treat
                        // the file as synced before.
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
            // A missing file or one over 1,000,000 UTF-8 bytes is skipped and returns false, so
            // callers neither count it nor mark it known.
            if (!File.Exists(path))
                return false;
            string content = File.ReadAllText(path);
            if (Encoding.UTF8.GetByteCount(content) > 1000000)
            {
                SetStatus(StringTable.GetString1947() + name + StringTable.GetString1948());
                return false;
            }
            Dictionary<string, object> fileData = new Dictionary<string, object>
            {
                { StringTable.GetString1949(), category },
                { StringTable.GetString777(), name },
                { StringTable.GetString1950(), content }
            };
            Dictionary<string, object> response = JsonHelper.AsDictionary(api.Put(StringTable.GetString1416(), new Dictionary<string, object>
            {
                { StringTable.GetString1423(), BuildFileName(category, name) },
                { StringTable.GetString1951(), fileData }
            }));
            // The server's timestamp in Unix milliseconds becomes the local write time, so the
            // next Sync sees both sides as equal; if the response has none, or setting the time
            // fails, the file keeps its own time.
            long serverTimeMs = (long)JsonHelper.GetDouble(response, StringTable.GetString660());
            if (serverTimeMs > 0L)
            {
                try
                {
                    File.SetLastWriteTimeUtc(path, TimeFrames.FromUnixMs(serverTimeMs));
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
            // While TAyar.SinamaModu is true the known-keys file is never written; write failures
            // are ignored.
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
            // Read-modify-write of the whole set; callers hold syncLock so two jobs cannot
            // overwrite each other's change.
            HashSet<string> knownKeys = LoadKnownKeys();
            if (knownKeys == null)
                return;
            if (known)
                knownKeys.Add(key);
            else
                knownKeys.Remove(key);
            SaveKnownKeys(knownKeys);
        }

        private static void SetStatus(string message)
        {
            LastStatus = message;
            // Listeners run on the calling thread, often a pool thread; an exception from one is
            // swallowed so status reporting never breaks a sync.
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
            lock (syncLock)
            {
                // Runs while holding syncLock for the whole pass; server errors propagate to the
                // caller (SyncInBackground or RunSync).
                Dictionary<string, object> listResponse = JsonHelper.AsDictionary(api.Get(StringTable.GetString1416()));
                Dictionary<string, long> remoteTimes = new Dictionary<string, long>();
                foreach (object item in JsonHelper.AsArray(JsonHelper.GetValue(listResponse, StringTable.GetString1417())))
                {
                    Dictionary<string, object> remoteEntry = JsonHelper.AsDictionary(item);
                    string remoteKey = JsonHelper.GetString(remoteEntry, StringTable.GetString1423());
                    // Only server keys starting with the same prefix BuildFileName produces are
                    // considered; all others are ignored.
                    if (remoteKey.StartsWith(StringTable.GetString1424()))
                        remoteTimes[remoteKey] = (long)JsonHelper.GetDouble(remoteEntry, StringTable.GetString660());
                }
                // An unreadable known-keys file is treated as empty here, so every local-only file
                // is uploaded rather than deleted.
                HashSet<string> knownKeys = LoadKnownKeys() ?? new HashSet<string>();
                // The new known set starts as every key now on the server; uploaded local-only
                // keys are added later, and keys of locally deleted files are left out.
                HashSet<string> newKnownKeys = new HashSet<string>(remoteTimes.Keys);
                int downloadedCount = 0;
                int uploadedCount = 0;
                int deletedCount = 0;
                // Maps each local file's server key to its folder, name and category, so both
                // sides are matched by key.
                Dictionary<string, string[]> localFiles = new Dictionary<string, string[]>();
                foreach (string[] mapping in folderMap)
                {
                    foreach (string localName in ChartStorage.ListNames(mapping[0]))
                    {
                        localFiles[BuildFileName(mapping[1], localName)] = new string[] { mapping[0], localName, mapping[1] };
                    }
                }
                foreach (KeyValuePair<string, long> remoteFile in remoteTimes)
                {
                    string[] localEntry = null;
                    long localTimeMs = 0L;
                    if (localFiles.TryGetValue(remoteFile.Key, out localEntry))
                    {
                        // Local write time converted to Unix milliseconds for comparison with the
                        // server value.
                        TimeSpan localAge = File.GetLastWriteTimeUtc(LocalPath(localEntry[0], localEntry[1])) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        localTimeMs = (long)localAge.TotalMilliseconds;
                    }
                    // Times within 2000 ms count as equal. Example with remote 7000: local 10000
                    // is newer by more than 2000, so it uploads; local 8500 or 5000 does nothing;
                    // local 4000 is older by 3000, so it downloads. A key with no local file
                    // always downloads.
                    if (localEntry != null && localTimeMs > remoteFile.Value + 2000L)
                    {
                        if (Upload(localEntry[0], localEntry[2], localEntry[1]))
                            uploadedCount++;
                    }
                    else if (localEntry == null || Math.Abs(localTimeMs - remoteFile.Value) > 2000L)
                    {
                        Dictionary<string, object> downloaded = JsonHelper.AsDictionary(JsonHelper.GetValue(JsonHelper.AsDictionary(api.Get(StringTable.GetString1952() + Uri.EscapeDataString(remoteFile.Key))), StringTable.GetString1951()));
                        if (downloaded != null)
                        {
                            string localFolder = null;
                            // The downloaded category picks the local folder; an unknown category
                            // leaves localFolder null and the file is not written.
                            foreach (string[] mapping in folderMap)
                            {
                                if (mapping[1] == JsonHelper.GetString(downloaded, StringTable.GetString1949()))
                                    localFolder = mapping[0];
                            }
                            string safeName = ChartStorage.ToSafeFileName(JsonHelper.GetString(downloaded, StringTable.GetString777()));
                            // The name from the server goes through ToSafeFileName before use, and
                            // a result equal to StringTable.GetString925() is skipped.
                            if (localFolder != null && !(safeName == StringTable.GetString925()))
                            {
                                string localFilePath = LocalPath(localFolder, safeName);
                                Directory.CreateDirectory(Path.GetDirectoryName(localFilePath));
                                File.WriteAllText(localFilePath, JsonHelper.GetString(downloaded, StringTable.GetString1950()));
                                try
                                {
                                    // Giving the new file the server's time makes the next Sync
                                    // see it as up to date.
                                    File.SetLastWriteTimeUtc(localFilePath, TimeFrames.FromUnixMs(remoteFile.Value));
                                }
                                catch
                                {
                                }
                                downloadedCount++;
                            }
                        }
                    }
                }
                foreach (KeyValuePair<string, string[]> localFile in localFiles)
                {
                    if (!remoteTimes.ContainsKey(localFile.Key))
                    {
                        // Local files missing from the server: a key synced before means it was
                        // removed elsewhere, so the local copy is deleted; otherwise it is
                        // uploaded.
                        if (knownKeys.Contains(localFile.Key))
                        {
                            try
                            {
                                File.Delete(LocalPath(localFile.Value[0], localFile.Value[1]));
                                deletedCount++;
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            try
                            {
                                // A failed upload only sets the status; the loop goes on with the
                                // remaining files.
                                if (Upload(localFile.Value[0], localFile.Value[2], localFile.Value[1]))
                                {
                                    newKnownKeys.Add(localFile.Key);
                                    uploadedCount++;
                                }
                            }
                            catch (Exception ex)
                            {
                                SetStatus(StringTable.GetString1947() + localFile.Value[1] + StringTable.GetString401() + ex.Message);
                            }
                        }
                    }
                }
                // The whole known-keys file is replaced with the set built in this pass.
                SaveKnownKeys(newKnownKeys);
                SetStatus(StringTable.GetString1953() + remoteTimes.Count + StringTable.GetString1954() + downloadedCount + StringTable.GetString1955() + uploadedCount + StringTable.GetString1956() + deletedCount);
            }
        }

        /// <summary>Eşitlemeyi çağıran iş parçacığında hemen çalıştırır.</summary>
        public static void RunSync()
        {
            // Runs on the caller's thread and blocks on syncLock; exceptions reach the caller.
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
                // Background failures update LastStatus only; listeners are not called from here.
                LastStatus = StringTable.GetString931() + ex.Message;
            }
        }
    }
}
