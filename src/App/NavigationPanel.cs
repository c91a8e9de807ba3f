/*
 * Builds a left-hand navigation panel: a TreeView under a header bar, with one root node named
 * after the user holding five group nodes, and raises events when a node is activated. A node
 * carries either an account object or a string tag whose leading prefix decides which event fires,
 * and that event receives the tag minus its first two characters. Callers refill the groups later:
 * RebuildAccountTree fills the profiles group, RebuildPathTree fills pages and folders, and
 * RebuildNestedFileTree fills the nested files node and then calls RebuildFileList for the flat
 * file entries. The GetSelected methods read the selected node's tag back with the same prefix
 * rules, and dragging a string-tagged node starts a copy drag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ZalvaRa.Terminal;

namespace App
{
    /// <summary>Sol panel — hesap, sayfa, klasör ve dosya ağacı. Çift tık / Enter = düğümü aç, sağ tık = düğümü seç.</summary>
    public class NavigationPanel : Panel
    {
        public readonly TreeView NavTree;
        public readonly HeaderBar InfoBar;
        /// <summary>
        /// Raised from ActivateNode, each with the tag text after its two-character prefix;
        /// subscribers get nothing when no handler is attached.
        /// </summary>
        public event Action<string> PageActivated, ItemActivated, ProfileActivated, FolderActivated;
        /// <summary>
        /// Raised just before ArchiveRoot expands, each time it expands; the handler is expected to
        /// replace the placeholder child.
        /// </summary>
        public event Action ArchiveExpanding;
        public event Action<string> FileActivated;
        /// <summary>
        /// Group nodes are kept as fields so the Rebuild methods can clear and refill them without
        /// searching the tree.
        /// </summary>
        public TreeNode PagesRoot, FilesRoot, ProfilesRoot, FoldersRoot, ArchiveRoot, NestedFilesRoot;
        public ContextMenuStrip NodeContextMenu;
        /// <summary>
        /// Raised with the account object stored in a node's Tag, which only RebuildAccountTree
        /// sets.
        /// </summary>
        public event Action<THesap> AccountSelected;

        public NavigationPanel(string kullaniciAdi)
        {
            BackColor = ThemeManager.Palette.Background;

            InfoBar = new HeaderBar { Text = Translations.Translate(Resources.StringTable.GetString248()) };

            // İkonlar
            var il = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
            // Only keys for which IconFactory returns an icon are added, so the image list can
            // hold fewer than eight images.
            foreach (var key in new[] { Resources.StringTable.GetString759(), Resources.StringTable.GetString403(), Resources.StringTable.GetString371(), Resources.StringTable.GetString261(),
                                        Resources.StringTable.GetString444(), Resources.StringTable.GetString410(), Resources.StringTable.GetString320(), Resources.StringTable.GetString409() })
            {
                var ic = Charting.IconFactory.GetIcon(key);
                if (ic != null) il.Images.Add(key, ic);
            }

            NavTree = new TreeView
            {
                Dock = DockStyle.Fill, BorderStyle = BorderStyle.None,
                ImageList = il, HideSelection = false, ShowRootLines = true,
                FullRowSelect = false, ItemHeight = 18
            };

            // The root shows the user name, and the group nodes below it are added in the order
            // profiles, files, pages, folders, archive, which is their display order.
            var root = new TreeNode(kullaniciAdi) { ImageKey = Resources.StringTable.GetString403(), SelectedImageKey = Resources.StringTable.GetString403() };
            ProfilesRoot = new TreeNode(Translations.Translate(Resources.StringTable.GetString2446())) { ImageKey = Resources.StringTable.GetString759(), SelectedImageKey = Resources.StringTable.GetString759() };
            FilesRoot = new TreeNode(Translations.Translate(Resources.StringTable.GetString441())) { ImageKey = Resources.StringTable.GetString261(), SelectedImageKey = Resources.StringTable.GetString261() };
            PagesRoot = new TreeNode(Translations.Translate(Resources.StringTable.GetString442())) { ImageKey = Resources.StringTable.GetString371(), SelectedImageKey = Resources.StringTable.GetString371() };
            FoldersRoot = new TreeNode(Translations.Translate(Resources.StringTable.GetString443())) { ImageKey = Resources.StringTable.GetString444(), SelectedImageKey = Resources.StringTable.GetString444() };
            ArchiveRoot = new TreeNode(Translations.Translate(Resources.StringTable.GetString828())) { ImageKey = Resources.StringTable.GetString403(), SelectedImageKey = Resources.StringTable.GetString403() };
            // The placeholder child makes ArchiveRoot show an expand mark before any archive data
            // exists, so the BeforeExpand hook below can fire.
            ArchiveRoot.Nodes.Add(new TreeNode(Translations.Translate(Resources.StringTable.GetString315())) { ForeColor = ThemeManager.Palette.MutedText }); // lazy-load işareti
            root.Nodes.AddRange(new[] { ProfilesRoot, FilesRoot, PagesRoot, FoldersRoot, ArchiveRoot });
            NavTree.Nodes.Add(root);
            root.Expand();

            // Dosyalar altındaki katalog klasörleri
            string[] algoDallar = { Resources.StringTable.GetString466(), Resources.StringTable.GetString467(), Resources.StringTable.GetString468(), Resources.StringTable.GetString469() };
            // Each of the four category names becomes a folder under FilesRoot holding the catalog
            // entries whose Category matches it exactly.
            foreach (string ad in algoDallar)
            {
                // Copied into a local so the Where lambda compares against this iteration's name.
                string dal = ad;
                var sonKlasor = new TreeNode(Translations.Translate(dal)) { ImageKey = Resources.StringTable.GetString261(), SelectedImageKey = Resources.StringTable.GetString261() };
                // Each entry's tag is the item prefix plus the catalog key, so activating it
                // raises ItemActivated with the key.
                foreach (var al in Charting.IndicatorCatalog.Catalog.Where(x => x.Category == dal))
                    sonKlasor.Nodes.Add(new TreeNode(Translations.Translate(al.Name)) { Tag = Resources.StringTable.GetString3262() + al.Key,
                        ImageKey = Resources.StringTable.GetString261(), SelectedImageKey = Resources.StringTable.GetString261() });
                FilesRoot.Nodes.Add(sonKlasor);
            }
            // NestedFilesRoot goes after the category folders and, like them, has no Name, so
            // RebuildFileList leaves it in place.
            NestedFilesRoot = new TreeNode(Translations.Translate(Resources.StringTable.GetString924())) { ImageKey = Resources.StringTable.GetString261(), SelectedImageKey = Resources.StringTable.GetString261() };
            FilesRoot.Nodes.Add(NestedFilesRoot);
            // An empty file list still adds every catalog entry as a flat, named node under
            // FilesRoot.
            RebuildFileList(new string[0]);

            // --- Olaylar ---
            NavTree.BeforeExpand += (s, e) => { if (e.Node == ArchiveRoot) ArchiveExpanding?.Invoke(); };
            NavTree.NodeMouseDoubleClick += (s, e) => ActivateNode(e.Node);
            NavTree.KeyDown += (s, e) =>
            {
                // Enter activates the selection only when one exists; Handled stops the key from
                // being processed further.
                if (e.KeyCode == Keys.Return && NavTree.SelectedNode != null) { ActivateNode(NavTree.SelectedNode); e.Handled = true; }
            };
            // A right click only selects the node without activating it, so the GetSelected
            // methods then act on the clicked node.
            NavTree.NodeMouseClick += (s, e) => { if (e.Button == MouseButtons.Right) NavTree.SelectedNode = e.Node; };

            NavTree.ItemDrag += (s, e) =>
            {
                // Account nodes, folders and placeholders carry no string tag and cannot be
                // dragged.
                if (!(e.Item is TreeNode dn) || !(dn.Tag is string)) return;
                // The drag data is a further prefix followed by the whole tag, its own prefix
                // included.
                NavTree.DoDragDrop(Resources.StringTable.GetString1473() + dn.Tag, DragDropEffects.Copy);
            };

            Controls.Add(NavTree);
            Controls.Add(InfoBar);
        }

        /// <summary>
        /// Account nodes are checked first; untagged nodes and string tags matching no prefix are
        /// ignored, and the first matching prefix wins, e.g. a tag "abC\d" hands "C\d" to its
        /// handler.
        /// </summary>
        private void ActivateNode(TreeNode n)
        {
            if (n.Tag is THesap h) { AccountSelected?.Invoke(h); return; }
            if (!(n.Tag is string tag)) return;
            if (tag.StartsWith(Resources.StringTable.GetString417())) PageActivated?.Invoke(tag.Substring(2));
            else if (tag.StartsWith(Resources.StringTable.GetString3262())) ItemActivated?.Invoke(tag.Substring(2));
            else if (tag.StartsWith(Resources.StringTable.GetString3263())) ProfileActivated?.Invoke(tag.Substring(2));
            else if (tag.StartsWith(Resources.StringTable.GetString3264())) FolderActivated?.Invoke(tag.Substring(2));
            else if (tag.StartsWith(Resources.StringTable.GetString418())) FileActivated?.Invoke(tag.Substring(2));
        }

        /// <summary>Dosyalar düğümündeki katalog girdilerini ve yerel dosyaları yeniden çizer.
        /// <paramref name="indirilenler"/> = bilgisayardaki dosyaların ad listesi.</summary>
        public void RebuildFileList(IEnumerable<string> indirilenler)
        {
            // önce temizle
            for (int i = FilesRoot.Nodes.Count - 1; i >= 0; i--)
                if (FilesRoot.Nodes[i].Name == Resources.StringTable.GetString3265()) FilesRoot.Nodes.RemoveAt(i);

            // Every catalog entry is added again here, so catalog items appear both in the
            // category folders and in this flat list.
            var liste = new List<TreeNode>();
            foreach (var al in Charting.IndicatorCatalog.Catalog)
                liste.Add(new TreeNode(Translations.Translate(al.Name)) { Name = Resources.StringTable.GetString3265(), Tag = Resources.StringTable.GetString3262() + al.Key,
                    ImageKey = Resources.StringTable.GetString261(), SelectedImageKey = Resources.StringTable.GetString261() });
            // Each file node's tag is the file prefix plus the name as given, which is what
            // FileActivated and GetSelectedFilePath return.
            foreach (var ad in indirilenler)
            {
                // The shown text is the file name without extension plus a suffix chosen for Mql4,
                // Mql5 or any other extension.
                string dur = FileExtensions.GetExtension(ad);
                liste.Add(new TreeNode(Path.GetFileNameWithoutExtension(ad) + (dur == global::App.FileExtensions.Mql4 ? Resources.StringTable.GetString3268() : dur == global::App.FileExtensions.Mql5 ? Resources.StringTable.GetString3267() : Resources.StringTable.GetString3266()))
                { Name = Resources.StringTable.GetString3265(), Tag = Resources.StringTable.GetString418() + ad,
                    ImageKey = Resources.StringTable.GetString410(), SelectedImageKey = Resources.StringTable.GetString410(),
                    ToolTipText = ad });
            }
            // Sorting uses the current UI culture and ignores case, so catalog entries and files
            // are mixed alphabetically by shown text.
            var culture = System.Globalization.CultureInfo.CurrentUICulture;
            liste.Sort((x, y) => string.Compare(x.Text, y.Text, culture, System.Globalization.CompareOptions.IgnoreCase));
            // New nodes are appended after the unnamed category folders and NestedFilesRoot, which
            // therefore stay at the top.
            foreach (var t in liste) FilesRoot.Nodes.Add(t);
        }

        /// <summary>
        /// Public entry for activating a node from outside, with the same dispatch as a double
        /// click.
        /// </summary>
        public void OnNodeActivated(TreeNode n) { ActivateNode(n); }

        /// <summary>
        /// Returns null when nothing is selected, the tag is not a string, or it lacks the file
        /// prefix.
        /// </summary>
        public string GetSelectedFilePath() { var n = NavTree.SelectedNode; var tag = n?.Tag as string; return tag != null && tag.StartsWith(Resources.StringTable.GetString418()) ? tag.Substring(2) : null; }

        /// <summary>Seçili düğümün yolu ve etiketi; seçim yoksa boş.</summary>
        public string Describe() { var n = NavTree.SelectedNode; return n == null ? string.Empty : n.FullPath + " [" + (n.Tag as string ?? string.Empty) + "]"; }

        /// <summary>
        /// Walks up the parent chain, so this is true for FilesRoot itself and any node at any
        /// depth below it.
        /// </summary>
        public bool IsSelectionInFilesGroup() { for (var n = NavTree.SelectedNode; n != null; n = n.Parent) if (ReferenceEquals(n, FilesRoot)) return true; return false; }

        /// <summary>İç içe dosya ağacını klasör yollarına göre yeniden kurar; işaretsiz dosyalar dosya listesine de eklenir.</summary>
        public void RebuildNestedFileTree(IEnumerable<string> dosyalar, Func<string, string> sinif)
        {
            // The expanded state is saved so it can be restored after the children are cleared and
            // rebuilt.
            bool acikti = NestedFilesRoot.IsExpanded;
            // BeginUpdate suppresses redrawing until EndUpdate below, so the many adds repaint
            // only once.
            NavTree.BeginUpdate();
            NestedFilesRoot.Nodes.Clear();
            // Folder nodes are keyed by the running path, compared without case, so "A\x" and
            // "a\y" share one "A" folder node.
            var klasorler = new Dictionary<string, TreeNode>(StringComparer.OrdinalIgnoreCase);
            foreach (string yol in dosyalar)
            {
                // Every part but the last is a folder and the last is the file; a path without a
                // backslash goes straight under NestedFilesRoot.
                string[] parcalar = yol.Split('\\');
                TreeNodeCollection hedef = NestedFilesRoot.Nodes;
                string anahtar = Resources.StringTable.GetString18();
                for (int k = 0; k < parcalar.Length - 1; k++)
                {
                    // The key is each folder name followed by a separator string, accumulated, so
                    // equal folder names under different parents get distinct keys.
                    anahtar = anahtar + parcalar[k] + Resources.StringTable.GetString2760();
                    TreeNode klasor;
                    if (!klasorler.TryGetValue(anahtar, out klasor))
                    {
                        klasor = new TreeNode(parcalar[k]) { ImageKey = Resources.StringTable.GetString261(), SelectedImageKey = Resources.StringTable.GetString261() };
                        klasorler[anahtar] = klasor;
                        hedef.Add(klasor);
                    }
                    // Descends into the folder so the next part or the file is added beneath it.
                    hedef = klasor.Nodes;
                }
                // The caller's classifier decides marking: a result equal to the marker string
                // gives the marked icon and highlight color.
                string tur = sinif(yol);
                string dur = FileExtensions.GetExtension(yol);
                bool isaretli = tur == Resources.StringTable.GetString320();
                var dugum = new TreeNode(Path.GetFileNameWithoutExtension(yol) + (dur == global::App.FileExtensions.Mql4 ? Resources.StringTable.GetString3268() : dur == global::App.FileExtensions.Mql5 ? Resources.StringTable.GetString3267() : Resources.StringTable.GetString3266()))
                {
                    Tag = Resources.StringTable.GetString418() + yol,
                    ImageKey = isaretli ? Resources.StringTable.GetString320() : Resources.StringTable.GetString261(),
                    SelectedImageKey = isaretli ? Resources.StringTable.GetString320() : Resources.StringTable.GetString261(),
                    ToolTipText = yol
                };
                if (isaretli) dugum.ForeColor = ThemeManager.Palette.HighlightText;
                hedef.Add(dugum);
            }
            // With no files a muted, untagged placeholder is shown, which activation and dragging
            // ignore.
            if (NestedFilesRoot.Nodes.Count == 0)
                NestedFilesRoot.Nodes.Add(new TreeNode(Translations.Translate(Resources.StringTable.GetString3269())) { ForeColor = ThemeManager.Palette.MutedText });
            // Only unmarked files are also listed flat under FilesRoot; the classifier runs a
            // second time for each file here.
            RebuildFileList(dosyalar.Where(f => sinif(f) != Resources.StringTable.GetString320()));
            NavTree.EndUpdate();
            // Expanding after EndUpdate restores the state saved at the start.
            if (acikti) NestedFilesRoot.Expand();
        }

        /// <summary>
        /// Same pattern as GetSelectedFilePath, but for the folder prefix set on script nodes.
        /// </summary>
        public string GetSelectedFolderPath() { var n = NavTree.SelectedNode; var tag = n?.Tag as string; return tag != null && tag.StartsWith(Resources.StringTable.GetString3264()) ? tag.Substring(2) : null; }

        /// <summary>
        /// Same pattern, for the page prefix set by RebuildPathTree.
        /// </summary>
        public string GetSelectedPagePath() { var n = NavTree.SelectedNode; var tag = n?.Tag as string; return tag != null && tag.StartsWith(Resources.StringTable.GetString417()) ? tag.Substring(2) : null; }

        /// <summary>Hesapları sunucuya göre gruplayarak yeniden çizer; etkin hesap kalın yazılır.</summary>
        public void RebuildAccountTree(List<THesap> hesaplar, string aktifSunucu, string aktifEmail, string aktifHesapNo, string aktifAd)
        {
            ProfilesRoot.Nodes.Clear();
            // One bold font is shared by every node marked active in this rebuild.
            var kalin = new Font(NavTree.Font, FontStyle.Bold);
            // A null list is treated as empty, which still produces the active server's group.
            var liste = hesaplar ?? new List<THesap>();
            // Server names in first-seen order; the active server is put first if no account
            // belongs to it, so it always has a group.
            List<string> sunucular = liste.Select(h => h.SunucuAd).Distinct().ToList();
            if (!sunucular.Contains(aktifSunucu)) sunucular.Insert(0, aktifSunucu);
            foreach (string sunucu in sunucular)
            {
                var sunucuDugum = new TreeNode(sunucu) { ImageKey = Resources.StringTable.GetString403(), SelectedImageKey = Resources.StringTable.GetString403() };
                foreach (THesap h in liste.Where(x => x.SunucuAd == sunucu))
                {
                    // An account is active only on the active server with an email matching
                    // without case.
                    bool aktif = sunucu == aktifSunucu && string.Equals(h.Email, aktifEmail, StringComparison.OrdinalIgnoreCase);
                    // For the active account a non-empty active number overrides the stored one.
                    string no = aktif && aktifHesapNo.Length > 0 ? aktifHesapNo : h.HesapNo;
                    // Text is number plus separator when a number exists, then name or email; e.g.
                    // number "123" with an empty active name gives "123", the separator, then the
                    // email.
                    string metin = (no.Length > 0 ? no + Resources.StringTable.GetString401() : Resources.StringTable.GetString18()) + (aktif && aktifAd.Length > 0 ? aktifAd : h.Email);
                    // The account is stored as Tag so activating this node raises AccountSelected.
                    var hesapDugum = new TreeNode(metin) { Tag = h, ImageKey = Resources.StringTable.GetString759(), SelectedImageKey = Resources.StringTable.GetString759() };
                    if (aktif) hesapDugum.NodeFont = kalin;
                    sunucuDugum.Nodes.Add(hesapDugum);
                }
                // If no listed account on the active server has the active email, a bold node
                // built from the active values is put at the top; it has no Tag, so activating it
                // does nothing.
                if (sunucu == aktifSunucu
                    && !sunucuDugum.Nodes.Cast<TreeNode>().Any(n => n.Tag is THesap t && string.Equals(t.Email, aktifEmail, StringComparison.OrdinalIgnoreCase)))
                {
                    sunucuDugum.Nodes.Insert(0, new TreeNode((aktifHesapNo.Length > 0 ? aktifHesapNo + Resources.StringTable.GetString401() : Resources.StringTable.GetString18()) + (aktifAd.Length > 0 ? aktifAd : aktifEmail))
                    { ImageKey = Resources.StringTable.GetString759(), SelectedImageKey = Resources.StringTable.GetString759(), NodeFont = kalin });
                }
                ProfilesRoot.Nodes.Add(sunucuDugum);
                // Each server group is expanded so its accounts are visible right after a rebuild.
                sunucuDugum.Expand();
            }
            ProfilesRoot.Expand();
        }

        /// <summary>Sayfa ağacını klasör yollarına göre, betik yolundakileri ise klasörler düğümüne yeniden çizer.</summary>
        public void RebuildPathTree(IEnumerable<string> dosyalar, Func<string, string> sinif)
        {
            // Saved expanded state; pages and folders are both cleared and rebuilt in one
            // redraw-suppressed pass.
            bool acikti = PagesRoot.IsExpanded;
            NavTree.BeginUpdate();
            PagesRoot.Nodes.Clear();
            FoldersRoot.Nodes.Clear();
            // Paths IsScriptsPath accepts go under FoldersRoot; the rest are copied to a list so
            // later loops enumerate a fixed set.
            List<string> betikler = dosyalar.Where(ExpertCompiler.IsScriptsPath).ToList();
            dosyalar = dosyalar.Where(f => !ExpertCompiler.IsScriptsPath(f)).ToList();
            foreach (string yol in betikler)
            {
                string ad = Path.GetFileNameWithoutExtension(yol);
                string dur = FileExtensions.GetExtension(yol);
                // Script nodes are flat, with no folder hierarchy, and other extensions get a
                // different suffix string than in the file lists.
                FoldersRoot.Nodes.Add(new TreeNode(ad + (dur == global::App.FileExtensions.Mql4 ? Resources.StringTable.GetString3268() : dur == global::App.FileExtensions.Mql5 ? Resources.StringTable.GetString3267() : Resources.StringTable.GetString18()))
                { Tag = Resources.StringTable.GetString3264() + yol, ImageKey = Resources.StringTable.GetString444(), SelectedImageKey = Resources.StringTable.GetString444(), ToolTipText = yol });
            }
            // An empty folders group gets the same muted placeholder as the other groups.
            if (FoldersRoot.Nodes.Count == 0)
                FoldersRoot.Nodes.Add(new TreeNode(Translations.Translate(Resources.StringTable.GetString3269())) { ForeColor = ThemeManager.Palette.MutedText });

            var klasorler = new Dictionary<string, TreeNode>(StringComparer.OrdinalIgnoreCase);
            foreach (string yol in dosyalar)
            {
                // Same folder-building walk as in RebuildNestedFileTree, with page icons for the
                // folder nodes.
                string[] parcalar = yol.Split('\\');
                TreeNodeCollection hedef = PagesRoot.Nodes;
                string anahtar = Resources.StringTable.GetString18();
                for (int k = 0; k < parcalar.Length - 1; k++)
                {
                    anahtar = anahtar + parcalar[k] + Resources.StringTable.GetString2760();
                    TreeNode klasor;
                    if (!klasorler.TryGetValue(anahtar, out klasor))
                    {
                        klasor = new TreeNode(parcalar[k]) { ImageKey = Resources.StringTable.GetString371(), SelectedImageKey = Resources.StringTable.GetString371() };
                        klasorler[anahtar] = klasor;
                        hedef.Add(klasor);
                    }
                    hedef = klasor.Nodes;
                }
                string tur = sinif(yol);
                string ad = Path.GetFileNameWithoutExtension(yol);
                string dur = FileExtensions.GetExtension(yol);
                bool isaretli = tur == Resources.StringTable.GetString320();
                var dugum = new TreeNode(ad + (dur == global::App.FileExtensions.Mql4 ? Resources.StringTable.GetString3268() : dur == global::App.FileExtensions.Mql5 ? Resources.StringTable.GetString3267() : Resources.StringTable.GetString18()))
                {
                    // The page prefix makes activation raise PageActivated and lets
                    // GetSelectedPagePath return the path.
                    Tag = Resources.StringTable.GetString417() + yol,
                    ImageKey = isaretli ? Resources.StringTable.GetString320() : Resources.StringTable.GetString371(),
                    SelectedImageKey = isaretli ? Resources.StringTable.GetString320() : Resources.StringTable.GetString371(),
                    ToolTipText = yol + (tur != null && tur.Length > 4 ? Resources.StringTable.GetString327() + tur : Resources.StringTable.GetString18())
                };
                if (isaretli) dugum.ForeColor = ThemeManager.Palette.HighlightText;
                hedef.Add(dugum);
            }
            // A placeholder is added when no page exists, so PagesRoot has at least one child
            // after this.
            if (PagesRoot.Nodes.Count == 0)
                PagesRoot.Nodes.Add(new TreeNode(Translations.Translate(Resources.StringTable.GetString3269())) { ForeColor = ThemeManager.Palette.MutedText });
            NavTree.EndUpdate();
            // Because of the placeholder the count is never zero here, so PagesRoot is expanded
            // after every rebuild.
            if (acikti || PagesRoot.Nodes.Count > 0) PagesRoot.Expand();
            // Node tooltips are switched on here, so they show only once this method has run.
            NavTree.ShowNodeToolTips = true;
        }
    }
}
