/*
 * Builds a Windows Forms dialog that edits and sends orders for one instrument through the API
 * session. The constructor creates every control, wires change handlers and a 250 ms timer, and on
 * Load runs ApplyInstrument and then SelectTab. SelectTab rebuilds the content panel for the
 * chosen tab. Field changes, timer ticks and tab switches go through UpdateSummary, UpdateButtons
 * and UpdateProfitHints, which share the instrument, quantityScale, busy and lastValues state.
 * SubmitOrder turns the current tab into an endpoint, verb and body, calls the API on a pool
 * thread, then reports the result back on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using App;
using ZalvaRa.Terminal;
using Resources;

namespace Charting {
    public class TradeForm : Form {
        /// <summary>
        /// Static, so one setting covers every open TradeForm. When true, a successful submission
        /// leaves the form open instead of closing it.
        /// </summary>
        public static Boolean KeepOpen;

        /// <summary>
        /// Receives the description, error and elapsed milliseconds of each finished request,
        /// whether it failed or not.
        /// </summary>
        private readonly OrderLog orderLog;

        /// <summary>
        /// Supplies the permission checks used for button enabling and the apiClient that
        /// SubmitOrder calls off the UI thread.
        /// </summary>
        private readonly ApiSession session;

        /// <summary>
        /// LoadSymbols copies its sorted instruments while holding SyncRoot, and profit hints take
        /// their conversion factor from it.
        /// </summary>
        private readonly InstrumentSet instruments;

        /// <summary>
        /// Its SonLot map holds the last quantity in lots per instrument DefaultName. Basic mode
        /// reads it as the default quantity, and the GetString709 tab writes it on submit.
        /// </summary>
        private readonly TAyar settings;

        /// <summary>
        /// Fixed at construction. It decides which tabs exist, whether the symbol picker is shown,
        /// and where ApplyInstrument takes initial values from.
        /// </summary>
        private readonly OrderMode mode;

        /// <summary>
        /// Order or position fields read by key through JsonHelper. Advanced and Expert mode take
        /// their initial values, titles and request ids from it.
        /// </summary>
        private readonly Dictionary<String, Object> order;

        /// <summary>
        /// The instrument currently being traded. The symbolBox selection handler replaces it, and
        /// most update methods return early while it is null.
        /// </summary>
        private Instrument instrument;

        private readonly Panel tabPanel;

        private readonly Panel contentPanel;

        private readonly PriceChart chart;

        private readonly List<Button> tabButtons;

        /// <summary>
        /// Key of the shown tab, taken from the first element of a BuildTabs row. It is compared
        /// against StringTable keys to choose fields, buttons and request shape.
        /// </summary>
        private String currentTab;

        private readonly ComboBox symbolBox;

        private readonly NumericUpDown quantityBox;

        private readonly NumericUpDown priceBox;

        private readonly NumericUpDown limitPriceBox;

        private readonly NumericUpDown stopLossBox;

        private readonly NumericUpDown takeProfitBox;

        private readonly Label quantityUnitLabel;

        private readonly Label stopLossHint;

        private readonly Label takeProfitHint;

        private readonly ComboBox expiryBox;

        private readonly DateTimePicker expiryPicker;

        private readonly Label quoteLabel;

        private readonly Button sellButton;

        private readonly Button buyButton;

        private readonly Button actionButton;

        private readonly Label statusLabel;

        /// <summary>
        /// Ticks every 250 ms and calls UpdateSummary, which keeps the quote text and button states
        /// current.
        /// </summary>
        private readonly System.Windows.Forms.Timer refreshTimer;

        /// <summary>
        /// Holds the input rows that AddField places during SelectTab. quotePanel below it hosts
        /// quoteLabel.
        /// </summary>
        private readonly OrderPanel fieldsPanel;

        private readonly OrderPanel quotePanel;

        /// <summary>
        /// Container that AddField writes into. SelectTab sets it to fieldsPanel while building
        /// rows; at null AddField falls back to contentPanel.
        /// </summary>
        private Control fieldHost;

        /// <summary>
        /// Last value each numeric box reported through ValueChanged. CurrentValue returns it while
        /// that box has focus.
        /// </summary>
        private readonly Dictionary<NumericUpDown, Decimal> lastValues;

        /// <summary>
        /// Factor between lots and the number shown in quantityBox. It is 1 unless
        /// Formatter.IsScaled and the multiplier is positive; with multiplier 100000, 0.5 lots
        /// shows as 50000.
        /// </summary>
        private Decimal quantityScale;

        /// <summary>
        /// Set once every entry of symbolList is in symbolBox. After that, LoadSymbols returns at
        /// once.
        /// </summary>
        private Boolean symbolsLoaded;

        /// <summary>
        /// Number of symbolList entries already added to symbolBox. The next batch starts here.
        /// </summary>
        private Int32 loadedCount;

        /// <summary>
        /// Snapshot of the sorted instruments, taken on the first LoadSymbols call and kept
        /// afterwards.
        /// </summary>
        private Instrument[] symbolList;

        /// <summary>
        /// Y position of the next AddField row. SelectTab resets it to 12 and each row adds 28.
        /// </summary>
        private Int32 nextRow;

        /// <summary>
        /// True from the start of a request until its UI callback runs. It blocks a second
        /// SubmitOrder and disables the trade buttons through canTrade.
        /// </summary>
        private Boolean busy;

        /// <summary>
        /// Shows the full status text when SetStatus's ellipsis truncates the label.
        /// </summary>
        private readonly ToolTip statusTip;

        /// <summary>
        /// Basic shows the symbol picker and four tabs with their initial values from settings.
        /// Advanced and Expert show two tabs each and preload values from the order dictionary.
        /// </summary>
        public enum OrderMode {
            Basic = 0,

            Advanced = 1,

            Expert = 2
        }

        /// <summary>
        /// Double-buffered panel that paints a one-pixel border in the theme's border color around
        /// its client area.
        /// </summary>
        public class OrderPanel : Panel {
            protected override void OnPaint(PaintEventArgs e) {
                base.OnPaint(e);
                using (Pen pen = new Pen(ThemeManager.currentTheme.Border)) {
                    // Width - 1 and Height - 1 keep the right and bottom edges of the rectangle
                    // inside the drawable area.
                    e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
                }
            }

            public OrderPanel() {
                DoubleBuffered = true;
                BackColor = ThemeManager.currentTheme.Background;
            }

            protected override void OnResize(EventArgs e) {
                base.OnResize(e);
                // Invalidating on resize repaints the whole panel, so the border is drawn again at
                // the new edges.
                Invalidate();
            }
        }

        /// <summary>
        /// Each row is {key, caption, icon name}. One flat button is made per row, stacked down the
        /// tab panel, and clicking it calls SelectTab with that row's key.
        /// </summary>
        private void BuildTabs(String initialTab) {
            String[][] tabs;
            if (mode == OrderMode.Basic) {
                tabs = new[] {
                                      new[] { StringTable.GetString709(), StringTable.GetString655(), StringTable.GetString261() },
                                      new[] { StringTable.GetString987(), StringTable.GetString2462(), StringTable.GetString121() },
                                      new[] { StringTable.GetString2463(), StringTable.GetString2464(), StringTable.GetString121() },
                                      new[] { StringTable.GetString2465(), StringTable.GetString2466(), StringTable.GetString121() }
                                  };
            } else if (mode == OrderMode.Advanced) {
                tabs = new[] {
                                      new[] { StringTable.GetString1426(), StringTable.GetString680(), StringTable.GetString763() },
                                      new[] { StringTable.GetString1427(), StringTable.GetString2467(), StringTable.GetString296() }
                                  };
            } else {
                tabs = new[] {
                                      new[] { StringTable.GetString1428(), StringTable.GetString2468(), StringTable.GetString296() },
                                      new[] { StringTable.GetString1425(), StringTable.GetString2469(), StringTable.GetString320() }
                                  };
            }

            Int32 top = 8;
            foreach (String[] tab in tabs) {
                String key = tab[0];
                // Tag keeps the key, and SelectTab compares it with the selected tab to highlight
                // the active button.
                var button = new Button {
                    Text = StringTable.GetString21() + Translations.Translate(tab[1]),
                    Tag = key,
                    Image = IconFactory.GetIcon(tab[2]),
                    ImageAlign = ContentAlignment.MiddleLeft,
                    TextAlign = ContentAlignment.MiddleLeft,
                    TextImageRelation = TextImageRelation.ImageBeforeText,
                    FlatStyle = FlatStyle.Flat,
                    Bounds = new Rectangle(4, top, 197, 34),
                    Font = new Font(StringTable.GetString13(), 10F),
                    Cursor = Cursors.Hand
                };
                button.FlatAppearance.BorderSize = 0;
                button.FlatAppearance.MouseOverBackColor = ThemeManager.SelectByTheme(Color.FromArgb(229, 229, 229), ThemeManager.DarkPalette.Hover);
                // key is declared inside the foreach body, so each delegate captures its own row's
                // key rather than the last one.
                button.Click += delegate {
                    SelectTab(key);
                };
                tabPanel.Controls.Add(button);
                tabButtons.Add(button);
                // A 34 px button plus a 3 px gap, so rows sit at 8, 45, 82 and 119.
                top += 37;
            }

            // Only a null initialTab falls back to the first row's key. Any non-null value is used
            // as given.
            currentTab = initialTab ?? tabs[0][0];
        }

        /// <summary>
        /// Basic mode only. Adds instruments to symbolBox in batches of 100. With loadAll false,
        /// one batch is added and the next call is queued, so 250 instruments arrive as 100, 100
        /// and 50 over three message-loop passes. With loadAll true, the do-while adds every
        /// remaining batch at once.
        /// </summary>
        private void LoadSymbols(Boolean loadAll) {
            if (symbolsLoaded || mode != OrderMode.Basic || IsDisposed) {
                return;
            }

            // The copy is made once under the set's SyncRoot lock. Later batches read from this
            // array, not from the live set.
            if (symbolList == null) {
                lock (instruments.SyncRoot) {
                    symbolList = new List<Instrument>(instruments.SortedInstruments).ToArray();
                }

                loadedCount = 0;
            }

            symbolBox.BeginUpdate();
            try {
                do {
                    Int32 count = Math.Min(100, symbolList.Length - loadedCount);
                    if (count > 0) {
                        Object[] batch = new Object[count];
                        Array.Copy(symbolList, loadedCount, batch, 0, count);
                        symbolBox.Items.AddRange(batch);
                        loadedCount += count;
                    }
                } while (loadAll && loadedCount < symbolList.Length);

                // When ApplyInstrument seeded an empty box with the current instrument, the full
                // load leaves one extra item at index 0. The count check spots that case; the seed
                // is then removed and the same instrument is selected from the full list.
                if (loadedCount >= symbolList.Length) {
                    symbolsLoaded = true;
                    if (symbolBox.Items.Count == symbolList.Length + 1) {
                        // The instrument is captured before RemoveAt, so the same reference is
                        // selected again afterwards.
                        Instrument selected = instrument;
                        symbolBox.Items.RemoveAt(0);
                        symbolBox.SelectedItem = selected;
                    }
                }
            } finally {
                // EndUpdate sits in finally, so drawing resumes even if AddRange throws.
                symbolBox.EndUpdate();
            }

            if (!symbolsLoaded) {
                // The next batch is queued instead of looped, so the message loop runs between
                // batches.
                BeginInvoke(new Action(() => LoadSymbols(false)));
            }
        }

        /// <summary>
        /// Called on Load and when symbolBox picks a different instrument. It sets the chart quote,
        /// the precision of the price boxes, the quantity box's scale, step and range, and the
        /// initial values for the mode, then refreshes the unit label, the title and the summary.
        /// </summary>
        private void ApplyInstrument() {
            if (instrument == null) {
                return;
            }

            // The picker gets a single seed item so it can show the selection before LoadSymbols
            // fills it. LoadSymbols later removes this item.
            if (mode == OrderMode.Basic && symbolBox.Items.Count == 0) {
                symbolBox.Items.Add(instrument);
                symbolBox.SelectedItem = instrument;
            }

            chart.SelectedQuote = instrument;
            // One tick of the last shown digit. For example, Decimals 5 gives an increment of
            // 0.00001.
            Decimal step = (Decimal)Math.Pow(10, -instrument.Decimals);
            foreach (var box in new[] {
                                   priceBox,
                                   limitPriceBox,
                                   stopLossBox,
                                   takeProfitBox
                               }) {
                box.DecimalPlaces = instrument.Decimals;
                box.Increment = step;
            }

            quantityScale = Formatter.IsScaled && instrument.Multiplier > 0 ? (Decimal)instrument.Multiplier : 1;
            // The minimum drops to 0 here and the final minimum is set only after the initial
            // values. Until then, SetQuantity's clamp has 0 as its lower bound.
            quantityBox.Minimum = 0;
            // One lot step in display units. The step is MinStep when it lies in (0, 1), otherwise
            // 0.01; for example 0.01 with scale 100000 gives 1000.
            quantityBox.Increment = (Decimal)(instrument.MinStep > 0 && instrument.MinStep < 1 ? instrument.MinStep : 0.01) * quantityScale;
            Int32 places;
            // Counts the decimal places the increment needs, up to 6. For 0.05, the remainders at
            // 1 and 10 are nonzero and the one at 100 is zero, so places becomes 2.
            for (places = 0; places < 6 && Decimal.Remainder(quantityBox.Increment * (Decimal)Math.Pow(10, places), 1) != 0; places++) {
            }

            // Unscaled quantities always show two decimals. Scaled ones use the counted places and
            // get thousands separators.
            quantityBox.DecimalPlaces = quantityScale == 1 ? 2 : places;
            quantityBox.ThousandsSeparator = quantityScale != 1;
            // Upper limit is the lot size, at least 0.01, in display units.
            quantityBox.Maximum = (Decimal)Math.Max(instrument.LotSize, 0.01) * quantityScale;
            if (mode == OrderMode.Advanced) {
                // In Advanced mode, the order's quantity field replaces the lot-size limit and
                // also becomes the initial quantity.
                quantityBox.Maximum = (Decimal)JsonHelper.GetDouble(order, StringTable.GetString353()) * quantityScale;
                SetQuantity(JsonHelper.GetDouble(order, StringTable.GetString353()));
                stopLossBox.Value = Clamp((Decimal)JsonHelper.GetDouble(order, StringTable.GetString668()), stopLossBox);
                takeProfitBox.Value = Clamp((Decimal)JsonHelper.GetDouble(order, StringTable.GetString669()), takeProfitBox);
            } else if (mode == OrderMode.Expert) {
                SetQuantity(JsonHelper.GetDouble(order, StringTable.GetString353()));
                priceBox.Value = Clamp((Decimal)JsonHelper.GetDouble(order, StringTable.GetString659()), priceBox);
                limitPriceBox.Value = Clamp((Decimal)JsonHelper.GetDouble(order, StringTable.GetString1243()), limitPriceBox);
                stopLossBox.Value = Clamp((Decimal)JsonHelper.GetDouble(order, StringTable.GetString668()), stopLossBox);
                takeProfitBox.Value = Clamp((Decimal)JsonHelper.GetDouble(order, StringTable.GetString669()), takeProfitBox);
                // The expiry field is read as seconds, and FromUnixMs gets it times 1000. A
                // positive value selects expiry option 2, the one GetExpiry maps straight to the
                // picker value.
                Int64 expiry = (Int64)JsonHelper.GetDouble(order, StringTable.GetString1244());
                if (expiry > 0) {
                    expiryBox.SelectedIndex = 2;
                    expiryPicker.Value = TimeFrames.FromUnixMs(expiry * 1000).ToLocalTime();
                }
            } else {
                Double lastLot;
                // Uses the saved SonLot quantity when it is positive. Otherwise it uses MinStep,
                // at least 0.01.
                SetQuantity(settings.SonLot.TryGetValue(instrument.DefaultName, out lastLot) && lastLot > 0 ? lastLot : Math.Max(instrument.MinStep, 0.01));
                // The price box is prefilled with Bid only when a positive Bid is known.
                if (instrument.Bid > 0) {
                    priceBox.Value = Clamp((Decimal)instrument.Bid, priceBox);
                }
            }

            // Final minimum is one MinStep, or 0.01 when MinStep is not positive, in display
            // units. It is capped at Maximum so the range never inverts.
            quantityBox.Minimum = Math.Min(quantityBox.Maximum, (Decimal)(instrument.MinStep > 0 ? instrument.MinStep : 0.01) * quantityScale);
            // When scaled, the label shows the base currency or a translated fallback. Otherwise
            // it shows multiplier times the shown quantity with no decimals, so 0.5 lots at
            // multiplier 100000 reads 50000 before the currency.
            quantityUnitLabel.Text = quantityScale != 1 ? instrument.BaseCurrency.Length > 0 ? instrument.BaseCurrency : Translations.Translate(StringTable.GetString2470()) : Formatter.FormatFixed(instrument.Multiplier * (Double)quantityBox.Value, 0) + StringTable.GetString323() + (instrument.BaseCurrency.Length > 0 ? instrument.BaseCurrency : StringTable.GetString18());
            UpdateTitle();
            UpdateSummary();
        }

        /// <summary>
        /// Keeps a value within the box's range. Assigning NumericUpDown.Value outside
        /// Minimum..Maximum throws ArgumentOutOfRangeException.
        /// </summary>
        private static Decimal Clamp(Decimal value, NumericUpDown box) {
            return Math.Max(box.Minimum, Math.Min(box.Maximum, value));
        }

        /// <summary>
        /// Sets the window title for the mode. Basic uses the instrument name and suffix; Advanced
        /// uses order fields and the formatted field 1239 price; Expert uses ShortOrderId and the
        /// order type. Callers must have a non-null instrument.
        /// </summary>
        private void UpdateTitle() {
            if (mode == OrderMode.Basic) {
                Text = Translations.Translate(StringTable.GetString1204()) + StringTable.GetString401() + instrument.Name + (instrument.Suffix.Length > 0 ? StringTable.GetString169() + instrument.Suffix : StringTable.GetString18());
                return;
            }

            if (mode == OrderMode.Advanced) {
                Text = Translations.Translate(StringTable.GetString2471()) + StringTable.GetString666() + JsonHelper.GetString(order, StringTable.GetString662()) + StringTable.GetString323() + JsonHelper.GetString(order, StringTable.GetString654()).ToLowerInvariant() + StringTable.GetString323() + FormatQuantity(JsonHelper.GetDouble(order, StringTable.GetString353())) + StringTable.GetString323() + instrument.Name + StringTable.GetString323() + instrument.FormatPrice(JsonHelper.GetDouble(order, StringTable.GetString1239()));
                return;
            }

            Text = Translations.Translate(StringTable.GetString1204()) + StringTable.GetString666() + ShortOrderId + StringTable.GetString323() + CaseConverter.ToSpacedWords(JsonHelper.GetString(order, StringTable.GetString658())) + StringTable.GetString323() + FormatQuantity(JsonHelper.GetDouble(order, StringTable.GetString353())) + StringTable.GetString323() + instrument.Name + StringTable.GetString323() + instrument.FormatPrice(JsonHelper.GetDouble(order, StringTable.GetString659()));
        }

        /// <summary>
        /// The order id field cut to its first 10 characters, or the whole id when it is shorter.
        /// </summary>
        private String ShortOrderId {
            get {
                String id = JsonHelper.GetString(order, StringTable.GetString661());
                return id.Length > 10 ? id.Substring(0, 10) : id;
            }
        }

        /// <summary>
        /// Adds one row: a right-aligned caption in a 110 px column at x 4, the field at x 122, and
        /// an optional hint 8 px past the field's right edge. The label sits 3 px lower so its text
        /// lines up with the input.
        /// </summary>
        private void AddField(String caption, Control field, Control hint) {
            Control host = fieldHost ?? contentPanel;
            Label label = new Label {
                Text = Translations.Translate(caption) + StringTable.GetString703(),
                AutoSize = false,
                Bounds = new Rectangle(4, nextRow + 3, 110, 18),
                TextAlign = ContentAlignment.MiddleRight
            };
            host.Controls.Add(label);
            field.Location = new Point(122, nextRow);
            host.Controls.Add(field);
            if (hint != null) {
                hint.Location = new Point(field.Right + 8, nextRow + 3);
                host.Controls.Add(hint);
            }

            nextRow += 28;
        }

        /// <summary>
        /// Rebuilds the content panel for a tab. It highlights the tab button, adds the field rows
        /// the tab uses, fits the quote panel and buttons below them, then refreshes the price
        /// default, summary, buttons and hints. The boxes are long-lived instances that are only
        /// removed and re-added, so their values carry over between tabs.
        /// </summary>
        private void SelectTab(String tab) {
            currentTab = tab;
            contentPanel.SuspendLayout();
            contentPanel.Controls.Clear();
            fieldsPanel.Controls.Clear();
            quotePanel.Controls.Clear();
            nextRow = 12;
            fieldHost = fieldsPanel;
            // The picker fills the content width less the 122 px label column and 32 px of
            // margins, but never goes below 160.
            symbolBox.Width = Math.Max(160, contentPanel.ClientSize.Width - 20 - 122 - 12);
            foreach (Button button in tabButtons) {
                Boolean active = (String)button.Tag == tab;
                button.BackColor = active ? ThemeManager.currentTheme.Background : ThemeManager.SelectByTheme(Color.FromArgb(243, 243, 243), ThemeManager.DarkPalette.Surface);
                button.FlatAppearance.BorderSize = active ? 1 : 0;
                button.FlatAppearance.BorderColor = Color.FromArgb(200, 200, 200);
            }

            Boolean basic = mode == OrderMode.Basic;
            // These four tab keys get the price, limit price and expiry rows.
            Boolean priced = tab == StringTable.GetString987() || tab == StringTable.GetString2463() || tab == StringTable.GetString2465() || tab == StringTable.GetString1428();
            if (basic) {
                AddField(StringTable.GetString0(), symbolBox, null);
            }

            // The GetString1427 and GetString1425 tabs have no quantity row.
            if (tab != StringTable.GetString1427() && tab != StringTable.GetString1425()) {
                AddField(Formatter.ApplyMask(StringTable.GetString1187()), quantityBox, quantityUnitLabel);
            }

            if (priced) {
                AddField(StringTable.GetString499(), priceBox, null);
                // && binds tighter than ||. The limit box is enabled on the GetString2465 tab in
                // every case, and on the GetString1428 tab only when the order type field contains
                // CaseConverter's marker. Otherwise the row is shown disabled.
                Boolean hasLimit = tab == StringTable.GetString2465() || tab == StringTable.GetString1428() && CaseConverter.ContainsMarker(JsonHelper.GetString(order, StringTable.GetString658()));
                limitPriceBox.Enabled = hasLimit;
                AddField(StringTable.GetString2472(), limitPriceBox, null);
            }

            // The GetString1426 and GetString1425 tabs have no stop-loss or take-profit rows.
            if (tab != StringTable.GetString1426() && tab != StringTable.GetString1425()) {
                AddField(StringTable.GetString2146(), stopLossBox, stopLossHint);
                AddField(StringTable.GetString2145(), takeProfitBox, takeProfitHint);
            }

            if (priced) {
                // Composite row: expiry combo at x 0, caption label from x 74, picker at x 185.
                // The initial width of 320 is overwritten with 290 just below.
                Panel expiryRow = new Panel {
                    Width = 320,
                    Height = 24
                };
                expiryRow.Width = 290;
                expiryBox.Location = new Point(0, 0);
                expiryRow.Controls.Add(expiryBox);
                Label expiryLabel = new Label {
                    Text = Translations.Translate(StringTable.GetString2473()) + StringTable.GetString703(),
                    AutoSize = false,
                    Bounds = new Rectangle(74, 4, 108, 16),
                    TextAlign = ContentAlignment.MiddleRight
                };
                expiryRow.Controls.Add(expiryLabel);
                expiryPicker.Location = new Point(185, 0);
                expiryRow.Controls.Add(expiryPicker);
                AddField(StringTable.GetString1224(), expiryRow, null);
            }

            if (tab == StringTable.GetString709()) {
                // The GetString709 tab adds an underlined, link-coloured note as its last row.
                Label note = new Label {
                    Text = Translations.Translate(StringTable.GetString2474()),
                    AutoSize = true,
                    ForeColor = ThemeManager.currentTheme.Link,
                    Font = new Font(Font, FontStyle.Underline)
                };
                AddField(StringTable.GetString2475(), note, null);
            }

            // Cleared so any AddField after layout would place into contentPanel, not fieldsPanel.
            fieldHost = null;
            Int32 width = contentPanel.ClientSize.Width - 20;
            // The panel height covers every row added plus 8 px.
            fieldsPanel.Bounds = new Rectangle(0, 0, width, nextRow + 8);
            fieldsPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            contentPanel.Controls.Add(fieldsPanel);
            // Buttons start above a 30 px button row and the 28 px status label at the bottom of
            // the content area.
            Int32 buttonTop = contentPanel.ClientSize.Height - 30 - 28;
            // The quote panel runs from 10 px below the fields to 12 px above the buttons, at
            // least 72 px high. For example, with a client height of 395 and fields ending at 150,
            // buttonTop is 337 and the panel is 165 px high.
            quotePanel.Bounds = new Rectangle(0, fieldsPanel.Bottom + 10, width, Math.Max(72, buttonTop - 12 - (fieldsPanel.Bottom + 10)));
            quotePanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            contentPanel.Controls.Add(quotePanel);
            quoteLabel.Dock = DockStyle.Fill;
            quotePanel.Padding = new Padding(1);
            quotePanel.Controls.Add(quoteLabel);
            // When the 72 px minimum pushes the quote panel past the buttons, the buttons move to
            // 12 px below it.
            if (buttonTop < quotePanel.Bottom + 12) {
                buttonTop = quotePanel.Bottom + 12;
            }

            sellButton.Visible = buyButton.Visible = actionButton.Visible = false;
            // These four tabs get a sell and buy pair, each half the width less 8, with a 16 px
            // gap. Every other tab gets the single full-width action button.
            if (tab == StringTable.GetString709() || tab == StringTable.GetString987() || tab == StringTable.GetString2463() || tab == StringTable.GetString2465()) {
                sellButton.Bounds = new Rectangle(0, buttonTop, width / 2 - 8, 26);
                buyButton.Bounds = new Rectangle(width / 2 + 8, buttonTop, width / 2 - 8, 26);
                sellButton.Text = Translations.Translate(tab == StringTable.GetString709() ? StringTable.GetString2477() : StringTable.GetString2476());
                buyButton.Text = Translations.Translate(tab == StringTable.GetString709() ? StringTable.GetString2479() : StringTable.GetString2478());
                sellButton.Visible = buyButton.Visible = true;
                contentPanel.Controls.Add(sellButton);
                contentPanel.Controls.Add(buyButton);
            } else {
                actionButton.Bounds = new Rectangle(0, buttonTop, width, 26);
                actionButton.Visible = true;
                contentPanel.Controls.Add(actionButton);
            }

            // Forces a 30 px height and the shared top, overriding the 26 px set in the Bounds
            // above.
            foreach (Button button in new[] {
                                         sellButton,
                                         buyButton,
                                         actionButton
                                     }) {
                button.Height = 30;
                button.Top = buttonTop;
            }

            // Bottom anchors keep the buttons and the status label at the bottom edge when the
            // form is resized.
            actionButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            sellButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buyButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            statusLabel.Bounds = new Rectangle(0, buttonTop + 31, width, 28);
            statusLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // Each tab switch clears the previous status text.
            statusLabel.Text = StringTable.GetString18();
            contentPanel.Controls.Add(statusLabel);
            contentPanel.ResumeLayout();
            // On the three pending-price tabs, an empty price box takes the current Bid when a
            // positive Bid is known.
            if (tab == StringTable.GetString987() || tab == StringTable.GetString2463() || tab == StringTable.GetString2465()) {
                if (instrument != null && instrument.Bid > 0 && CurrentValue(priceBox) == 0) {
                    priceBox.Value = Clamp((Decimal)instrument.Bid, priceBox);
                }
            }

            UpdateSummary();
            UpdateButtons();
            UpdateProfitHints();
        }

        /// <summary>
        /// Refreshes the quote text, repaints the chart, and rewrites the action button caption and
        /// color for the current tab, then updates the buttons. It runs on every timer tick and
        /// after stop-loss, take-profit and quantity changes.
        /// </summary>
        private void UpdateSummary() {
            if (instrument == null || IsDisposed) {
                return;
            }

            // A positive Volume counts as a live quote and shows bid and ask. Otherwise a fixed
            // text is shown.
            String quote = instrument.Volume > 0 ? instrument.FormatPrice(instrument.Bid) + StringTable.GetString405() + instrument.FormatPrice(instrument.Ask) : StringTable.GetString2480();
            // The label is assigned only when the text differs, so a 250 ms tick with an unchanged
            // quote does not reassign it.
            if (quoteLabel.Text != quote) {
                quoteLabel.Text = quote;
            }

            chart.Invalidate();
            if (currentTab == StringTable.GetString1426()) {
                // Uses Ask when the side field equals GetString650 and Bid otherwise. The price is
                // appended to the caption only when it is positive.
                Double closePrice = JsonHelper.GetString(order, StringTable.GetString654()) == StringTable.GetString650() ? instrument.Ask : instrument.Bid;
                actionButton.Text = Translations.Translate(StringTable.GetString12()) + StringTable.GetString666() + JsonHelper.GetString(order, StringTable.GetString662()) + StringTable.GetString323() + JsonHelper.GetString(order, StringTable.GetString654()).ToLowerInvariant() + StringTable.GetString323() + FormatQuantity((Double)Lots) + StringTable.GetString323() + instrument.Name + StringTable.GetString323() + Translations.Translate(StringTable.GetString2481()) + (closePrice > 0 ? StringTable.GetString172() + instrument.FormatPrice(closePrice) + StringTable.GetString174() : StringTable.GetString18());
                actionButton.BackColor = Color.FromArgb(255, 213, 79);
            } else if (currentTab == StringTable.GetString1427()) {
                // Stop and take levels go through PriceText, so a level of zero or below shows the
                // fixed text instead of a price.
                actionButton.Text = Translations.Translate(StringTable.GetString665()) + StringTable.GetString666() + JsonHelper.GetString(order, StringTable.GetString662()) + StringTable.GetString323() + JsonHelper.GetString(order, StringTable.GetString654()).ToLowerInvariant() + StringTable.GetString323() + FormatQuantity(JsonHelper.GetDouble(order, StringTable.GetString353())) + StringTable.GetString323() + instrument.Name + StringTable.GetString2482() + PriceText(stopLossBox) + StringTable.GetString2483() + PriceText(takeProfitBox);
                actionButton.BackColor = Color.FromArgb(230, 230, 230);
            } else if (currentTab == StringTable.GetString1428()) {
                actionButton.Text = Translations.Translate(StringTable.GetString665()) + StringTable.GetString666() + ShortOrderId + StringTable.GetString323() + CaseConverter.ToSpacedWords(JsonHelper.GetString(order, StringTable.GetString658())) + StringTable.GetString323() + FormatQuantity((Double)Lots) + StringTable.GetString323() + instrument.Name + StringTable.GetString323() + Translations.Translate(StringTable.GetString660()) + StringTable.GetString323() + instrument.FormatPrice((Double)CurrentValue(priceBox));
                actionButton.BackColor = Color.FromArgb(230, 230, 230);
            } else if (currentTab == StringTable.GetString1425()) {
                actionButton.Text = Translations.Translate(StringTable.GetString543()) + StringTable.GetString666() + ShortOrderId + StringTable.GetString323() + CaseConverter.ToSpacedWords(JsonHelper.GetString(order, StringTable.GetString658())) + StringTable.GetString323() + FormatQuantity(JsonHelper.GetDouble(order, StringTable.GetString353())) + StringTable.GetString323() + instrument.Name + StringTable.GetString323() + Translations.Translate(StringTable.GetString660()) + StringTable.GetString323() + instrument.FormatPrice(JsonHelper.GetDouble(order, StringTable.GetString659()));
                actionButton.BackColor = Color.FromArgb(255, 213, 79);
            }

            UpdateButtons();
        }

        /// <summary>
        /// Formats a box's current value as a price, or returns a fixed text when the value is zero
        /// or below.
        /// </summary>
        private String PriceText(NumericUpDown box) {
            Decimal value = CurrentValue(box);
            return value <= 0 ? StringTable.GetString592() : instrument.FormatPrice((Double)value);
        }

        /// <summary>
        /// Sets which buttons are enabled. Trading needs the GetString674 permission, no request in
        /// flight, at least MinStep lots, and not IsReadOnly. Pending tabs also need a positive
        /// price; other tabs need a live quote, with sell blocked by IsVisible and buy by IsLocked.
        /// The GetString1427 action needs the GetString2484 permission instead.
        /// </summary>
        private void UpdateButtons() {
            if (instrument == null) {
                return;
            }

            Boolean canTrade = session.HasPermission(StringTable.GetString674()) && !busy;
            Decimal lots = Lots;
            // The 1E-09 tolerance lets a quantity that equals MinStep after double rounding still
            // pass. For example, 0.0099999999995 passes against 0.01.
            Boolean validQuantity = lots > 0 && (Double)lots >= instrument.MinStep - 1E-09;
            Boolean hasQuote = instrument.Volume > 0;
            Boolean pending = currentTab == StringTable.GetString987() || currentTab == StringTable.GetString2463() || currentTab == StringTable.GetString2465();
            StyleTradeButton(sellButton, canTrade && validQuantity && (pending ? CurrentValue(priceBox) > 0 : hasQuote && !instrument.IsVisible) && !instrument.IsReadOnly, Color.FromArgb(214, 40, 40));
            StyleTradeButton(buyButton, canTrade && validQuantity && (pending ? CurrentValue(priceBox) > 0 : hasQuote && !instrument.IsLocked) && !instrument.IsReadOnly, Color.FromArgb(0, 102, 204));
            // The GetString1426 action also needs a valid quantity and a live quote. Actions on
            // other tabs need only canTrade.
            Boolean actionEnabled = currentTab == StringTable.GetString1427()
                       ? session.HasPermission(StringTable.GetString2484()) && !busy
                       : currentTab == StringTable.GetString1426()
                       ? canTrade && validQuantity && hasQuote
                       : canTrade;
            actionButton.Enabled = actionEnabled;
            // Same unit text as in ApplyInstrument, but computed from Lots, so it follows the
            // value being typed.
            quantityUnitLabel.Text = quantityScale != 1 ? instrument.BaseCurrency.Length > 0 ? instrument.BaseCurrency : Translations.Translate(StringTable.GetString2470()) : Formatter.FormatFixed(instrument.Multiplier * (Double)lots, 0) + StringTable.GetString323() + (instrument.BaseCurrency.Length > 0 ? instrument.BaseCurrency : StringTable.GetString18());
            // The missing-permission notice is written only into an empty status label, so it
            // never overwrites a request result.
            if (!session.HasPermission(StringTable.GetString674()) && statusLabel.Text.Length == 0) {
                statusLabel.ForeColor = ThemeManager.currentTheme.MutedText;
                statusLabel.Text = Translations.Translate(session.IsRestricted ? StringTable.GetString676() : StringTable.GetString675());
            }
        }

        /// <summary>
        /// Enables or disables a trade button and colors it. Enabled buttons get the given color
        /// and white text; disabled ones get the theme's grey and muted text.
        /// </summary>
        private static void StyleTradeButton(Button button, Boolean enabled, Color color) {
            button.Enabled = enabled;
            button.BackColor = enabled ? color : ThemeManager.SelectByTheme(Color.FromArgb(230, 230, 230), ThemeManager.DarkPalette.Disabled);
            button.ForeColor = enabled ? Color.White : ThemeManager.currentTheme.MutedText;
            button.FlatAppearance.BorderColor = enabled ? color : Color.FromArgb(210, 210, 210);
        }

        /// <summary>
        /// Writes the money result next to the stop-loss and take-profit rows. Only Advanced mode
        /// sets a nonzero direction (-1 when the side field equals GetString650, else +1), so Basic
        /// and Expert always get empty hints. Profit is (target - entry) × direction × lots ×
        /// multiplier × conversion factor.
        /// </summary>
        private void UpdateProfitHints() {
            if (instrument == null) {
                return;
            }

            Int32 direction = mode == OrderMode.Advanced ? JsonHelper.GetString(order, StringTable.GetString654()) == StringTable.GetString650() ? -1 : 1 : 0;
            // Advanced uses the order's field 1239 as the entry price. Other modes use the price
            // box, except the Basic GetString709 tab, which uses 0.
            Double
                entryPrice = mode == OrderMode.Advanced ? JsonHelper.GetDouble(order, StringTable.GetString1239()) : mode == OrderMode.Expert || currentTab != StringTable.GetString709() ? (Double)CurrentValue(priceBox) : 0;
            Func<NumericUpDown, String> hint = delegate(NumericUpDown box) {
                Decimal target = CurrentValue(box);
                // An unset target, no direction, or no entry price gives an empty hint.
                if (target <= 0 || direction == 0 || entryPrice <= 0) {
                    return StringTable.GetString18();
                }

                Double factor = instruments.GetConversionFactor(instrument, entryPrice);
                // The negated comparison also rejects a NaN factor, not just zero or negative
                // ones.
                if (!(factor > 0)) {
                    return StringTable.GetString18();
                }

                // Example: entry 1.1000, target 1.1050, direction +1, 0.5 lots, multiplier 100000,
                // factor 1 gives 250. Non-negative results get the GetString550 prefix.
                Double profit = ((Double)target - entryPrice) * direction * (Double)Lots * instrument.Multiplier * factor;
                return (profit >= 0 ? StringTable.GetString550() : StringTable.GetString18()) + Formatter.FormatNumber(profit) + StringTable.GetString1255();
            };
            stopLossHint.Text = hint(stopLossBox);
            takeProfitHint.Text = hint(takeProfitBox);
        }

        /// <summary>
        /// side &gt; 0 comes from buy, &lt; 0 from sell, and 0 from the action button. The method
        /// converts the quantity to lots, builds the endpoint, body and description for the tab,
        /// marks the form busy, and runs the API call on the thread pool. The callback on the UI
        /// thread clears busy, reports, logs and may close the form.
        /// </summary>
        private void SubmitOrder(Int32 side) {
            if (instrument == null || busy) {
                return;
            }

            String method = StringTable.GetString1070();
            // Converts displayed units back to lots. For example, 50000 at scale 100000 gives 0.5.
            Double quantity = (Double)(quantityBox.Value / quantityScale);
            Double stopLoss = (Double)stopLossBox.Value;
            Double takeProfit = (Double)takeProfitBox.Value;
            if (quantityScale != 1) {
                Double step = instrument.MinStep > 0 && instrument.MinStep < 1 ? instrument.MinStep : 0.01;
                Double steps = quantity / step;
                // When scaled, the lots must be a whole number of steps within 1E-06, except on
                // the tabs without a quantity row. For example, 0.505 lots at step 0.01 is 50.5
                // steps, so the request stops with an error that shows step × multiplier.
                if (currentTab != StringTable.GetString1427() && currentTab != StringTable.GetString1425() && Math.Abs(steps - Math.Round(steps)) > 1E-06) {
                    statusLabel.ForeColor = Color.Firebrick;
                    statusLabel.Text = String.Format(Translations.Translate(StringTable.GetString2485()), Formatter.FormatRounded(step * instrument.Multiplier));
                    return;
                }

                // Rounding to 8 places removes noise left by the decimal-to-double division.
                quantity = Math.Round(quantity, 8);
            }

            String endpoint;
            Dictionary<String, Object> body;
            String description;
            // The GetString709 tab sends the instrument, a side value picked from the sign, the
            // quantity and the stop and take levels.
            if (currentTab == StringTable.GetString709()) {
                endpoint = StringTable.GetString1059();
                body = new Dictionary<String, Object> {
                    {
                        StringTable.GetString386(), instrument.DefaultName
                    },
                    {
                        StringTable.GetString654(), side > 0 ? StringTable.GetString651() : StringTable.GetString650()
                    },
                    {
                        StringTable.GetString353(), quantity
                    },
                    {
                        StringTable.GetString668(), stopLoss
                    },
                    {
                        StringTable.GetString669(), takeProfit
                    }
                };
                description = Translations.Translate(StringTable.GetString655()) + StringTable.GetString323() + (side > 0 ? StringTable.GetString657() : StringTable.GetString656()) + StringTable.GetString323() + FormatQuantity(quantity) + StringTable.GetString323() + instrument.Name;
            } else if (currentTab == StringTable.GetString987()
                ||
                   currentTab == StringTable.GetString2463()
                ||
                   currentTab == StringTable.GetString2465()) {
                // The order type is a side prefix joined to a suffix picked by tab. Only the
                // GetString2465 tab adds a limit price, and an expiry is added only when it is
                // positive.
                String orderType = (side > 0 ? StringTable.GetString657() : StringTable.GetString656()) + (currentTab == StringTable.GetString987() ? StringTable.GetString1222() : currentTab == StringTable.GetString2463() ? StringTable.GetString1429() : StringTable.GetString2486());
                Dictionary<String, Object> pendingBody =
                    new Dictionary<String, Object> {
                        {
                            StringTable.GetString386(), instrument.DefaultName
                        },
                        {
                            StringTable.GetString658(), orderType
                        },
                        {
                            StringTable.GetString353(), quantity
                        },
                        {
                            StringTable.GetString659(), (Double)priceBox.Value
                        },
                        {
                            StringTable.GetString668(), stopLoss
                        },
                        {
                            StringTable.GetString669(), takeProfit
                        }
                    };
                if (currentTab == StringTable.GetString2465()) {
                    pendingBody[StringTable.GetString1243()] = (Double)limitPriceBox.Value;
                }

                Int64 expiry = GetExpiry();
                if (expiry > 0) {
                    pendingBody[StringTable.GetString1244()] = expiry;
                }

                endpoint = StringTable.GetString2487();
                body = pendingBody;
                description = CaseConverter.ToSpacedWords(orderType) + StringTable.GetString323() + FormatQuantity(quantity) + StringTable.GetString323() + instrument.Name + StringTable.GetString323() + Translations.Translate(StringTable.GetString660()) + StringTable.GetString323() + instrument.FormatPrice((Double)priceBox.Value);
            } else if (currentTab == StringTable.GetString1426()) {
                // A quantity equal to the order's quantity within 1E-09 uses the full-close
                // endpoint and sends no quantity. Any other amount uses the partial endpoint with
                // the quantity.
                Boolean fullClose = Math.Abs(quantity - JsonHelper.GetDouble(order, StringTable.GetString353())) < 1E-09;
                endpoint = fullClose ? StringTable.GetString1066() : StringTable.GetString2488();
                Dictionary<String, Object> closeBody =
                    new Dictionary<String, Object> {
                        {
                            StringTable.GetString667(), JsonHelper.GetString(order, StringTable.GetString661())
                        }
                    };
                if (!fullClose) {
                    closeBody[StringTable.GetString353()] = quantity;
                }

                body = closeBody;
                description = Translations.Translate(StringTable.GetString12()) + StringTable.GetString666() + JsonHelper.GetString(order, StringTable.GetString662()) + StringTable.GetString323() + FormatQuantity(quantity) + StringTable.GetString323() + instrument.Name;
            } else if (currentTab == StringTable.GetString1427()) {
                // The GetString1427 tab sends only the id and the stop and take levels.
                endpoint = StringTable.GetString2489();
                body = new Dictionary<String, Object> {
                    {
                        StringTable.GetString667(), JsonHelper.GetString(order, StringTable.GetString661())
                    },
                    {
                        StringTable.GetString668(), stopLoss
                    },
                    {
                        StringTable.GetString669(), takeProfit
                    }
                };
                description = Translations.Translate(StringTable.GetString665()) + StringTable.GetString666() + JsonHelper.GetString(order, StringTable.GetString662()) + StringTable.GetString2482() + PriceText(stopLossBox) + StringTable.GetString2483() + PriceText(takeProfitBox);
            } else if (currentTab == StringTable.GetString1428()) {
                // Modify sends with the GetString2490 verb to a path built from the order id. The
                // expiry is included even when GetExpiry returns 0, and the limit price only when
                // the order type contains the marker.
                Dictionary<String, Object> modifyBody =
                    new Dictionary<String, Object> {
                        {
                            StringTable.GetString659(), (Double)priceBox.Value
                        },
                        {
                            StringTable.GetString353(), quantity
                        },
                        {
                            StringTable.GetString668(), stopLoss
                        },
                        {
                            StringTable.GetString669(), takeProfit
                        },
                        {
                            StringTable.GetString1244(), GetExpiry()
                        }
                    };
                if (CaseConverter.ContainsMarker(JsonHelper.GetString(order, StringTable.GetString658()))) {
                    modifyBody[StringTable.GetString1243()] = (Double)limitPriceBox.Value;
                }

                // The id is escaped so its characters stay inside one path segment.
                endpoint = StringTable.GetString671() + Uri.EscapeDataString(JsonHelper.GetString(order, StringTable.GetString661()));
                method = StringTable.GetString2490();
                body = modifyBody;
                description = Translations.Translate(StringTable.GetString665()) + StringTable.GetString666() + ShortOrderId;
            } else {
                // Every remaining tab, including GetString1425, sends the GetString2491 verb with
                // no body.
                endpoint = StringTable.GetString671() + Uri.EscapeDataString(JsonHelper.GetString(order, StringTable.GetString661()));
                method = StringTable.GetString2491();
                body = null;
                description = Translations.Translate(StringTable.GetString543()) + StringTable.GetString666() + ShortOrderId;
            }

            if (currentTab == StringTable.GetString709()) {
                // The quantity is stored before the request runs, so it is saved whether or not
                // the request succeeds.
                settings.SonLot[instrument.DefaultName] = quantity;
            }

            // busy is set before the worker is queued, so repeated clicks return at the guard
            // above.
            busy = true;
            UpdateButtons();
            statusLabel.ForeColor = ThemeManager.currentTheme.MutedText;
            SetStatus(description + StringTable.GetString1753());
            DateTime started = DateTime.Now;
            ThreadPool.QueueUserWorkItem(delegate {
                String error = null;
                Dictionary<String, Object> response = null;
                try {
                    // Only the first two verb strings map to Post and Put; any other falls through
                    // to Delete. An exception is reduced to its message and reported like any
                    // other error.
                    response = JsonHelper.AsDictionary(
                        method == StringTable.GetString1070()
                            ? session.apiClient.Post(endpoint, body)
                            : method == StringTable.GetString2490()
                                ? session.apiClient.Put(endpoint, body)
                                : session.apiClient.Delete(endpoint));
                } catch (Exception ex) {
                    error = ex.Message;
                }

                Int32 elapsed = (Int32)(DateTime.Now - started).TotalMilliseconds;
                // The rest runs back on the form's thread through UiDispatch.BeginInvokeSafe, so
                // it can touch controls.
                UiDispatch.BeginInvokeSafe(
                    this,
                    delegate {
                        busy = false;
                        // The price note comes from field 1239 of the nested GetString672 object
                        // when present, else from top-level field 1273, else it is empty.
                        String priceNote = response != null &&
                                    JsonHelper.HasKey(
                                        JsonHelper.AsDictionary(
                                            JsonHelper.GetValue(response, StringTable.GetString672())),
                                        StringTable.GetString1239())
                                        ? StringTable.GetString323() + Translations.Translate(StringTable.GetString660()) + StringTable.GetString323() + instrument.FormatPrice(
                                              JsonHelper.GetDouble(
                                                  JsonHelper.AsDictionary(
                                                      JsonHelper.GetValue(
                                                          response,
                                                          StringTable.GetString672())),
                                                  StringTable.GetString1239()))
                                        : response != null && JsonHelper.HasKey(response, StringTable.GetString1273())
                                                   ? StringTable.GetString323() + Translations.Translate(StringTable.GetString660()) + StringTable.GetString323() + instrument.FormatPrice(
                                                         JsonHelper.GetDouble(
                                                             response,
                                                             StringTable.GetString1273()))
                                                   : StringTable.GetString18();
                        if (error != null) {
                            statusLabel.ForeColor = ThemeManager.currentTheme.Error;
                            SetStatus(description + StringTable.GetString325() + error);
                        } else {
                            statusLabel.ForeColor = ThemeManager.currentTheme.Success;
                            statusLabel.Text = description + priceNote + StringTable.GetString325() + Translations.Translate(StringTable.GetString646()) + StringTable.GetString172() + elapsed + StringTable.GetString3879();
                        }

                        // Both success and failure are logged, with the same description and price
                        // note as the status.
                        orderLog.ReportOrderResult(description + priceNote, error, elapsed);
                        UpdateButtons();
                        // Only a successful request closes the form, and only when KeepOpen is
                        // false and the form is not disposed.
                        if (error == null && !KeepOpen && !IsDisposed) {
                            Close();
                        }
                    });
            });
        }

        /// <summary>
        /// Shows text in the status label with its full text in a tooltip. It tries 11, 10, 9 and
        /// 8.25 pt and keeps the first size whose word-wrapped height fits the label; 8.25 is
        /// accepted whatever its height. Unused trial fonts are disposed.
        /// </summary>
        private void SetStatus(String text) {
            // With mnemonics off, an ampersand in an error message shows as itself instead of
            // marking an access key.
            statusLabel.UseMnemonic = false;
            statusLabel.Text = text;
            statusLabel.AutoEllipsis = true;
            statusTip.SetToolTip(statusLabel, text);
            foreach (float size in new float[] {
                                             11F,
                                             10F,
                                             9F,
                                             8.25F
                                         }) {
                var font = new Font(StringTable.GetString13(), size);
                // Measures at the label width less 4, at least 50 px, with unlimited height, so
                // only the wrapped height decides.
                Size measured = TextRenderer.MeasureText(
                    text,
                    font,
                    new Size(Math.Max(50, statusLabel.Width - 4), Int32.MaxValue),
                    TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);
                if (measured.Height <= statusLabel.Height || size == 8.25F) {
                    Font previous = statusLabel.Font;
                    statusLabel.Font = font;
                    // The replaced font is disposed unless it is null or the form's own Font
                    // object. In those cases the loop just ends.
                    if (previous == null || ReferenceEquals(previous, Font)) {
                        break;
                    }

                    previous.Dispose();
                    return;
                }

                font.Dispose();
            }
        }

        public String StatusText {
            get {
                return statusLabel.Text;
            }
        }

        public Boolean IsBusy {
            get {
                return busy;
            }
        }

        public NumericUpDown QuantityBox {
            get {
                return quantityBox;
            }
        }

        /// <summary>
        /// Switches tab, then fills values clamped to each box's range. Quantity and price are
        /// skipped unless positive, and stop and take are skipped only when negative, so 0 sets
        /// them to zero. Buttons are refreshed at the end.
        /// </summary>
        public void Prefill(String tab, Double quantity, Double stopLoss, Double takeProfit, Double price) {
            SelectTab(tab);
            if (quantity > 0) {
                SetQuantity(quantity);
            }

            if (stopLoss >= 0) {
                stopLossBox.Value = Clamp((Decimal)stopLoss, stopLossBox);
            }

            if (takeProfit >= 0) {
                takeProfitBox.Value = Clamp((Decimal)takeProfit, takeProfitBox);
            }

            if (price > 0) {
                priceBox.Value = Clamp((Decimal)price, priceBox);
            }

            UpdateButtons();
        }

        /// <summary>
        /// Same path as a button click, including the busy and null-instrument guard.
        /// </summary>
        public void PlaceOrder(Int32 side) {
            SubmitOrder(side);
        }

        /// <summary>
        /// Maps the expiry option to Unix seconds in UTC. Option 0 gives 0 (none), 1 gives 23:59:59
        /// local today, 2 gives the picker's exact value, and 3 gives 23:59:59 local on the
        /// picker's date. Fractional seconds are truncated.
        /// </summary>
        private Int64 GetExpiry() {
            DateTime? expiry = null;
            switch (expiryBox.SelectedIndex) {
                case 1:
                    expiry = DateTime.Today.AddDays(1).AddSeconds(-1);
                    break;
                case 2:
                    expiry = expiryPicker.Value;
                    break;
                case 3:
                    expiry = expiryPicker.Value.Date.AddDays(1).AddSeconds(-1);
                    break;
            }

            if (!expiry.HasValue) {
                return 0;
            }

            return (Int64)(expiry.Value.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>
        /// Shared setup for the four price boxes. The range runs from the default minimum of 0 to
        /// 100000000; ApplyInstrument sets their decimals and increment later.
        /// </summary>
        private static NumericUpDown CreatePriceBox() {
            return new NumericUpDown {
                Width = 85,
                Maximum = 100000000,
                TextAlign = HorizontalAlignment.Right
            };
        }

        /// <summary>
        /// While a box has focus, returns the last value recorded by its ValueChanged handler
        /// instead of reading Value. Otherwise it returns Value.
        /// </summary>
        private Decimal CurrentValue(NumericUpDown box) {
            Decimal typed;
            return !box.ContainsFocus || !lastValues.TryGetValue(box, out typed) ? box.Value : typed;
        }

        /// <summary>
        /// The shown quantity divided by quantityScale, so 50000 at scale 100000 gives 0.5 lots.
        /// </summary>
        private Decimal Lots {
            get {
                return CurrentValue(quantityBox) / quantityScale;
            }
        }

        /// <summary>
        /// Converts lots to display units and clamps them into the box's current range.
        /// </summary>
        private void SetQuantity(Double lots) {
            quantityBox.Value = Clamp((Decimal)lots * quantityScale, quantityBox);
        }

        /// <summary>
        /// With no instrument, a multiplier of 0 is passed to the formatter.
        /// </summary>
        private String FormatQuantity(Double lots) {
            return Formatter.FormatScaled(lots, instrument != null ? instrument.Multiplier : 0);
        }

        /// <summary>
        /// Creates every control, stores the injected services and order data, lays out the docked
        /// panels, and wires all event handlers. Values that depend on the instrument wait for the
        /// Load handler, which runs ApplyInstrument before the first SelectTab.
        /// </summary>
        public TradeForm(OrderLog log, ApiSession apiSession, InstrumentSet instrumentSet, TAyar tradeSettings, OrderMode orderMode, Instrument selected, Dictionary<String, Object> orderData, String initialTab) {
            tabPanel = new Panel {
                Dock = DockStyle.Left,
                Width = 206,
                BackColor = ThemeManager.SelectByTheme(Color.FromArgb(243, 243, 243), ThemeManager.DarkPalette.Surface)
            };
            contentPanel = new Panel {
                Dock = DockStyle.Fill,
                BackColor = ThemeManager.currentTheme.Background,
                Padding = new Padding(14, 12, 10, 12)
            };
            chart = new PriceChart {
                Dock = DockStyle.Right,
                Width = 340
            };
            tabButtons = new List<Button>();
            symbolBox = new ComboBox {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Width = 285,
                MaxDropDownItems = 20,
                IntegralHeight = false
            };
            quantityBox = new NumericUpDown {
                Width = 85,
                DecimalPlaces = 2,
                Maximum = 100000,
                TextAlign = HorizontalAlignment.Right
            };
            priceBox = CreatePriceBox();
            limitPriceBox = CreatePriceBox();
            stopLossBox = CreatePriceBox();
            takeProfitBox = CreatePriceBox();
            quantityUnitLabel = new Label {
                AutoSize = true,
                ForeColor = ThemeManager.currentTheme.MutedText
            };
            stopLossHint = new Label {
                AutoSize = true,
                ForeColor = ThemeManager.currentTheme.MutedText
            };
            takeProfitHint = new Label {
                AutoSize = true,
                ForeColor = ThemeManager.currentTheme.MutedText
            };
            expiryBox = new ComboBox {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Width = 72
            };
            expiryPicker = new DateTimePicker {
                Format = DateTimePickerFormat.Custom,
                CustomFormat = StringTable.GetString2458(),
                Width = 105,
                ShowUpDown = false
            };
            quoteLabel = new Label {
                AutoSize = false,
                Height = 60,
                Font = new Font(StringTable.GetString13(), 20F),
                TextAlign = ContentAlignment.MiddleCenter
            };
            sellButton = new Button {
                Height = 23,
                FlatStyle = FlatStyle.Flat
            };
            buyButton = new Button {
                Height = 23,
                FlatStyle = FlatStyle.Flat
            };
            actionButton = new Button {
                Height = 23,
                FlatStyle = FlatStyle.Flat
            };
            statusLabel = new Label {
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font(StringTable.GetString13(), 11F)
            };
            refreshTimer = new System.Windows.Forms.Timer {
                Interval = 250
            };
            fieldsPanel = new OrderPanel();
            quotePanel = new OrderPanel();
            lastValues = new Dictionary<NumericUpDown, Decimal>();
            quantityScale = 1;
            statusTip = new ToolTip();
            orderLog = log;
            session = apiSession;
            instruments = instrumentSet;
            settings = tradeSettings;
            mode = orderMode;
            order = orderData;
            instrument = selected;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimizeBox = true;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(963, 419);
            MinimumSize = new Size(760, 450);
            Font = new Font(StringTable.GetString13(), 9F);
            BackColor = ThemeManager.currentTheme.Background;
            Panel footer = new Panel {
                Dock = DockStyle.Bottom,
                Height = 32
            };
            Button captureButton = ScreenCapture.CreateCaptureButton(
                this,
                () => BuildCaptureName(),
                Translations.Translate(StringTable.GetString182()),
                null);
            captureButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // The capture button is moved on every footer resize, so it stays 12 px from the right
            // edge and never goes left of 0.
            footer.Resize += delegate {
                captureButton.Location = new Point(Math.Max(0, footer.Width - captureButton.Width - 12), 3);
            };
            footer.Controls.Add(captureButton);
            Controls.Add(contentPanel);
            Controls.Add(chart);
            Controls.Add(tabPanel);
            Controls.Add(footer);
            // The chart draws a one-pixel line down its left edge to separate it from the content
            // panel.
            chart.Paint += delegate(Object sender, PaintEventArgs e) {
                e.Graphics.DrawLine(SystemPens.ControlLight, 0, 0, 0, chart.Height);
            };
            BuildTabs(initialTab);
            // Picker items are shown as the instrument name plus its suffix when one exists.
            symbolBox.Format += delegate(Object sender, ListControlConvertEventArgs e) {
                Instrument item = e.ListItem as Instrument;
                if (item != null) {
                    e.Value = item.Name + (item.Suffix.Length > 0 ? StringTable.GetString333() + item.Suffix : StringTable.GetString18());
                }
            };
            symbolBox.SelectedIndexChanged += delegate {
                Instrument item = symbolBox.SelectedItem as Instrument;
                // The reference check skips reapplying the same instrument, as when LoadSymbols
                // reselects it after removing the seed item.
                if (item != null && !ReferenceEquals(item, instrument)) {
                    instrument = item;
                    ApplyInstrument();
                }
            };
            symbolBox.DropDown += delegate {
                // Opening the list loads every remaining batch, so the dropdown is complete when
                // shown.
                LoadSymbols(true);
            };
            Shown += delegate {
                // Deferred with BeginInvoke, so the first batch loads after the form has appeared.
                BeginInvoke(
                    new Action(
                        delegate {
                            LoadSymbols(false);
                        }));
            };
            foreach (NumericUpDown box in new[] {
                                               quantityBox,
                                               priceBox,
                                               limitPriceBox,
                                               stopLossBox,
                                               takeProfitBox
                                           }) {
                // Each box gets its own tracked copy, so each handler updates its own entry.
                // Subscribing here, before the handlers below, means lastValues already holds the
                // new value when those handlers run CurrentValue.
                NumericUpDown tracked = box;
                lastValues[tracked] = tracked.Value;
                tracked.ValueChanged += delegate {
                    lastValues[tracked] = tracked.Value;
                };
            }

            quantityBox.ValueChanged += delegate {
                UpdateButtons();
            };
            stopLossBox.ValueChanged += delegate {
                UpdateProfitHints();
                UpdateSummary();
            };
            takeProfitBox.ValueChanged += delegate {
                UpdateProfitHints();
                UpdateSummary();
            };
            quantityBox.ValueChanged += delegate {
                UpdateSummary();
            };
            priceBox.ValueChanged += delegate {
                UpdateProfitHints();
                UpdateButtons();
            };
            // The list order sets the indices GetExpiry uses: 0 none, 1 end of today, 2 picker
            // value, 3 end of the picker's day.
            expiryBox.Items.AddRange(new Object[] {
                                                StringTable.GetString2459(),
                                                Translations.Translate(StringTable.GetString1716()),
                                                Translations.Translate(StringTable.GetString2460()),
                                                Translations.Translate(StringTable.GetString2461())
                                            });
            expiryBox.SelectedIndex = 0;
            expiryBox.SelectedIndexChanged += delegate {
                // The picker matters only for options 2 and 3, so it is enabled only then.
                expiryPicker.Enabled = expiryBox.SelectedIndex >= 2;
            };
            expiryPicker.Value = DateTime.Now.AddDays(1);
            expiryPicker.Enabled = false;
            // The signs passed to SubmitOrder: -1 sell, 1 buy, 0 tab action.
            sellButton.Click += delegate {
                SubmitOrder(-1);
            };
            buyButton.Click += delegate {
                SubmitOrder(1);
            };
            actionButton.Click += delegate {
                SubmitOrder(0);
            };
            refreshTimer.Tick += delegate {
                UpdateSummary();
            };
            refreshTimer.Start();
            // The timer is stopped and disposed when the form closes, so no more UpdateSummary
            // ticks follow.
            FormClosed += delegate {
                refreshTimer.Stop();
                refreshTimer.Dispose();
            };
            KeyPreview = true;
            KeyDown += delegate(Object sender, KeyEventArgs e) {
                if (e.KeyCode == Keys.Escape) {
                    Close();
                }
            };
            Load += delegate {
                // ApplyInstrument runs first so the boxes have their precision, range and initial
                // values before SelectTab lays them out and maybe sets the price from Bid.
                ApplyInstrument();
                SelectTab(currentTab);
            };
        }

        /// <summary>
        /// File name for screen captures: a fixed prefix, plus a separator and the order's field
        /// 662 when that field is not empty.
        /// </summary>
        private String BuildCaptureName() {
            String id = JsonHelper.GetString(order, StringTable.GetString662());
            return StringTable.GetString1122() + (id.Length > 0 ? StringTable.GetString239() + id : StringTable.GetString18());
        }
    }
}
