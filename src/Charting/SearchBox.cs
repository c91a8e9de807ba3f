/*
 * Shows matching TSunucu entries in a SuggestionPopup placed under or above a borderless TextBox
 * with a flat drop-down button beside it. Each user edit goes to OnInputTextChanged, which clears
 * the selection, refilters settings.Sunucular through ShowMatches and restarts a 300 ms timer when
 * the trimmed text has at least three characters. The timer tick passes the text to
 * StartRemoteSearch, whose worker calls ServerLocator.ListServers and hands its result to
 * UiDispatch.BeginInvokeSafe; searchVersion, remoteQuery and remoteResults are the state shared
 * between that callback and ShowMatches. Enter or a mouse press in the popup ends in SelectItem,
 * which writes the name back, hides the popup and raises itemSelected.
 */
using App;
using ZalvaRa.Terminal;
using Resources;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Charting
{
    // Sunucu arama kutusu. Yazılan metin yerel listede hemen süzülür; en az üç karakterde
    // 300 ms sonra sunucu tarafında da (ThreadPool) aranır ve sonuçlar yerel eşleşmelere eklenir.
    public class SearchBox : UserControl
    {
        /// <summary>
        /// Multicast handler built by the AddItemSelected(Action&lt;TSunucu&gt;) overload;
        /// SelectItem invokes it only when its notify argument is true.
        /// </summary>
        private Action<TSunucu> itemSelected;
        /// <summary>
        /// Built by the parameterless-Action overload of AddItemSelected; invoked on Enter only
        /// when the popup has no selected entry.
        /// </summary>
        private Action enterPressed;
        private readonly TAyar settings;
        private readonly TextBox inputBox;
        private readonly Button dropButton;
        private readonly SuggestionPopup popup;
        private readonly System.Windows.Forms.Timer searchTimer;
        /// <summary>
        /// Raised around programmatic text writes so OnInputTextChanged neither clears the
        /// selection nor schedules a search.
        /// </summary>
        private bool suppressTextChanged;
        /// <summary>
        /// Each StartRemoteSearch increments this; a callback whose captured value no longer
        /// matches is discarded.
        /// </summary>
        private int searchVersion;
        /// <summary>
        /// Results of the last applied remote search, merged into the list only while the trimmed
        /// text equals remoteQuery, ignoring case.
        /// </summary>
        private List<TSunucu> remoteResults = new List<TSunucu>();
        private string remoteQuery = StringTable.GetString18();
        /// <summary>
        /// Set by SelectItem and reset to null on any user edit, so it reflects the text only until
        /// the user types again.
        /// </summary>
        private TSunucu selectedItem;

        public TSunucu GetSelectedItem()
        {
            return selectedItem;
        }

        private void SetSelectedItem(TSunucu item)
        {
            selectedItem = item;
        }

        public string GetQuery()
        {
            return inputBox.Text.Trim();
        }

        /// <summary>
        /// The button docks right at 20 px and the TextBox fills the rest; the padding insets both
        /// so the border drawn by OnBorderPaint stays visible.
        /// </summary>
        public SearchBox(TAyar settings)
        {
            this.settings = settings;
            BackColor = ThemeManager.currentTheme.Background;
            Padding = new Padding(3, 3, 0, 2);
            inputBox = new TextBox
            {
                BorderStyle = BorderStyle.None
            };
            dropButton = new Button
            {
                FlatStyle = FlatStyle.Flat,
                Text = StringTable.tb(),
                TabStop = false
            };
            popup = new SuggestionPopup();
            // A Forms timer ticks on the UI thread, so OnSearchTimerTick can read inputBox
            // directly.
            searchTimer = new System.Windows.Forms.Timer();
            dropButton.FlatAppearance.BorderSize = 0;
            dropButton.Dock = DockStyle.Right;
            dropButton.Width = 20;
            dropButton.Font = new System.Drawing.Font(StringTable.GetString13(), 8f);
            inputBox.Dock = DockStyle.Fill;
            base.Controls.Add(inputBox);
            base.Controls.Add(dropButton);
            dropButton.Click += this.OnDropButtonClick;
            inputBox.TextChanged += this.OnInputTextChanged;
            searchTimer.Interval = 300;
            searchTimer.Tick += this.OnSearchTimerTick;
            inputBox.KeyDown += this.OnInputKeyDown;
            inputBox.LostFocus += this.OnInputLostFocus;
            popup.AddItemChosen(this.OnPopupItemChosen);
            Paint += this.OnBorderPaint;
            // The popup is a separate top-level Form, not in Controls, so OnDisposed must dispose
            // it explicitly.
            Disposed += this.OnDisposed;
        }

        /// <summary>
        /// Forwards focus to the inner TextBox so focusing the control lets typing start at once.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            inputBox.Focus();
        }

        /// <summary>
        /// After the text is replaced, each character is appended separately, so TextChanged fires
        /// once per character; every change restarts the timer, and at most one remote search runs,
        /// 300 ms after the last append.
        /// </summary>
        public void SetInputText(string text)
        {
            inputBox.Focus();
            inputBox.Text = StringTable.GetString18();
            foreach (char c in text)
            {
                inputBox.AppendText(c.ToString());
            }
        }

        // Formun ve açıksa öneri listesinin görüntüsünü tek resimde birleştirip kaydeder;
        // yanına listenin durumunu ve içeriğini yazan bir metin dosyası bırakır.
        public void SaveSnapshot(Form form, string path)
        {
            // Example: form at (100,100) sized 800x600 and popup at (150,690) sized 200x230 give a
            // union from (100,100) to (900,920), 800x820; the form is drawn at (0,0), the popup at
            // (50,590), and uncovered areas stay DimGray.
            try
            {
                Rectangle formBounds = form.Bounds;
                Rectangle popupBounds = popup.Visible ? popup.Bounds : Rectangle.Empty;
                Rectangle totalBounds = popupBounds.IsEmpty ? formBounds : Rectangle.Union(formBounds, popupBounds);
                using (Bitmap image = new Bitmap(totalBounds.Width, totalBounds.Height))
                {
                    using (Graphics graphics = Graphics.FromImage(image))
                    {
                        graphics.Clear(Color.DimGray);
                        using (Bitmap formImage = new Bitmap(formBounds.Width, formBounds.Height))
                        {
                            Program.PaintControlToBitmap(form, formImage);
                            graphics.DrawImage(formImage, formBounds.X - totalBounds.X, formBounds.Y - totalBounds.Y);
                        }
                        if (!popupBounds.IsEmpty)
                        {
                            using (Bitmap popupImage = new Bitmap(popupBounds.Width, popupBounds.Height))
                            {
                                Program.PaintControlToBitmap(popup, popupImage);
                                graphics.DrawImage(popupImage, popupBounds.X - totalBounds.X, popupBounds.Y - totalBounds.Y);
                            }
                        }
                        image.Save(path);
                    }
                }
                // The companion text file records popup visibility, the item count and one
                // DescribeItem entry per item; any failure in image or text writing is logged and
                // swallowed, so callers see no exception.
                string infoPath = path + StringTable.Hk();
                File.WriteAllText(infoPath, StringTable.tC() + popup.Visible + StringTable.tc() + popup.Items.Count + StringTable.tD() + string.Join(StringTable.GetString333(), popup.Items.ConvertAll<string>(DescribeItem).ToArray()));
            }
            catch (Exception ex)
            {
                Program.LogException(ex);
            }
        }

        /// <summary>
        /// The text write happens while suppressTextChanged is set, so the TextChanged it raises
        /// cannot null the selectedItem assigned afterwards. With notify false the box is updated
        /// silently, and HidePopup also stops a pending search timer.
        /// </summary>
        public void SelectItem(TSunucu item, bool notify)
        {
            suppressTextChanged = true;
            inputBox.Text = item.Ad;
            inputBox.SelectionStart = inputBox.Text.Length;
            suppressTextChanged = false;
            this.SetSelectedItem(item);
            this.HidePopup();
            if (notify && itemSelected != null)
            {
                itemSelected(item);
            }
        }

        public void HidePopup()
        {
            searchTimer.Stop();
            if (popup.Visible)
            {
                popup.Hide();
            }
        }

        // Yerel sunucular metne göre süzülür; metin son uzak aramanın metniyle aynıysa o
        // sonuçlar da eklenir, değilse üç karakterden itibaren bekleyen arama için not gösterilir.
        private void ShowMatches(bool showAll)
        {
            // showAll ignores the typed text; the drop button and the Down key use it to list
            // everything.
            string query = showAll ? StringTable.GetString18() : inputBox.Text.Trim();
            List<TSunucu> matches = new List<TSunucu>();
            // Names are deduplicated ignoring case and local entries are added first, so a remote
            // "ALPHA" is dropped when a local "Alpha" exists.
            HashSet<string> seenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (TSunucu item in this.settings.Sunucular)
            {
                if (Matches(item, query) && seenNames.Add(item.Ad))
                {
                    matches.Add(item);
                }
            }
            if (query.Length >= 3 && string.Equals(query, remoteQuery, StringComparison.OrdinalIgnoreCase))
            {
                foreach (TSunucu remoteItem in this.remoteResults)
                {
                    if (seenNames.Add(remoteItem.Ad))
                    {
                        matches.Add(remoteItem);
                    }
                }
            }
            // The note appears only while the query has three or more characters and the remote
            // results answer some other text, i.e. a search is still awaited.
            this.ShowPopup(matches, query.Length >= 3 && !string.Equals(query, remoteQuery, StringComparison.OrdinalIgnoreCase) ? Translations.Translate(StringTable.td()) : null);
        }

        /// <summary>
        /// Case-insensitive substring test on Ad or Kurum; a null Kurum is replaced by a
        /// StringTable string before the test, and a zero-length query matches every entry.
        /// </summary>
        private static bool Matches(TSunucu item, string query)
        {
            return query.Length == 0 || (item.Ad.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0 || (item.Kurum ?? StringTable.GetString18()).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Hides instead of showing an empty frame when there are neither items nor a note.
        /// Otherwise the popup, as wide as this control, goes below it in screen coordinates and
        /// flips above when it would pass the working-area bottom: control top 976, bottom 1000,
        /// height 222, area bottom 1040 gives 1222 &gt; 1040, so y = 976 − 222 = 754.
        /// </summary>
        private void ShowPopup(List<TSunucu> items, string note)
        {
            if (items.Count == 0 && note == null)
            {
                this.HidePopup();
                return;
            }
            popup.SetItems(items, note);
            Point location = PointToScreen(new Point(0, Height));
            Rectangle workingArea = Screen.FromControl(this).WorkingArea;
            int width = Width;
            int height = popup.GetDesiredHeight();
            if (location.Y + height > workingArea.Bottom)
            {
                location.Y = PointToScreen(Point.Empty).Y - height;
            }
            // X is pulled left so the popup's right edge does not pass the working area's right
            // edge.
            popup.Bounds = new Rectangle(Math.Min(location.X, workingArea.Right - width), location.Y, width, height);
            if (!popup.Visible)
            {
                popup.Show(FindForm());
                // Mono ignores ShowWithoutActivation and focuses the shown list, so the typing goes
                // back to the box.
                inputBox.Focus();
            }
        }

        // Her aramaya bir numara verilir; sonuç yalnız bu numara hâlâ en sonuncuysa ve
        // metin o arada değişmediyse kullanılır.
        private void StartRemoteSearch(string query)
        {
            // The version is taken before queueing so the callback can compare it with the latest
            // one. Worker exceptions are caught and kept only as their message.
            int version = ++searchVersion;
            ThreadPool.QueueUserWorkItem(delegate (object state)
            {
                List<TSunucu> results = null;
                string error = null;
                try
                {
                    results = ServerLocator.ListServers(this.settings, query);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                UiDispatch.BeginInvokeSafe(this, delegate
                {
                    // Example: typing "abc" starts search 1, then "abcd" starts search 2; when
                    // search 1 returns, 1 ≠ 2 and its result is ignored. A text change with no new
                    // search is also rejected by the text comparison.
                    if (version != searchVersion || inputBox.Text.Trim() != query)
                    {
                        return;
                    }
                    remoteQuery = query;
                    // On failure results is null, so remoteResults becomes empty while remoteQuery
                    // still advances, and ShowMatches drops the pending note.
                    remoteResults = results ?? new List<TSunucu>();
                    ShowMatches(false);
                    if (error != null)
                    {
                        // When ShowMatches hid the popup because nothing matched, the error note
                        // is shown over an empty list instead of the stale items.
                        ShowPopup(popup.Visible ? popup.Items : new List<TSunucu>(), Translations.Translate(StringTable.GetString4959()));
                        return;
                    }
                    if (popup.Visible && popup.Items.Count > 0)
                    {
                        return;
                    }
                    // Reached only when the search succeeded but nothing is visible; an empty list
                    // with this translated note keeps the popup open.
                    this.ShowPopup(new List<TSunucu>(), Translations.Translate(StringTable.GetString4960()));
                });
            });
        }

        /// <summary>
        /// Toggles the popup; opening lists every entry and returns focus to the TextBox.
        /// </summary>
        private void OnDropButtonClick(object sender, EventArgs e)
        {
            if (popup.Visible)
            {
                this.HidePopup();
                return;
            }
            this.ShowMatches(true);
            inputBox.Focus();
        }

        /// <summary>
        /// Stopping and restarting the timer on each edit delays the search until typing pauses for
        /// 300 ms; below three trimmed characters the timer stays stopped.
        /// </summary>
        private void OnInputTextChanged(object sender, EventArgs e)
        {
            if (suppressTextChanged)
            {
                return;
            }
            this.SetSelectedItem(null);
            searchTimer.Stop();
            this.ShowMatches(false);
            if (inputBox.Text.Trim().Length >= 3)
            {
                searchTimer.Start();
            }
        }

        private void OnSearchTimerTick(object sender, EventArgs e)
        {
            // Stopping first makes the periodic timer fire once per pause.
            searchTimer.Stop();
            this.StartRemoteSearch(inputBox.Text.Trim());
        }

        /// <summary>
        /// Down opens the full list when hidden, otherwise moves down; Up and Escape are handled
        /// only while the popup is visible and otherwise keep the TextBox's default behaviour.
        /// </summary>
        private void OnInputKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down)
            {
                if (!popup.Visible)
                {
                    this.ShowMatches(true);
                }
                else
                {
                    popup.MoveSelection(1);
                }
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Up && popup.Visible)
            {
                popup.MoveSelection(-1);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Escape && popup.Visible)
            {
                this.HidePopup();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                // SuppressKeyPress keeps the Enter keystroke from reaching the TextBox. A
                // highlighted popup entry takes priority over the enterPressed handlers.
                e.SuppressKeyPress = true;
                if (popup.Visible && popup.GetSelectedItem() != null)
                {
                    this.SelectItem(popup.GetSelectedItem(), true);
                }
                else if (enterPressed != null)
                {
                    enterPressed();
                }
            }
        }

        // Odak kaybında liste hemen değil, kuyruktaki mesajlardan sonra kapatılır;
        // odak o arada kutuya döndüyse liste açık kalır.
        private void OnInputLostFocus(object sender, EventArgs e)
        {
            BeginInvoke(new Action(this.HideIfUnfocused));
        }

        /// <summary>
        /// Focus is returned to the TextBox after the selection so typing can continue.
        /// </summary>
        private void OnPopupItemChosen(TSunucu item)
        {
            this.SelectItem(item, true);
            inputBox.Focus();
        }

        /// <summary>
        /// Draws a solid border around the client rectangle in a theme-chosen color.
        /// </summary>
        private void OnBorderPaint(object sender, PaintEventArgs e)
        {
            ControlPaint.DrawBorder(e.Graphics, base.ClientRectangle, ThemeManager.SelectByTheme(ThemeManager.SelectByTheme(SystemColors.ActiveBorder, ThemeManager.DarkPalette.Border), ThemeManager.DarkPalette.Border), ButtonBorderStyle.Solid);
        }

        private void OnDisposed(object sender, EventArgs e)
        {
            popup.Dispose();
            searchTimer.Dispose();
        }

        /// <summary>
        /// Runs through BeginInvoke from OnInputLostFocus, so the Focused check sees where focus
        /// ended up.
        /// </summary>
        private void HideIfUnfocused()
        {
            if (!inputBox.Focused)
            {
                this.HidePopup();
            }
        }

        /// <summary>
        /// Forms one entry of the snapshot text from Ad, Kurum and Tur joined by StringTable
        /// separators.
        /// </summary>
        private static string DescribeItem(TSunucu item)
        {
            return item.Ad + StringTable.GetString172() + item.Kurum + StringTable.GetString333() + item.Tur + StringTable.GetString174();
        }

        /// <summary>
        /// Handlers are combined into a multicast delegate, and each one runs in registration
        /// order.
        /// </summary>
        public void AddItemSelected(Action<TSunucu> handler)
        {
            itemSelected = (Action<TSunucu>)Delegate.Combine(itemSelected, handler);
        }

        public void RemoveItemSelected(Action<TSunucu> handler)
        {
            itemSelected = (Action<TSunucu>)Delegate.Remove(itemSelected, handler);
        }

        /// <summary>
        /// This overload registers on enterPressed, not on itemSelected.
        /// </summary>
        public void AddItemSelected(Action handler)
        {
            enterPressed = (Action)Delegate.Combine(enterPressed, handler);
        }

        public void RemoveItemSelected(Action handler)
        {
            enterPressed = (Action)Delegate.Remove(enterPressed, handler);
        }
    }
}
