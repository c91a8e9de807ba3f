/*
 * Builds a modal, tabbed dialog that edits one indicator's settings object in place. The
 * constructor chooses the parameter rows from the indicator type, then fills the style, levels and
 * time-frame tabs. Each editor registers a closure in saveActions that copies its control's value
 * back onto the settings object. Nothing is written while the user edits: the closures run only in
 * FormClosing, and only when the dialog closes with DialogResult.OK, so Cancel or closing the
 * window leaves the settings unchanged. The shared rowTop field places rows from top to bottom and
 * is reset to 14 before each later tab is filled.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Charting
{
    // Gösterge parametre dialogu. Sekmeli dialog: temel parametreler, renk,
    // çizgi kalınlığı, yatay seviyeler ve zaman dilimi görünürlüğü.
    public class SettingsForm:System.Windows.Forms.Form
    {
    	/// <summary>
    	/// The settings object being edited. The save closures assign its properties directly, so
    	/// the caller sees the changes on the same instance it passed in.
    	/// </summary>
    	private readonly ZalvaRa.Terminal.GostergeAyar indicator;
    	/// <summary>
    	/// The catalog entry looked up from Tur. It supplies the window title, the colour row
    	/// labels and whether the levels tab is shown. The constructor dereferences it without a
    	/// null check.
    	/// </summary>
    	private readonly IndicatorInfo info;
    	/// <summary>
    	/// Deferred writes, one per editor or group of editors. They run in the order they were
    	/// added, and only after an OK close.
    	/// </summary>
    	private readonly System.Collections.Generic.List<System.Action> saveActions=new System.Collections.Generic.List<System.Action>();
    	/// <summary>
    	/// The Y position of the next row on whichever tab addRow is filling. addRow advances it by
    	/// 30 each time.
    	/// </summary>
    	private int rowTop=14;
    	
    	public SettingsForm(ZalvaRa.Terminal.GostergeAyar settings)
    	{
    		indicator=settings;
    		info=IndicatorCatalog.FindInfo(indicator.Tur);
    		Text=App.Translations.Translate(info.Name);
    		FormBorderStyle=System.Windows.Forms.FormBorderStyle.FixedDialog;
    		MaximizeBox=MinimizeBox=false;
    		ShowInTaskbar=false;
    		StartPosition=System.Windows.Forms.FormStartPosition.CenterParent;
    		// The font family name comes from the string table and is used at 9 points for every
    		// child control.
    		Font=new System.Drawing.Font(Resources.StringTable.GetString13(),9f);
    		System.Windows.Forms.TabControl tabs=new System.Windows.Forms.TabControl{Dock=System.Windows.Forms.DockStyle.Top,Height=300};
    		System.Windows.Forms.TabPage paramsTab=new System.Windows.Forms.TabPage(App.Translations.Translate(Resources.StringTable.GetString2052())),styleTab=new System.Windows.Forms.TabPage(App.Translations.Translate(Resources.StringTable.GetString2053())),levelsTab=new System.Windows.Forms.TabPage(App.Translations.Translate(Resources.StringTable.GetString2054()));
    		// Adds a translated label at x=12 (150 wide, right-aligned, 3px lower) and the control
    		// at x=170 on the same row, then moves rowTop down. For example, the first row sits at
    		// y=14, the second at y=44 and the third at y=74.
    		System.Action<System.Windows.Forms.TabPage,string,System.Windows.Forms.Control> addRow=delegate(System.Windows.Forms.TabPage page,string labelKey,System.Windows.Forms.Control control)
            {
    			page.Controls.Add(new System.Windows.Forms.Label{Text=App.Translations.Translate(labelKey)+Resources.StringTable.GetString703(),AutoSize=false,Bounds=new System.Drawing.Rectangle(12,rowTop+3,150,18),TextAlign=System.Drawing.ContentAlignment.MiddleRight});
    			control.Location=new System.Drawing.Point(170,rowTop);
    			page.Controls.Add(control);
                rowTop+=30;
    		};
    		// Clamps the stored value into [min,max] before assigning it, because NumericUpDown
    		// rejects an out-of-range Value. For example, intBox(0,1,1000) gives
    		// Max(1,Min(1000,0)) = 1, so a stored 0 shows as 1 and is saved as 1 on OK.
    		System.Func<int,int,int,System.Windows.Forms.NumericUpDown> intBox=delegate(int value,int min,int max)
            {
    			return new System.Windows.Forms.NumericUpDown{Minimum=min,Maximum=max,Value=(decimal)System.Math.Max(min,System.Math.Min(max,value)),Width=90};
    		};
    		// The range is fixed at 0 to 1000 for every decimal field. The step and the number of
    		// decimal places are chosen per field, e.g. step 0.1 with 2 decimals gives 2.00, 2.10,
    		// 2.20.
    		System.Func<double,double,int,System.Windows.Forms.NumericUpDown> doubleBox=delegate(double value,double step,int decimals)
            {
    			return new System.Windows.Forms.NumericUpDown{Minimum=0,Maximum=1000,DecimalPlaces=decimals,Increment=(decimal)step,Value=(decimal)value,Width=90};
    		};
    		// Parallel arrays: the combo shows methodLabels[i] and the save closure stores
    		// methodNames[i]. Both must keep the same length and order.
    		string[] methodNames={Resources.StringTable.GetString2055(),Resources.StringTable.GetString2056(),Resources.StringTable.GetString2057(),Resources.StringTable.GetString2058()},methodLabels={Resources.StringTable.GetString2059(),Resources.StringTable.GetString2060(),Resources.StringTable.GetString2061(),Resources.StringTable.GetString2062()};
    		System.Func<System.Windows.Forms.ComboBox> createMethodCombo=delegate
            {
    			System.Windows.Forms.ComboBox combo=new System.Windows.Forms.ComboBox{DropDownStyle=System.Windows.Forms.ComboBoxStyle.DropDownList,Width=140};
    			foreach(string label in methodLabels)
    				combo.Items.Add(App.Translations.Translate(label));
    			// When Yontem is not one of methodNames, IndexOf returns -1 and the combo falls
    			// back to index 0. On OK, methodNames[0] is then written over the unknown value.
    			combo.SelectedIndex=System.Math.Max(0,System.Array.IndexOf(methodNames,indicator.Yontem));
    			return combo;
    		};
    		// Parallel arrays like the method pair: a label at index i is shown and the name at
    		// the same index is stored in Fiyat. An unmatched Fiyat also falls back to the first
    		// entry.
    		string[] priceNames={Resources.StringTable.GetString921(),Resources.StringTable.GetString2063(),Resources.StringTable.GetString2064(),Resources.StringTable.GetString2065(),Resources.StringTable.GetString2066(),Resources.StringTable.GetString2067(),Resources.StringTable.GetString2068()},priceLabels={Resources.StringTable.GetString12(),Resources.StringTable.GetString841(),Resources.StringTable.GetString765(),Resources.StringTable.GetString766(),Resources.StringTable.GetString2069(),Resources.StringTable.GetString2070(),Resources.StringTable.GetString2071()};
    		System.Func<System.Windows.Forms.ComboBox> createPriceCombo=delegate
            {
    			System.Windows.Forms.ComboBox combo=new System.Windows.Forms.ComboBox{DropDownStyle=System.Windows.Forms.ComboBoxStyle.DropDownList,Width=170};
    			foreach(string label in priceLabels)
    				combo.Items.Add(App.Translations.Translate(label));
    			combo.SelectedIndex=System.Math.Max(0,System.Array.IndexOf(priceNames,indicator.Fiyat));
    			return combo;
    		};
            string indicatorType;
            // Stays -1 when Tur is null, which sends the switch to the default layout.
            int typeIndex = -1;
            if ((indicatorType = indicator.Tur) != null)
            {
                // Built once on first use and kept in the static IdTables field, so later dialogs
                // reuse the same type-to-case table. The capacity of 13 matches the 13 entries
                // added.
                if (IdTables.SettingsDialogTypeCases == null)
                {
                     System.Collections.Generic.Dictionary<string,int> dictionary = new System.Collections.Generic.Dictionary<string, int>(13);
                    dictionary.Add(Resources.StringTable.GetString2072(), 0);
                    dictionary.Add(Resources.StringTable.GetString2073(), 1);
                    dictionary.Add(Resources.StringTable.GetString2074(), 2);
                    dictionary.Add(Resources.StringTable.GetString2075(), 3);
                    dictionary.Add(Resources.StringTable.GetString2076(), 4);
                    dictionary.Add(Resources.StringTable.GetString2077(), 5);
                    dictionary.Add(Resources.StringTable.GetString2078(), 6);
                    dictionary.Add(Resources.StringTable.GetString2079(), 7);
                    dictionary.Add(Resources.StringTable.GetString2080(), 8);
                    dictionary.Add(Resources.StringTable.GetString2081(), 9);
                    dictionary.Add(Resources.StringTable.GetString2082(), 10);
                    dictionary.Add(Resources.StringTable.GetString2083(), 11);
                    dictionary.Add(Resources.StringTable.GetString2084(), 12);
                    IdTables.SettingsDialogTypeCases = dictionary;
                }
                // A type missing from the table also ends at -1 and the default layout.
                if (!IdTables.SettingsDialogTypeCases.TryGetValue(indicatorType, out typeIndex))
                    typeIndex = -1;
            }
            // Each case adds its rows to the parameters tab and one save closure. The closure
            // captures the case's local controls and reads their values only when the dialog
            // closes.
            switch (typeIndex)
            {
                // Types 0 and 1 share period, shift, method and price rows. Shift is the only
                // integer field here that accepts negative values (-500 to 500).
                case 0:
                case 1:
                    {
                        System.Windows.Forms.NumericUpDown periodBox=intBox(indicator.Periyot,1,1000);
                        addRow(paramsTab,Resources.StringTable.GetString1215(),periodBox);
                        System.Windows.Forms.NumericUpDown shiftBox=intBox(indicator.Kaydirma,-500,500);
                        addRow(paramsTab,Resources.StringTable.GetString2085(),shiftBox);
                        System.Windows.Forms.ComboBox methodCombo=createMethodCombo();
                        addRow(paramsTab,Resources.StringTable.GetString2086(),methodCombo);
                        System.Windows.Forms.ComboBox priceCombo=createPriceCombo();
                        addRow(paramsTab,Resources.StringTable.GetString2087(),priceCombo);
                        saveActions.Add(delegate
                        {
                            indicator.Periyot=(int)periodBox.Value;
                            indicator.Kaydirma=(int)shiftBox.Value;
                            // SelectedIndex is always in range, because the combo is a
                            // DropDownList whose index was set to at least 0.
                            indicator.Yontem=methodNames[methodCombo.SelectedIndex];
                            indicator.Fiyat=priceNames[priceCombo.SelectedIndex];
                        });
                        // This compares against the same string registered under index 1, so the
                        // extra deviation row appears only for that type and never for type 0.
                        if(indicator.Tur==Resources.StringTable.GetString2073())
                        {
                            System.Windows.Forms.NumericUpDown deviationBox=doubleBox(indicator.Sapma,0.01,3);
                            addRow(paramsTab,Resources.StringTable.GetString2088(),deviationBox);
                            saveActions.Add(delegate
                            {
                                indicator.Sapma=(double)deviationBox.Value;
                            });
                        }
                        break;
                    }
                case 2:
                    {
                        // This layout requires a period of at least 2. A stored period of 1 is
                        // raised to 2 when the box is filled.
                        System.Windows.Forms.NumericUpDown periodBox=intBox(indicator.Periyot,2,1000);
                        addRow(paramsTab,Resources.StringTable.GetString1215(),periodBox);
                        System.Windows.Forms.NumericUpDown deviationBox=doubleBox(indicator.Sapma,0.1,2);
                        addRow(paramsTab,Resources.StringTable.GetString2089(),deviationBox);
                        System.Windows.Forms.ComboBox priceCombo=createPriceCombo();
                        addRow(paramsTab,Resources.StringTable.GetString2087(),priceCombo);
                        saveActions.Add(delegate
                        {
                            indicator.Periyot=(int)periodBox.Value;
                            indicator.Sapma=(double)deviationBox.Value;
                            indicator.Fiyat=priceNames[priceCombo.SelectedIndex];
                        });
                        break;
                    }
                case 3:
                    {
                        // Both values are decimals stepping by 0.01 with 3 places, and neither has
                        // a period row.
                        System.Windows.Forms.NumericUpDown stepBox=doubleBox(indicator.Adim,0.01,3);
                        addRow(paramsTab,Resources.StringTable.GetString2090(),stepBox);
                        System.Windows.Forms.NumericUpDown maxBox=doubleBox(indicator.Maks,0.01,3);
                        addRow(paramsTab,Resources.StringTable.GetString2091(),maxBox);
                        saveActions.Add(delegate
                        {
                            indicator.Adim=(double)stepBox.Value;
                            indicator.Maks=(double)maxBox.Value;
                        });
                        break;
                    }
                case 4:
                    {
                        // Three independent periods, each clamped to 1 to 500. Unlike the next
                        // case, there is no price row.
                        System.Windows.Forms.NumericUpDown periodBox=intBox(indicator.Periyot,1,500);
                        addRow(paramsTab,Resources.StringTable.GetString2092(),periodBox);
                        System.Windows.Forms.NumericUpDown period2Box=intBox(indicator.Periyot2,1,500);
                        addRow(paramsTab,Resources.StringTable.GetString2093(),period2Box);
                        System.Windows.Forms.NumericUpDown period3Box=intBox(indicator.Periyot3,1,500);
                        addRow(paramsTab,Resources.StringTable.GetString2094(),period3Box);
                        saveActions.Add(delegate
                        {
                            indicator.Periyot=(int)periodBox.Value;
                            indicator.Periyot2=(int)period2Box.Value;
                            indicator.Periyot3=(int)period3Box.Value;
                        });
                        break;
                    }
                case 5:
                    {
                        System.Windows.Forms.NumericUpDown periodBox=intBox(indicator.Periyot,1,500);
                        addRow(paramsTab,Resources.StringTable.GetString2095(),periodBox);
                        System.Windows.Forms.NumericUpDown period2Box=intBox(indicator.Periyot2,1,500);
                        addRow(paramsTab,Resources.StringTable.GetString2096(),period2Box);
                        System.Windows.Forms.NumericUpDown period3Box=intBox(indicator.Periyot3,1,500);
                        addRow(paramsTab,Resources.StringTable.GetString2097(),period3Box);
                        System.Windows.Forms.ComboBox priceCombo=createPriceCombo();
                        addRow(paramsTab,Resources.StringTable.GetString2087(),priceCombo);
                        saveActions.Add(delegate
                        {
                            indicator.Periyot=(int)periodBox.Value;
                            indicator.Periyot2=(int)period2Box.Value;
                            indicator.Periyot3=(int)period3Box.Value;
                            indicator.Fiyat=priceNames[priceCombo.SelectedIndex];
                        });
                        break;
                    }
                case 6:
                    {
                        // The rows appear as Periyot, Periyot3, Periyot2. The save closure pairs
                        // each box with its own field, so the visual order does not change what is
                        // stored.
                        System.Windows.Forms.NumericUpDown periodBox=intBox(indicator.Periyot,1,500);
                        addRow(paramsTab,Resources.StringTable.GetString2098(),periodBox);
                        System.Windows.Forms.NumericUpDown period3Box=intBox(indicator.Periyot3,1,500);
                        addRow(paramsTab,Resources.StringTable.GetString2099(),period3Box);
                        System.Windows.Forms.NumericUpDown period2Box=intBox(indicator.Periyot2,1,500);
                        addRow(paramsTab,Resources.StringTable.GetString2100(),period2Box);
                        System.Windows.Forms.ComboBox methodCombo=createMethodCombo();
                        addRow(paramsTab,Resources.StringTable.GetString2086(),methodCombo);
                        saveActions.Add(delegate
                        {
                            indicator.Periyot=(int)periodBox.Value;
                            indicator.Periyot3=(int)period3Box.Value;
                            indicator.Periyot2=(int)period2Box.Value;
                            indicator.Yontem=methodNames[methodCombo.SelectedIndex];
                        });
                        break;
                    }
                case 7:
                case 8:
                case 9:
                case 10:
                    // These types show only a muted note and register no parameter save closure,
                    // so their parameter fields keep whatever values they already had.
                    paramsTab.Controls.Add(new System.Windows.Forms.Label{Text=App.Translations.Translate(Resources.StringTable.GetString2101()),Location=new System.Drawing.Point(16,16),AutoSize=true,ForeColor=App.ThemeManager.Palette.MutedText});
                    break;
                case 11:
                    {
                        System.Windows.Forms.NumericUpDown periodBox=intBox(indicator.Periyot,1,1000);
                        addRow(paramsTab,Resources.StringTable.GetString2102(),periodBox);
                        System.Windows.Forms.NumericUpDown deviationBox=doubleBox(indicator.Sapma,0.1,2);
                        addRow(paramsTab,Resources.StringTable.GetString2103(),deviationBox);
                        saveActions.Add(delegate
                        {
                            indicator.Periyot=(int)periodBox.Value;
                            indicator.Sapma=(double)deviationBox.Value;
                        });
                        break;
                    }
                case 12:
                    {
                        System.Windows.Forms.NumericUpDown periodBox=intBox(indicator.Periyot,1,1000);
                        addRow(paramsTab,Resources.StringTable.GetString1215(),periodBox);
                        System.Windows.Forms.NumericUpDown period2Box=intBox(indicator.Periyot2,1,1000);
                        addRow(paramsTab,Resources.StringTable.GetString2102(),period2Box);
                        System.Windows.Forms.NumericUpDown deviationBox=doubleBox(indicator.Sapma,0.1,2);
                        addRow(paramsTab,Resources.StringTable.GetString2103(),deviationBox);
                        saveActions.Add(delegate
                        {
                            indicator.Periyot=(int)periodBox.Value;
                            indicator.Periyot2=(int)period2Box.Value;
                            indicator.Sapma=(double)deviationBox.Value;
                        });
                        break;
                    }
                default:
                    {
                        // Handles any type not in the table, including a null Tur, with a single
                        // period row.
                        System.Windows.Forms.NumericUpDown periodBox=intBox(indicator.Periyot,1,1000);
                        addRow(paramsTab,Resources.StringTable.GetString1215(),periodBox);
                        // Only these four types get an extra price row. Their Fiyat closure is
                        // added before the Periyot closure, but the two write different fields, so
                        // the order does not matter.
                        if(indicator.Tur==Resources.StringTable.GetString1437()||indicator.Tur==Resources.StringTable.GetString2104()||indicator.Tur==Resources.StringTable.GetString2105()||indicator.Tur==Resources.StringTable.GetString2106())
                        {
                            System.Windows.Forms.ComboBox priceCombo=createPriceCombo();
                            addRow(paramsTab,Resources.StringTable.GetString2087(),priceCombo);
                            saveActions.Add(delegate
                            {
                                indicator.Fiyat=priceNames[priceCombo.SelectedIndex];
                            });
                        }
                        saveActions.Add(delegate
                        {
                            indicator.Periyot=(int)periodBox.Value;
                        });
                        break;
                    }
            }
    		// Restart at the top, because the style tab is a separate page that uses the same
    		// addRow helper.
    		rowTop=14;
    		// Adds a colour picker row on the style tab. It registers a closure that passes the
    		// picker's final ARGB value to the supplied setter, so each caller decides which
    		// colour field receives it.
    		System.Action<string,int,System.Action<int>> addColorRow=delegate(string colorLabel,int color,System.Action<int> apply)
            {
                ColorPickerControl picker = new ColorPickerControl(false){Size=new System.Drawing.Size(160,23)};
                picker.SelectedArgb = color;
                addRow(styleTab,colorLabel,picker);
                saveActions.Add(delegate
                {
                    apply(picker.SelectedArgb);
                });
    		};
    		// This indexes ColorLabels[0] unconditionally, so every catalog entry needs at least
    		// one colour label.
    		addColorRow(info.ColorLabels[0],indicator.Renk,delegate(int color)
            {
                indicator.Renk=color;
            });
    		// A second colour row appears when the catalog lists two or more labels, or for the
    		// two types mapped to 7 and 8. Those two use a fixed label from the string table when
    		// the catalog has only one.
    		if(info.ColorLabels.Length>1||indicator.Tur==Resources.StringTable.GetString2079()||indicator.Tur==Resources.StringTable.GetString2080())
    			addColorRow(info.ColorLabels.Length>1?info.ColorLabels[1]:Resources.StringTable.GetString1940(),indicator.Renk2,delegate(int color)
                {
                    indicator.Renk2=color;
                });
    		// Only the first matching branch adds a third colour row: for the types mapped to 4
    		// and 10, or, when the catalog lists at least three labels, for the type mapped to 12
    		// or one other type.
    		if(indicator.Tur==Resources.StringTable.GetString2076())
    			addColorRow(Resources.StringTable.GetString2107(),indicator.Renk3,delegate(int color)
                {
                    indicator.Renk3=color;
                });
    		else if(indicator.Tur==Resources.StringTable.GetString2082())
    			addColorRow(Resources.StringTable.GetString1325(),indicator.Renk3,delegate(int color)
                {
                    indicator.Renk3=color;
                });
    		else if(info.ColorLabels.Length>2&&(indicator.Tur==Resources.StringTable.GetString2084()||indicator.Tur==Resources.StringTable.GetString2108()))
    			addColorRow(info.ColorLabels[2],indicator.Renk3,delegate(int color)
                {
                    indicator.Renk3=color;
                });
    		// Thickness is clamped to 1 to 5. A stored 0 therefore shows as 1 and is written back
    		// as 1 on OK.
    		System.Windows.Forms.NumericUpDown thicknessBox=intBox(indicator.Kalinlik,1,5);
    		addRow(styleTab,Resources.StringTable.GetString2109(),thicknessBox);
    		saveActions.Add(delegate
            {
    			indicator.Kalinlik=(int)thicknessBox.Value;
    		});
    		System.Func<int?> getTextColor;
    		// CreateColorOption returns both the control and, through the out parameter, a getter.
    		// The getter is called only at save time, and its nullable result is stored as is.
    		System.Windows.Forms.Control textColorControl=ColorOptions.CreateColorOption(indicator.YaziRenk,out getTextColor);
    		addRow(styleTab,Resources.StringTable.GetString2110(),textColorControl);
    		saveActions.Add(delegate
            {
    			indicator.YaziRenk=getTextColor();
    		});
			// Restart at the top for the levels tab.
			rowTop=14;
			System.Windows.Forms.TextBox levelsBox=new System.Windows.Forms.TextBox{Width=200};
			// Levels are joined with the string table separator using invariant formatting, so
			// they read back with the invariant parse used on save.
			if(indicator.Seviyeler!=null)
				levelsBox.Text=string.Join(Resources.StringTable.GetString1090(),System.Array.ConvertAll(indicator.Seviyeler,delegate(double level)
                {
                    return level.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
                }));
			else
				levelsBox.Text=Resources.StringTable.GetString18();
			addRow(levelsTab,Resources.StringTable.GetString2111(),levelsBox);
			// This closure is registered even when the levels tab is not added. Because the box
			// was filled from the current levels, saving re-parses and rewrites them anyway.
			saveActions.Add(delegate
            {
				System.Collections.Generic.List<double> levels=new System.Collections.Generic.List<double>();
                double parsed;
                // The separator the box is filled with, ';' and ',' split entries, so a decimal comma
                // cannot be used; values need a '.' decimal point. Empty pieces are dropped.
                string[] parts=levelsBox.Text.Split(new string[]{Resources.StringTable.GetString1090(),";",","},System.StringSplitOptions.RemoveEmptyEntries);
                for(int i=0;i<parts.Length;i++)
                {
                    string part = parts[i];
                    // Pieces that do not parse are skipped without any message. For example, "20;
                    // 50,abc" stores [20, 50].
                    if(double.TryParse(part.Trim(),System.Globalization.NumberStyles.Float,System.Globalization.CultureInfo.InvariantCulture,out parsed))
					    levels.Add(parsed);
                }
				// An empty result is stored as null rather than as an empty array.
				indicator.Seviyeler=levels.Count>0?levels.ToArray():null;
			});
    		System.Windows.Forms.TabPage timeTab=new System.Windows.Forms.TabPage(App.Translations.Translate(Resources.StringTable.GetString2112())){Tag=Resources.StringTable.GetString2113()};
    		System.Windows.Forms.CheckBox allCheckBox=new System.Windows.Forms.CheckBox{Text=App.Translations.Translate(Resources.StringTable.GetString2114()),AutoSize=true,Location=new System.Drawing.Point(16,14)},periodCheck;
    		timeTab.Controls.Add(allCheckBox);
            System.Collections.Generic.List<System.Windows.Forms.CheckBox> itemChecks=new System.Collections.Generic.List<System.Windows.Forms.CheckBox>();
    		// The period checkboxes start at y=44, below the "all" checkbox at y=14.
    		int rowStart=44;
    		foreach(string period in TimeFrames.ChartPeriodCodes)
    		{
    			// The boxes are laid out in two columns. The box at position n goes to x = 36 +
    			// (n%2)*150 and y = 44 + (n/2)*24, so n=3 lands at (186, 68). A box starts checked
    			// unless its period code is listed in GizliTf, and all start checked when GizliTf
    			// is null.
    			periodCheck=new System.Windows.Forms.CheckBox{Text=App.Translations.Translate(TimeFrames.FormatPeriodLabel(period)),Tag=period,AutoSize=true,Location=new System.Drawing.Point(36+itemChecks.Count%2*150,rowStart+itemChecks.Count/2*24),Checked=indicator.GizliTf==null||System.Array.IndexOf(indicator.GizliTf,period)<0};
    			itemChecks.Add(periodCheck);
    			timeTab.Controls.Add(periodCheck);
    		}
    		// While true, child CheckedChanged handlers skip recalculating the master. This stops
    		// a bulk toggle from triggering one update per child.
    		bool suppressEvents=false;
    		// Sets the master to Checked when every period is checked, Indeterminate when only
    		// some are, and Unchecked when none are. It raises the flag itself so the assignment
    		// does not feed back through the handlers.
    		System.Action updateMaster=delegate
            {
                suppressEvents=true;
    			// With no period codes, All returns true, so the master shows Checked.
    			allCheckBox.CheckState=itemChecks.All(delegate(System.Windows.Forms.CheckBox box)
                {
                    return box.Checked;
                })?System.Windows.Forms.CheckState.Checked:(itemChecks.Any(delegate(System.Windows.Forms.CheckBox box)
                {
                    return box.Checked;
                })?System.Windows.Forms.CheckState.Indeterminate:System.Windows.Forms.CheckState.Unchecked);
                suppressEvents=false;
    		};
    		allCheckBox.Click+=delegate
            {
                suppressEvents=true;
                // Reads the master's state as the click left it. Any state other than Unchecked
                // checks every period, and Unchecked clears them all.
                bool isChecked= allCheckBox.CheckState!=System.Windows.Forms.CheckState.Unchecked;
    			foreach(System.Windows.Forms.CheckBox box in itemChecks)
    				box.Checked=isChecked;
    		    suppressEvents=false;
                // One recalculation after the bulk change brings the master into line with the
                // children it just set.
                updateMaster();
    		};
    		foreach(System.Windows.Forms.CheckBox box in itemChecks)
    			box.CheckedChanged+=delegate
                {
    				// Changes made one at a time by the user update the master. Changes made
    				// during the bulk toggle are ignored here.
    				if(!suppressEvents)
    					updateMaster();
    			};
    		// Syncs the master once to the initial child states before the dialog is shown.
    		updateMaster();
    		saveActions.Add(delegate
            {
                // The Tag of each period box holds its code, so the saved list contains the codes
                // of the unchecked boxes. If none are unchecked, null is stored.
                string[] hidden=(from box in itemChecks where !box.Checked select (string)box.Tag).ToArray();
    			indicator.GizliTf=hidden.Length==0?null:hidden;
    		});
    		tabs.TabPages.Add(paramsTab);
    		tabs.TabPages.Add(styleTab);
    		// The levels tab is shown only when the catalog says the indicator has levels. Its
    		// save closure is registered either way.
    		if(info.HasLevels)
    			tabs.TabPages.Add(levelsTab);
    		tabs.TabPages.Add(timeTab);
    		// Each button's DialogResult closes the dialog with that result. This is the value
    		// FormClosing checks.
    		System.Windows.Forms.Button okButton=new System.Windows.Forms.Button{Text=App.Translations.Translate(Resources.StringTable.GetString330()),DialogResult=System.Windows.Forms.DialogResult.OK,Size=new System.Drawing.Size(80,26),Location=new System.Drawing.Point(200,310)},cancelButton=new System.Windows.Forms.Button{Text=App.Translations.Translate(Resources.StringTable.GetString704()),DialogResult=System.Windows.Forms.DialogResult.Cancel,Size=new System.Drawing.Size(80,26),Location=new System.Drawing.Point(288,310)};
    		// The tab control is docked at the top with a height of 300, so the buttons at y=310
    		// sit below it inside the 346px client area.
    		ClientSize=new System.Drawing.Size(380,346);
    		Controls.AddRange(new System.Windows.Forms.Control[]{tabs,okButton,cancelButton});
    		// Enter triggers OK and Escape triggers Cancel.
    		AcceptButton=okButton;
    		CancelButton=cancelButton;
    		FormClosing+=delegate(object sender,System.Windows.Forms.FormClosingEventArgs args)
            {
    			// Any other result, including closing from the title bar, returns before any
    			// write, so the settings object stays untouched.
    			if(DialogResult!=System.Windows.Forms.DialogResult.OK)
    				return;
                // Closures run in registration order: parameters, colours, thickness, text colour,
                // levels, then hidden time frames.
                foreach(System.Action save in saveActions)
    				save();
    		};
    	}
    }
}
