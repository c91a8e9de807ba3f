/*
 * Declares the state of the main window's partial class: embedded MQL5 program texts as string
 * constants, runs of numbered integer constants, and fields for menus, toolbars, status labels,
 * split panes, grids, timers, caches, editor documents and trade history. Most MQL5 texts are
 * standalone chart indicators or experts that draw objects or exercise language features. They
 * report what they observed through terminal global variables with fixed names, so those values
 * can be read back and compared with the results worked out here. Every field starts at its
 * default of null, false or zero until other parts of the class assign it, and readonly fields can
 * be assigned only during construction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
namespace Charting
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Notice text kept as one const string, so its wording is fixed at build time and cannot
        /// be replaced at run time. Any per-language variant would need a separate value.
        /// </summary>
        private const string DisclaimerText = "ZalvaRa Trader is only a trading platform. It is not a broker. Deposits, withdrawals, KYC, fund management and similar operations are entirely the responsibility of the institution you are connected to. ZalvaRa Trader is not involved in your financial transactions or your trading activity. ZalvaRa Trader is software that facilitates the execution of trades.";
        /// <summary>
        /// Relative path that uses a Windows backslash separator and has a space in the file name.
        /// Code that builds a full path from it must join it to a root folder, and must quote the
        /// whole path if it is passed on a command line.
        /// </summary>
        private const string ScriptPath = "Scripts\\Sinama iCustom.mq5";
        /// <summary>
        /// MQL5 script with an OnStart entry point. It loads the Custom RSI example indicator with
        /// period 14 through iCustom and copies the three newest values of buffer 0 into b.
        /// ArraySetAsSeries makes b[0] the latest bar. The copied count goes to SINAMA_ICUSTOM_N,
        /// and SINAMA_ICUSTOM_RSI is written only when n &gt; 0. If N reads 0 or below, any RSI
        /// value present was left by an earlier run.
        /// </summary>
        private const string RsiScriptSource = "void OnStart()\n{\n   int h = iCustom(_Symbol, PERIOD_CURRENT, \"Examples\\\\Custom RSI\", 14);\n   double b[];\n   ArraySetAsSeries(b, true);\n   int n = CopyBuffer(h, 0, 0, 3, b);\n   GlobalVariableSet(\"SINAMA_ICUSTOM_N\", n);\n   if(n > 0) GlobalVariableSet(\"SINAMA_ICUSTOM_RSI\", b[0]);\n}\n";
        /// <summary>
        /// Slot0 through Slot7 are eight consecutive constants, each equal to its suffix. Nothing
        /// in these declarations gives them a meaning beyond the number, so changing one value
        /// silently changes every place that uses it.
        /// </summary>
        private const int Slot0 = 0;
        private const int Slot1 = 1;
        private const int Slot2 = 2;
        private const int Slot3 = 3;
        private const int Slot4 = 4;
        private const int Slot5 = 5;
        private const int Slot6 = 6;
        private const int Slot7 = 7;
        /// <summary>
        /// Option10 is declared ahead of Option0 but still equals 10. Like the rest of Option0 to
        /// Option10, its value equals its suffix, so declaration order has no effect.
        /// </summary>
        private const int Option10 = 10;
        private const int Option0 = 0;
        private const int Option1 = 1;
        private const int Option2 = 2;
        private const int Option3 = 3;
        private const int Option4 = 4;
        private const int Option5 = 5;
        private const int Option6 = 6;
        private const int Option7 = 7;
        private const int Option8 = 8;
        private const int Option9 = 9;
        /// <summary>
        /// Step0 through Step12 are thirteen constants equal to their suffixes, giving names to the
        /// integers 0 to 12.
        /// </summary>
        private const int Step0 = 0;
        private const int Step1 = 1;
        private const int Step2 = 2;
        private const int Step3 = 3;
        private const int Step4 = 4;
        private const int Step5 = 5;
        private const int Step6 = 6;
        private const int Step7 = 7;
        private const int Step8 = 8;
        private const int Step9 = 9;
        private const int Step10 = 10;
        private const int Step11 = 11;
        private const int Step12 = 12;
        private const string ScriptWindowTag = "mc-mw-sira";
        /// <summary>
        /// Indicator with no buffers that draws a fixed set of NS5_ objects. OnCalculate returns 0
        /// until at least 80 bars exist, because it indexes as far back as s - 60, where s =
        /// rates_total - 1. With 80 bars, s = 79, so the scan for mx and mn covers bars 19 to 79.
        /// The range r = mx - mn places the dashed line at mn + r * 0.5 and scales the rectangle,
        /// ellipse and triangle. OnChartEvent writes lparam + dparam to NS_OZEL for custom event 7,
        /// writes 10 plus the button state to NS_GBTN on clicks, and counts chart changes in
        /// NS_GDEGISIM.
        /// </summary>
        private const string ChartLabelsScript = "#property indicator_chart_window\r\n#property indicator_buffers 0\r\n#property indicator_plots 0\r\nint OnInit(){ return(INIT_SUCCEEDED); }\r\nvoid OnDeinit(const int r){ ObjectsDeleteAll(0, \"NS5_\"); }\r\nvoid OnChartEvent(const int id, const long &lparam, const double &dparam, const string &sparam)\r\n{\r\n   if(id == CHARTEVENT_CUSTOM + 7) GlobalVariableSet(\"NS_OZEL\", (double)lparam + dparam);\r\n   if(id == CHARTEVENT_OBJECT_CLICK && sparam == \"NS5_BTN\") GlobalVariableSet(\"NS_GBTN\", 10 + ObjectGetInteger(0, \"NS5_BTN\", OBJPROP_STATE));\r\n   if(id == CHARTEVENT_CHART_CHANGE) GlobalVariableSet(\"NS_GDEGISIM\", GlobalVariableGet(\"NS_GDEGISIM\") + 1);\r\n}\r\nvoid Lbl(string n, string t, int c, int a, color k)\r\n{\r\n   if(ObjectFind(0, n) < 0) ObjectCreate(0, n, OBJ_LABEL, 0, 0, 0);\r\n   ObjectSetInteger(0, n, OBJPROP_CORNER, c); ObjectSetInteger(0, n, OBJPROP_ANCHOR, a);\r\n   ObjectSetInteger(0, n, OBJPROP_XDISTANCE, 12); ObjectSetInteger(0, n, OBJPROP_YDISTANCE, 26);\r\n   ObjectSetInteger(0, n, OBJPROP_COLOR, k); ObjectSetInteger(0, n, OBJPROP_FONTSIZE, 11); ObjectSetString(0, n, OBJPROP_TEXT, t);\r\n}\r\nint OnCalculate(const int rates_total, const int prev_calculated, const datetime &time[], const double &open[], const double &high[], const double &low[], const double &close[], const long &tick_volume[], const long &volume[], const int &spread[])\r\n{\r\n   if(rates_total < 80) return(0);\r\n   int s = rates_total - 1;\r\n   double mx = high[s], mn = low[s];\r\n   for(int i = s - 60; i <= s; i++) { if(high[i] > mx) mx = high[i]; if(low[i] < mn) mn = low[i]; }\r\n   double r = mx - mn;\r\n   Lbl(\"NS5_LU\", \"MT5 sol ust\", CORNER_LEFT_UPPER, ANCHOR_LEFT_UPPER, clrDodgerBlue);\r\n   Lbl(\"NS5_RU\", \"MT5 sag ust\", CORNER_RIGHT_UPPER, ANCHOR_RIGHT_UPPER, clrOrange);\r\n   Lbl(\"NS5_LL\", \"MT5 sol alt\", CORNER_LEFT_LOWER, ANCHOR_LEFT_LOWER, clrLimeGreen);\r\n   Lbl(\"NS5_RL\", \"MT5 sag alt\", CORNER_RIGHT_LOWER, ANCHOR_RIGHT_LOWER, clrMagenta);\r\n   ObjectCreate(0, \"NS5_RLBL\", OBJ_RECTANGLE_LABEL, 0, 0, 0);\r\n   ObjectSetInteger(0, \"NS5_RLBL\", OBJPROP_XDISTANCE, 12); ObjectSetInteger(0, \"NS5_RLBL\", OBJPROP_YDISTANCE, 50);\r\n   ObjectSetInteger(0, \"NS5_RLBL\", OBJPROP_XSIZE, 150); ObjectSetInteger(0, \"NS5_RLBL\", OBJPROP_YSIZE, 50);\r\n   ObjectSetInteger(0, \"NS5_RLBL\", OBJPROP_BGCOLOR, clrMidnightBlue); ObjectSetInteger(0, \"NS5_RLBL\", OBJPROP_COLOR, clrSilver);\r\n   ObjectCreate(0, \"NS5_BTN\", OBJ_BUTTON, 0, 0, 0);\r\n   ObjectSetInteger(0, \"NS5_BTN\", OBJPROP_XDISTANCE, 170); ObjectSetInteger(0, \"NS5_BTN\", OBJPROP_YDISTANCE, 50);\r\n   ObjectSetInteger(0, \"NS5_BTN\", OBJPROP_XSIZE, 110); ObjectSetInteger(0, \"NS5_BTN\", OBJPROP_YSIZE, 24); ObjectSetString(0, \"NS5_BTN\", OBJPROP_TEXT, \"Dugme\");\r\n   ObjectCreate(0, \"NS5_EDT\", OBJ_EDIT, 0, 0, 0);\r\n   ObjectSetInteger(0, \"NS5_EDT\", OBJPROP_XDISTANCE, 290); ObjectSetInteger(0, \"NS5_EDT\", OBJPROP_YDISTANCE, 50);\r\n   ObjectSetInteger(0, \"NS5_EDT\", OBJPROP_XSIZE, 110); ObjectSetInteger(0, \"NS5_EDT\", OBJPROP_YSIZE, 24); ObjectSetString(0, \"NS5_EDT\", OBJPROP_TEXT, \"0.01\");\r\n   ObjectCreate(0, \"NS5_TXT\", OBJ_TEXT, 0, time[s - 55], mx);\r\n   ObjectSetString(0, \"NS5_TXT\", OBJPROP_TEXT, \"OBJ_TEXT (zaman/fiyat)\"); ObjectSetInteger(0, \"NS5_TXT\", OBJPROP_COLOR, clrGold);\r\n   ObjectCreate(0, \"NS5_HL\", OBJ_HLINE, 0, 0, mn + r * 0.5); ObjectSetInteger(0, \"NS5_HL\", OBJPROP_COLOR, clrAqua); ObjectSetInteger(0, \"NS5_HL\", OBJPROP_STYLE, STYLE_DASH);\r\n   ObjectCreate(0, \"NS5_VL\", OBJ_VLINE, 0, time[s - 40], 0); ObjectSetInteger(0, \"NS5_VL\", OBJPROP_COLOR, clrGray);\r\n   ObjectCreate(0, \"NS5_TR\", OBJ_TREND, 0, time[s - 60], mn, time[s - 20], mx); ObjectSetInteger(0, \"NS5_TR\", OBJPROP_RAY_RIGHT, true); ObjectSetInteger(0, \"NS5_TR\", OBJPROP_WIDTH, 2);\r\n   ObjectCreate(0, \"NS5_RC\", OBJ_RECTANGLE, 0, time[s - 35], mn + r * 0.1, time[s - 25], mn + r * 0.3); ObjectSetInteger(0, \"NS5_RC\", OBJPROP_FILL, true); ObjectSetInteger(0, \"NS5_RC\", OBJPROP_BACK, true); ObjectSetInteger(0, \"NS5_RC\", OBJPROP_COLOR, clrDarkSlateGray);\r\n   ObjectCreate(0, \"NS5_FIB\", OBJ_FIBO, 0, time[s - 18], mx, time[s - 5], mn); ObjectSetInteger(0, \"NS5_FIB\", OBJPROP_COLOR, clrSandyBrown);\r\n   ObjectCreate(0, \"NS5_UP\", OBJ_ARROW_UP, 0, time[s - 12], low[s - 12]); ObjectSetInteger(0, \"NS5_UP\", OBJPROP_COLOR, clrLime);\r\n   ObjectCreate(0, \"NS5_DN\", OBJ_ARROW_DOWN, 0, time[s - 9], high[s - 9]); ObjectSetInteger(0, \"NS5_DN\", OBJPROP_COLOR, clrRed);\r\n   ObjectCreate(0, \"NS5_BUY\", OBJ_ARROW_BUY, 0, time[s - 6], low[s - 6]); ObjectSetInteger(0, \"NS5_BUY\", OBJPROP_COLOR, clrDodgerBlue);\r\n   ObjectCreate(0, \"NS5_RP\", OBJ_ARROW_RIGHT_PRICE, 0, time[s - 3], close[s - 3]); ObjectSetInteger(0, \"NS5_RP\", OBJPROP_COLOR, clrTeal);\r\n   ObjectCreate(0, \"NS5_ELP\", OBJ_ELLIPSE, 0, time[s - 58], mn + r * 0.6, time[s - 45], mn + r * 0.9); ObjectSetInteger(0, \"NS5_ELP\", OBJPROP_COLOR, clrViolet);\r\n   ObjectCreate(0, \"NS5_TRI\", OBJ_TRIANGLE, 0, time[s - 50], mn, time[s - 44], mn + r * 0.25, time[s - 38], mn + r * 0.05); ObjectSetInteger(0, \"NS5_TRI\", OBJPROP_COLOR, clrKhaki);\r\n   return(rates_total);\r\n}\r\n";
        /// <summary>
        /// Indicator written against the older MT4-style object API. Series arrays such as Time[40]
        /// and High[8] count back from the newest bar at index 0. start() draws the NS4_ objects
        /// and then stores probes in NS4_ globals: the object total, the trend's type, the label's
        /// corner, ObjectFind for NS4_HL and for YOK_BOYLE (which this script never creates), and
        /// the description length. It also stores whether a second create of NS4_HL succeeds,
        /// GetLastError read right after that create, and NS4_HL's price. deinit calls
        /// ObjectsDeleteAll() with no prefix, which clears every object on the chart.
        /// </summary>
        private const string LegacyMt4Script = "#property indicator_chart_window\r\nint init(){ return(0); }\r\nint deinit(){ ObjectsDeleteAll(); return(0); }\r\nint start()\r\n{\r\n   if(ObjectFind(\"NS4_LBL\") < 0) ObjectCreate(\"NS4_LBL\", OBJ_LABEL, 0, 0, 0);\r\n   ObjectSet(\"NS4_LBL\", OBJPROP_CORNER, 1);\r\n   ObjectSet(\"NS4_LBL\", OBJPROP_XDISTANCE, 12);\r\n   ObjectSet(\"NS4_LBL\", OBJPROP_YDISTANCE, 60);\r\n   ObjectSetText(\"NS4_LBL\", \"MT4 eski API - sag ust (kose 1)\", 12, \"Arial\", Yellow);\r\n   ObjectCreate(\"NS4_HL\", OBJ_HLINE, 0, 0, Close[0]);\r\n   ObjectSet(\"NS4_HL\", OBJPROP_COLOR, Aqua); ObjectSet(\"NS4_HL\", OBJPROP_STYLE, STYLE_DOT);\r\n   ObjectCreate(\"NS4_TR\", OBJ_TREND, 0, Time[40], Low[40], Time[8], High[8]);\r\n   ObjectSet(\"NS4_TR\", OBJPROP_COLOR, Orange);\r\n   ObjectCreate(\"NS4_AR\", OBJ_ARROW, 0, Time[4], High[4]);\r\n   ObjectSet(\"NS4_AR\", OBJPROP_ARROWCODE, 234); ObjectSet(\"NS4_AR\", OBJPROP_COLOR, Red); ObjectSet(\"NS4_AR\", OBJPROP_WIDTH, 2);\r\n   ObjectCreate(\"NS4_RC\", OBJ_RECTANGLE, 0, Time[30], High[30], Time[20], Low[20]);\r\n   ObjectSet(\"NS4_RC\", OBJPROP_COLOR, DarkSlateGray); ObjectSet(\"NS4_RC\", OBJPROP_BACK, true);\r\n   ObjectCreate(\"NS4_TX\", OBJ_TEXT, 0, Time[25], High[25]);\r\n   ObjectSetText(\"NS4_TX\", \"MT4 metin\", 10, \"Arial\", White);\r\n   GlobalVariableSet(\"NS4_TOPLAM\", ObjectsTotal());\r\n   GlobalVariableSet(\"NS4_TUR\", ObjectType(\"NS4_TR\"));\r\n   GlobalVariableSet(\"NS4_KOSE\", ObjectGet(\"NS4_LBL\", OBJPROP_CORNER));\r\n   GlobalVariableSet(\"NS4_BUL\", ObjectFind(\"NS4_HL\"));\r\n   GlobalVariableSet(\"NS4_YOK\", ObjectFind(\"YOK_BOYLE\"));\r\n   GlobalVariableSet(\"NS4_ACIKLAMA\", StringLen(ObjectDescription(\"NS4_LBL\")));\r\n   GlobalVariableSet(\"NS4_TEKRAR\", ObjectCreate(\"NS4_HL\", OBJ_HLINE, 0, 0, Close[0]) ? 1 : 0);\r\n   GlobalVariableSet(\"NS4_HATA\", GetLastError());\r\n   GlobalVariableSet(\"NS4_FIYAT\", ObjectGet(\"NS4_HL\", OBJPROP_PRICE1));\r\n   return(0);\r\n}\r\n";
        /// <summary>
        /// Indicator that traces argument passing and struct copying into CV_ globals. Worked
        /// through: Arttir gives a = 3 and b = 3.0, the second Doldur call leaves liste[1].fiyat at
        /// 8.0, and Degistir gives CV_DT = 100 + 7 = 107. Struct assignment copies, so the later
        /// edits to b1, c1, liste[0], e1 and liste2 leave a1.fiyat at 1.1 with ek[0] = 7, c1.fiyat
        /// at 1.3, tek.adet at 9 and liste[1].fiyat at 8.0. Ata2 sets liste[2].fiyat to 1.1. Ikile
        /// makes dz[1] = 8, r2 = 6, and Takas gives CV_R3 = 3 * 10 + 1 = 31.
        /// </summary>
        private const string StructDemoScript = "#property indicator_chart_window\r\n#property indicator_buffers 0\r\n#property indicator_plots 0\r\nstruct Nokta { double fiyat; int adet; double ek[3]; };\r\nNokta liste[];\r\nNokta tek;\r\nvoid Arttir(int &x, double &y, const string &ad) { x += 2; y *= 2; }\r\nvoid Doldur(Nokta &n, double f) { n.fiyat = f; n.adet++; }\r\nbool EnBuyuk(const double &arr[], double &enb) { enb = arr[ArrayMaximum(arr)]; return true; }\r\nvoid Degistir(datetime &t, long &l) { t = 100; l = 7; }\r\nNokta Al() { return tek; }\r\nvoid Ata2(Nokta &n, Nokta &k) { n = k; }\r\nvoid Ikile(double &x) { x *= 2; }\r\nint Arttir2(int &k) { k++; return k; }\r\nvoid Takas(double &x, double &y) { double t = x; x = y; y = t; }\r\nNokta liste2[];\r\nint OnInit(){ return(INIT_SUCCEEDED); }\r\nint OnCalculate(const int rates_total, const int prev_calculated, const int begin, const double &price[])\r\n{\r\n   int a = 1; double b = 1.5; string s = \"x\";\r\n   Arttir(a, b, s);\r\n   ArrayResize(liste, 3);\r\n   Doldur(liste[1], 7.5); Doldur(liste[1], 8.0);\r\n   liste[2].ek[1] = 4;\r\n   tek.adet = 9;\r\n   double m = 0; EnBuyuk(price, m);\r\n   datetime t = 0; long l = 0; Degistir(t, l);\r\n   GlobalVariableSet(\"CV_A\", a); GlobalVariableSet(\"CV_B\", b);\r\n   GlobalVariableSet(\"CV_F\", liste[1].fiyat); GlobalVariableSet(\"CV_N\", liste[1].adet); GlobalVariableSet(\"CV_E\", liste[2].ek[1]);\r\n   GlobalVariableSet(\"CV_T\", tek.adet); GlobalVariableSet(\"CV_M\", m > 0 ? 1 : 0); GlobalVariableSet(\"CV_DT\", (double)t + l);\r\n   Nokta a1; a1.fiyat = 1.1; a1.ek[0] = 7;\r\n   Nokta b1 = a1; b1.fiyat = 1.2; b1.ek[0] = 8;\r\n   Nokta c1; c1 = a1; c1.fiyat = 1.3;\r\n   liste[0] = a1; liste[0].fiyat = 5;\r\n   Nokta e1 = Al(); e1.adet = 100;\r\n   ArrayResize(liste2, 3); ArrayCopy(liste2, liste); liste2[1].fiyat = 99;\r\n   Ata2(liste[2], a1);\r\n   GlobalVariableSet(\"CV_K1\", a1.fiyat); GlobalVariableSet(\"CV_K2\", a1.ek[0]); GlobalVariableSet(\"CV_K3\", c1.fiyat);\r\n   GlobalVariableSet(\"CV_K4\", tek.adet); GlobalVariableSet(\"CV_K5\", liste[1].fiyat); GlobalVariableSet(\"CV_K6\", liste[2].fiyat);\r\n   double dz[]; ArrayResize(dz, 3); dz[1] = 4; Ikile(dz[1]);\r\n   int sy[]; ArrayResize(sy, 2); sy[0] = 5; double r2 = 0; if(Arttir2(sy[0]) > 5) r2 = sy[0];\r\n   GlobalVariableSet(\"CV_R1\", dz[1]); GlobalVariableSet(\"CV_R2\", r2);\r\n   dz[0] = 1; dz[2] = 3; Takas(dz[0], dz[2]); GlobalVariableSet(\"CV_R3\", dz[0] * 10 + dz[2]);\r\n   return(rates_total);\r\n}\r\n";
        /// <summary>
        /// Indicator that expects objects KC1, KC2 and KC3 to exist already, since it only reads,
        /// changes, moves or deletes them. OnInit enables object create and delete events so
        /// OnChartEvent can flag KN_OLUSTU and KN_SILINDI for KC4. The KC2 drag and change flags
        /// depend on those events arriving. Every OnCalculate call refreshes KN_TOPLAM, KN_FIYAT,
        /// KN_TUR and KN_BUL. The yapildi flag limits the recolor, the width change, the move of
        /// KC2's anchor 1 to bar rates_total - 3, and the deletion of KC3 to the first call.
        /// </summary>
        private const string ObjectEventScript = "#property indicator_chart_window\r\n#property indicator_buffers 0\r\n#property indicator_plots 0\r\nbool yapildi = false;\r\nint OnInit(){ ChartSetInteger(0, CHART_EVENT_OBJECT_CREATE, true); ChartSetInteger(0, CHART_EVENT_OBJECT_DELETE, true); return(INIT_SUCCEEDED); }\r\nvoid OnChartEvent(const int id, const long &lparam, const double &dparam, const string &sparam)\r\n{\r\n   if(id == CHARTEVENT_OBJECT_CREATE && sparam == \"KC4\") GlobalVariableSet(\"KN_OLUSTU\", 1);\r\n   if(id == CHARTEVENT_OBJECT_DELETE && sparam == \"KC4\") GlobalVariableSet(\"KN_SILINDI\", 1);\r\n   if(id == CHARTEVENT_OBJECT_DRAG && sparam == \"KC2\") GlobalVariableSet(\"KN_TASINDI\", 1);\r\n   if(id == CHARTEVENT_OBJECT_CHANGE && sparam == \"KC2\") GlobalVariableSet(\"KN_DEGISTI\", 1);\r\n}\r\nint OnCalculate(const int rates_total, const int prev_calculated, const datetime &time[], const double &open[], const double &high[], const double &low[], const double &close[], const long &tick_volume[], const long &volume[], const int &spread[])\r\n{\r\n   GlobalVariableSet(\"KN_TOPLAM\", ObjectsTotal(0));\r\n   GlobalVariableSet(\"KN_FIYAT\", ObjectGetDouble(0, \"KC1\", OBJPROP_PRICE, 0));\r\n   GlobalVariableSet(\"KN_TUR\", (double)ObjectGetInteger(0, \"KC1\", OBJPROP_TYPE));\r\n   GlobalVariableSet(\"KN_BUL\", ObjectFind(0, \"KC2\"));\r\n   if(!yapildi)\r\n   {\r\n      yapildi = true;\r\n      ObjectSetInteger(0, \"KC1\", OBJPROP_COLOR, clrMagenta);\r\n      ObjectSetInteger(0, \"KC1\", OBJPROP_WIDTH, 3);\r\n      ObjectMove(0, \"KC2\", 1, time[rates_total - 3], close[rates_total - 3]);\r\n      ObjectDelete(0, \"KC3\");\r\n   }\r\n   return(rates_total);\r\n}\r\n";
        /// <summary>
        /// Include text that defines KANVAS_RENK and IncMetin, the two names CanvasScript takes
        /// from its quoted #include of SinamaInc.mqh. CanvasScript compiles only if this text is
        /// available under that file name where quoted includes are searched.
        /// </summary>
        private const string CanvasIncludeSource = "#define KANVAS_RENK clrNavy\r\nstring IncMetin() { return \"Kanvas + include\"; }\r\n";
        /// <summary>
        /// Indicator that draws on a 240 by 100 ARGB bitmap label named NSK at (20, 160). OnInit
        /// creates the canvas and OnDeinit destroys it, so the bitmap lasts exactly as long as the
        /// indicator. Each OnCalculate call redraws from scratch: erase to KANVAS_RENK with alpha
        /// 220, fill an orange rectangle from (8, 8) to (70, 45), then draw the line, the
        /// translucent circle, the silver border and the centered IncMetin text. Update then shows
        /// the result. KV_P reads pixel (20, 20), which lies inside the orange rectangle, and masks
        /// it with 0xFFFFFF to drop the alpha byte.
        /// </summary>
        private const string CanvasScript = "#property indicator_chart_window\r\n#property indicator_buffers 0\r\n#property indicator_plots 0\r\n#include <Canvas\\Canvas.mqh>\r\n#include \"SinamaInc.mqh\"\r\nCCanvas c;\r\nint OnInit(){ c.CreateBitmapLabel(\"NSK\", 20, 160, 240, 100, COLOR_FORMAT_ARGB_NORMALIZE); return(INIT_SUCCEEDED); }\r\nvoid OnDeinit(const int r){ c.Destroy(); }\r\nint OnCalculate(const int rates_total, const int prev_calculated, const int begin, const double &price[])\r\n{\r\n   c.Erase(ColorToARGB(KANVAS_RENK, 220));\r\n   c.FillRectangle(8, 8, 70, 45, ColorToARGB(clrOrange));\r\n   c.Line(0, 99, 239, 0, 0xFFFFFFFF);\r\n   c.FillCircle(180, 40, 26, ColorToARGB(clrLime, 170));\r\n   c.Rectangle(0, 0, 239, 99, ColorToARGB(clrSilver));\r\n   c.FontSet(\"Arial\", 13);\r\n   c.TextOut(120, 78, IncMetin(), ColorToARGB(clrWhite), TA_CENTER | TA_VCENTER);\r\n   c.Update();\r\n   GlobalVariableSet(\"KV_W\", c.TextWidth(\"Merhaba\"));\r\n   GlobalVariableSet(\"KV_P\", (double)(c.PixelGet(20, 20) & 0xFFFFFF));\r\n   return(rates_total);\r\n}\r\n";
        /// <summary>
        /// Indicator that embeds a GBPUSD M15 chart object named ICG at (30, 40), sized 420 by 240,
        /// with scale 2 and no date scale. OBJPROP_CHART_ID returns the embedded chart's own id,
        /// which the following ChartSetInteger calls use to hide its price scale and set its
        /// background. IC_ID, IC_W and IC_S record whether that id is positive, the embedded width
        /// in pixels, and whether its symbol is GBPUSD. OnDeinit removes ICG, and OnCalculate does
        /// nothing.
        /// </summary>
        private const string ChartObjectScript = "#property indicator_chart_window\r\n#property indicator_buffers 0\r\n#property indicator_plots 0\r\nint OnInit()\r\n{\r\n   ObjectCreate(0, \"ICG\", OBJ_CHART, 0, 0, 0);\r\n   ObjectSetString(0, \"ICG\", OBJPROP_SYMBOL, \"GBPUSD\");\r\n   ObjectSetInteger(0, \"ICG\", OBJPROP_PERIOD, PERIOD_M15);\r\n   ObjectSetInteger(0, \"ICG\", OBJPROP_XDISTANCE, 30); ObjectSetInteger(0, \"ICG\", OBJPROP_YDISTANCE, 40);\r\n   ObjectSetInteger(0, \"ICG\", OBJPROP_XSIZE, 420); ObjectSetInteger(0, \"ICG\", OBJPROP_YSIZE, 240);\r\n   ObjectSetInteger(0, \"ICG\", OBJPROP_CHART_SCALE, 2);\r\n   ObjectSetInteger(0, \"ICG\", OBJPROP_DATE_SCALE, false);\r\n   long id = ObjectGetInteger(0, \"ICG\", OBJPROP_CHART_ID);\r\n   ChartSetInteger(id, CHART_SHOW_PRICE_SCALE, false);\r\n   ChartSetInteger(id, CHART_COLOR_BACKGROUND, clrMidnightBlue);\r\n   GlobalVariableSet(\"IC_ID\", id > 0 ? 1 : 0); GlobalVariableSet(\"IC_W\", (double)ChartGetInteger(id, CHART_WIDTH_IN_PIXELS)); GlobalVariableSet(\"IC_S\", ChartSymbol(id) == \"GBPUSD\" ? 1 : 0);\r\n   return(INIT_SUCCEEDED);\r\n}\r\nvoid OnDeinit(const int r) { ObjectDelete(0, \"ICG\"); }\r\nint OnCalculate(const int rates_total, const int prev_calculated, const int begin, const double &price[]) { return(rates_total); }\r\n";
        /// <summary>
        /// Indicator tracing class copies, pointers and casts into SN_ globals. b = a copies, so
        /// SN_A = 1 * 10 + 5 = 15. q aliases p, so SN_P = 4. After a.m_isaret = p and b = a, b's
        /// pointer still targets p, so writing 7 through it gives SN_PA = 7 + 100 = 107. SN_CP and
        /// SN_CP2 check p before and after delete, and SN_D checks that fresh pointer-array slots
        /// are NULL. SN_N = 9, the dynamic_cast succeeds so SN_DC = 3, and copying d1 leaves SN_TK
        /// = 3. SN_YIK counts CKutu destructor runs.
        /// </summary>
        private const string ClassDemoScript = "#property indicator_chart_window\r\n#property indicator_buffers 0\r\n#property indicator_plots 0\r\nclass CNokta\r\n  {\r\npublic:\r\n   double x;\r\n   CNokta() { x = 0; }\r\n  };\r\nclass CKutu\r\n  {\r\npublic:\r\n   CNokta m_merkez;\r\n   CNokta *m_isaret;\r\n   int m_sayac;\r\n   CKutu() { m_sayac = 0; m_isaret = NULL; }\r\n   ~CKutu() { GlobalVariableSet(\"SN_YIK\", GlobalVariableGet(\"SN_YIK\") + 1); }\r\n   CNokta *Isaret() { return m_isaret; }\r\n  };\r\nclass CTuretilmis : public CKutu\r\n  {\r\npublic:\r\n   int m_ek;\r\n   CTuretilmis() { m_ek = 3; }\r\n  };\r\nCNokta *Yeni(double v) { CNokta *p = new CNokta(); p.x = v; return p; }\r\nint OnInit()\r\n{\r\n   CKutu a; a.m_merkez.x = 1; a.m_sayac = 5;\r\n   CKutu b; b = a; b.m_merkez.x = 2; b.m_sayac = 6;\r\n   GlobalVariableSet(\"SN_A\", a.m_merkez.x * 10 + a.m_sayac);\r\n   CNokta *p = Yeni(3); CNokta *q = p; q.x = 4;\r\n   GlobalVariableSet(\"SN_P\", p.x);\r\n   a.m_isaret = p; b = a; b.m_isaret.x = 7;\r\n   GlobalVariableSet(\"SN_PA\", p.x + (b.Isaret() == p ? 100 : 0));\r\n   GlobalVariableSet(\"SN_CP\", CheckPointer(p) == POINTER_DYNAMIC ? 1 : 0);\r\n   delete p;\r\n   GlobalVariableSet(\"SN_CP2\", CheckPointer(p) == POINTER_INVALID ? 1 : 0);\r\n   CKutu *k = new CKutu(); delete k;\r\n   CNokta *dizi[]; ArrayResize(dizi, 3);\r\n   GlobalVariableSet(\"SN_D\", dizi[1] == NULL ? 1 : 0);\r\n   CNokta nd[]; ArrayResize(nd, 2); nd[1].x = 9;\r\n   GlobalVariableSet(\"SN_N\", nd[1].x);\r\n   CKutu *t = new CTuretilmis();\r\n   CTuretilmis *tt = dynamic_cast<CTuretilmis *>(t);\r\n   GlobalVariableSet(\"SN_DC\", tt != NULL ? tt.m_ek : -1);\r\n   CTuretilmis d1; CTuretilmis d2 = d1; d2.m_ek = 8;\r\n   GlobalVariableSet(\"SN_TK\", d1.m_ek);\r\n   return(INIT_SUCCEEDED);\r\n}\r\nint OnCalculate(const int rates_total, const int prev_calculated, const int begin, const double &price[]) { return(rates_total); }\r\n";
        /// <summary>
        /// Indicator whose CIz destructor increments the global named KP_ plus ad, counting
        /// destructor runs per instance name. During OnInit, yerel dies at the end of Fonk, y2 dies
        /// at Fonk2's early return, and deleting s destroys its member m_uye. With counters
        /// starting at zero, KP_ONINIT = 1 * 100 + 1 * 10 + 1 = 111. g_genel is global and is
        /// destroyed only at unload, so KP_GENEL is not part of that sum.
        /// </summary>
        private const string DestructorDemoScript = "#property indicator_chart_window\r\n#property indicator_buffers 0\r\n#property indicator_plots 0\r\nclass CIz\r\n  {\r\npublic:\r\n   string ad;\r\n   CIz() { ad = \"\"; }\r\n   ~CIz() { GlobalVariableSet(\"KP_\" + ad, GlobalVariableGet(\"KP_\" + ad) + 1); }\r\n  };\r\nclass CSahip\r\n  {\r\npublic:\r\n   CIz m_uye;\r\n   CSahip() { m_uye.ad = \"UYE\"; }\r\n  };\r\nCIz g_genel;\r\nvoid Fonk()\r\n  {\r\n   CIz yerel; yerel.ad = \"YEREL\";\r\n  }\r\nvoid Fonk2() { CIz y2; y2.ad = \"ERKEN\"; if(true) return; }\r\nint OnInit()\r\n{\r\n   g_genel.ad = \"GENEL\";\r\n   Fonk(); Fonk2();\r\n   CSahip *s = new CSahip(); delete s;\r\n   GlobalVariableSet(\"KP_ONINIT\", GlobalVariableGet(\"KP_YEREL\") * 100 + GlobalVariableGet(\"KP_ERKEN\") * 10 + GlobalVariableGet(\"KP_UYE\"));\r\n   return(INIT_SUCCEEDED);\r\n}\r\nvoid OnDeinit(const int r) { }\r\nint OnCalculate(const int rates_total, const int prev_calculated, const int begin, const double &price[]) { return(rates_total); }\r\n";
        /// <summary>
        /// Indicator testing overloaded operators, with results in OP_ globals. The custom
        /// operator= stores twice the source value, so d = a with a.x = 2 gives OP_D = 4. Then a2.x
        /// = 4 equals d, and b == b holds, so OP_E = 10 + 1 = 11. a[3] returns x * 3 = 6 for OP_I,
        /// a &lt; b compares 2 with 3 so OP_K = 1, and a += 1.5 makes OP_A = 3.5. operator&lt; is
        /// declared in the class and defined after it.
        /// </summary>
        private const string OperatorDemoScript = "#property indicator_chart_window\r\n#property indicator_buffers 0\r\n#property indicator_plots 0\r\nclass CVek\r\n  {\r\npublic:\r\n   double x;\r\n   CVek() { x = 0; }\r\n   CVek operator+(const CVek &o) { CVek r; r.x = x + o.x; return r; }\r\n   bool operator==(const CVek &o) { return x == o.x; }\r\n   void operator=(const CVek &o) { x = o.x * 2; }\r\n   double operator[](int i) { return x * i; }\r\n   CVek operator-() { CVek r; r.x = -x; return r; }\r\n   void operator+=(double v) { x += v; }\r\n   bool operator<(const CVek &o);\r\n  };\r\nbool CVek::operator<(const CVek &o) { return x < o.x; }\r\nint OnInit()\r\n{\r\n   CVek a; a.x = 2; CVek b; b.x = 3;\r\n   CVek c = a + b;\r\n   CVek d; d = a;\r\n   CVek a2; a2.x = 4;\r\n   double ix = a[3];\r\n   CVek n = -a;\r\n   bool kucuk = a < b;\r\n   a += 1.5;\r\n   CVek *p = NULL;\r\n   GlobalVariableSet(\"OP_C\", c.x); GlobalVariableSet(\"OP_D\", d.x); GlobalVariableSet(\"OP_E\", (a2 == d ? 10 : 0) + (b == b ? 1 : 0));\r\n   GlobalVariableSet(\"OP_I\", ix); GlobalVariableSet(\"OP_N\", n.x); GlobalVariableSet(\"OP_A\", a.x); GlobalVariableSet(\"OP_P\", p == NULL ? 1 : 0); GlobalVariableSet(\"OP_K\", kucuk ? 1 : 0);\r\n   return(INIT_SUCCEEDED);\r\n}\r\nint OnCalculate(const int rates_total, const int prev_calculated, const int begin, const double &price[]) { return(rates_total); }\r\n";
        /// <summary>
        /// Indicator testing function and class templates, with results in TP_ globals. Takas2
        /// swaps i1 and i2 to 3 and 7 before they are used, so TP_E = 4.5 + 7 * 10 + 2 * 100 =
        /// 274.5 and TP_T = 3 * 10 + 7 = 37. Ilk returns "ab", so TP_S = 2 + 10 = 12. Ekle grows
        /// m_d by one slot per call, and Toplam starts from m_d[0], so it needs at least one
        /// element. yd gives 3.5 + 2.0 * 10 = 23.5 for TP_Y, ys concatenates to "xy", and the heap
        /// int stack sums to TP_P = 10.
        /// </summary>
        private const string TemplateDemoScript = "#property indicator_chart_window\r\n#property indicator_buffers 0\r\n#property indicator_plots 0\r\ntemplate<typename T>\r\nT Enb(T a, T b) { return a > b ? a : b; }\r\ntemplate<typename T>\r\nT Ilk(T a, T b) { return a; }\r\ntemplate<typename T>\r\nvoid Takas2(T &a, T &b) { T t = a; a = b; b = t; }\r\ntemplate<typename T>\r\nclass CYigin\r\n  {\r\npublic:\r\n   T m_d[];\r\n   int m_n;\r\n   CYigin() { m_n = 0; }\r\n   void Ekle(T v) { ArrayResize(m_d, m_n + 1); m_d[m_n] = v; m_n++; }\r\n   T Al(int i);\r\n   T Toplam() { T t = m_d[0]; for(int i = 1; i < m_n; i++) t = t + m_d[i]; return t; }\r\n  };\r\ntemplate<typename T>\r\nT CYigin::Al(int i) { return m_d[i]; }\r\nint OnInit()\r\n{\r\n   double x = 2.5, y = 4.5; int i1 = 7, i2 = 3; string s1 = \"ab\", s2 = \"cd\";\r\n   CYigin<double> yd; yd.Ekle(1.5); yd.Ekle(2.0);\r\n   CYigin<string> ys; ys.Ekle(\"x\"); ys.Ekle(\"y\");\r\n   CYigin<int> *yp = new CYigin<int>(); yp.Ekle(4); yp.Ekle(6);\r\n   Takas2(i1, i2);\r\n   GlobalVariableSet(\"TP_E\", Enb(x, y) + Enb(i1, i2) * 10 + Enb<int>(1, 2) * 100);\r\n   GlobalVariableSet(\"TP_S\", StringLen(Ilk(s1, s2)) + (Ilk(s1, s2) == \"ab\" ? 10 : 0));\r\n   GlobalVariableSet(\"TP_Y\", yd.Toplam() + yd.Al(1) * 10);\r\n   GlobalVariableSet(\"TP_Z\", ys.Toplam() == \"xy\" ? 1 : 0);\r\n   GlobalVariableSet(\"TP_P\", yp.Toplam());\r\n   GlobalVariableSet(\"TP_T\", i1 * 10 + i2);\r\n   delete yp;\r\n   return(INIT_SUCCEEDED);\r\n}\r\nint OnCalculate(const int rates_total, const int prev_calculated, const int begin, const double &price[]) { return(rates_total); }\r\n";
        /// <summary>
        /// Indicator testing string comparison operators in several expression contexts. Each
        /// passing check adds its own power of ten to r, so the decimal digits of TM_R show which
        /// of the eight conditions held. For example, if only the first three hold, TM_R = 1 + 10 +
        /// 100 = 111. The Symbol() check needs a non-empty symbol, the StringLen check passes
        /// because "x &gt; y" has five characters, and the last check also needs Kucuk("B", "a") to
        /// be true.
        /// </summary>
        private const string StringCompareScript = "#property indicator_chart_window\r\n#property indicator_buffers 0\r\n#property indicator_plots 0\r\nstruct SMetin { string ad; int n; };\r\nstring Ad() { return \"k\"; }\r\nbool Kucuk(string x, string y) { return x < y; }\r\nint OnInit()\r\n{\r\n   string a = \"abc\", b = \"abd\"; string arr[]; ArrayResize(arr, 2); arr[0] = \"z\"; arr[1] = \"a\";\r\n   SMetin sm; sm.ad = \"m\"; sm.n = 2;\r\n   int n = 3; int r = 0;\r\n   if(a < b) r += 1;\r\n   if(b > a) r += 10;\r\n   if(arr[0] >= \"y\" && arr[1] <= \"a\") r += 100;\r\n   if(sm.ad <= \"m\" && sm.n < 5) r += 1000;\r\n   if(Ad() < \"l\") r += 10000;\r\n   if(Symbol() > \"\") r += 100000;\r\n   string t = \"x > y\"; if(StringLen(t) == 5) r += 1000000;\r\n   if(n < 5 && Kucuk(\"B\", \"a\") && !(a > b)) r += 10000000;\r\n   GlobalVariableSet(\"TM_R\", r);\r\n   return(INIT_SUCCEEDED);\r\n}\r\nint OnCalculate(const int rates_total, const int prev_calculated, const int begin, const double &price[]) { return(rates_total); }\r\n";
        /// <summary>
        /// Expert program (it has OnTick) whose OnInit creates EA_ label, button, line and edit
        /// objects. It stores the chart width read two ways in NS_W and NS_W2, then converts bar
        /// 5's time and close to pixels and back. NS_RT = 1 only if the time matches, the price is
        /// within 1000 points, and the subwindow is 0. It sends custom event 7 with lparam 40 and
        /// dparam 2.0, which ChartLabelsScript on the same chart would store as NS_OZEL = 42.
        /// OnChartEvent updates EA_LBL2 and counts clicks and chart changes, and OnDeinit removes
        /// EA_ objects.
        /// </summary>
        private const string EaObjectsScript = "int OnInit()\r\n{\r\n   ObjectCreate(0, \"EA_LBL\", OBJ_LABEL, 0, 0, 0);\r\n   ObjectSetInteger(0, \"EA_LBL\", OBJPROP_CORNER, CORNER_RIGHT_LOWER); ObjectSetInteger(0, \"EA_LBL\", OBJPROP_ANCHOR, ANCHOR_RIGHT_LOWER);\r\n   ObjectSetInteger(0, \"EA_LBL\", OBJPROP_XDISTANCE, 14); ObjectSetInteger(0, \"EA_LBL\", OBJPROP_YDISTANCE, 14);\r\n   ObjectSetInteger(0, \"EA_LBL\", OBJPROP_COLOR, clrGold); ObjectSetInteger(0, \"EA_LBL\", OBJPROP_FONTSIZE, 14);\r\n   ObjectSetString(0, \"EA_LBL\", OBJPROP_TEXT, \"EA nesnesi (OnInit)\");\r\n   ObjectCreate(0, \"EA_BTN\", OBJ_BUTTON, 0, 0, 0);\r\n   ObjectSetInteger(0, \"EA_BTN\", OBJPROP_CORNER, CORNER_RIGHT_UPPER);\r\n   ObjectSetInteger(0, \"EA_BTN\", OBJPROP_XDISTANCE, 140); ObjectSetInteger(0, \"EA_BTN\", OBJPROP_YDISTANCE, 30);\r\n   ObjectSetInteger(0, \"EA_BTN\", OBJPROP_XSIZE, 126); ObjectSetInteger(0, \"EA_BTN\", OBJPROP_YSIZE, 26);\r\n   ObjectSetString(0, \"EA_BTN\", OBJPROP_TEXT, \"EA dugmesi\");\r\n   ObjectCreate(0, \"EA_HL\", OBJ_HLINE, 0, 0, SymbolInfoDouble(_Symbol, SYMBOL_BID));\r\n   ObjectSetInteger(0, \"EA_HL\", OBJPROP_COLOR, clrYellow);\r\n   ObjectCreate(0, \"EA_EDT\", OBJ_EDIT, 0, 0, 0);\r\n   ObjectSetInteger(0, \"EA_EDT\", OBJPROP_CORNER, CORNER_RIGHT_UPPER); ObjectSetInteger(0, \"EA_EDT\", OBJPROP_XDISTANCE, 140); ObjectSetInteger(0, \"EA_EDT\", OBJPROP_YDISTANCE, 62);\r\n   ObjectSetInteger(0, \"EA_EDT\", OBJPROP_XSIZE, 126); ObjectSetInteger(0, \"EA_EDT\", OBJPROP_YSIZE, 22); ObjectSetString(0, \"EA_EDT\", OBJPROP_TEXT, \"0.01\");\r\n   ObjectCreate(0, \"EA_LBL2\", OBJ_LABEL, 0, 0, 0);\r\n   ObjectSetInteger(0, \"EA_LBL2\", OBJPROP_CORNER, CORNER_RIGHT_UPPER); ObjectSetInteger(0, \"EA_LBL2\", OBJPROP_ANCHOR, ANCHOR_RIGHT_UPPER);\r\n   ObjectSetInteger(0, \"EA_LBL2\", OBJPROP_XDISTANCE, 14); ObjectSetInteger(0, \"EA_LBL2\", OBJPROP_YDISTANCE, 92); ObjectSetInteger(0, \"EA_LBL2\", OBJPROP_COLOR, clrWhite);\r\n   ObjectSetString(0, \"EA_LBL2\", OBJPROP_TEXT, \"olay bekleniyor\");\r\n   GlobalVariableSet(\"NS_W\", (double)ChartGetInteger(0, CHART_WIDTH_IN_PIXELS));\r\n   GlobalVariableSet(\"NS_VB\", (double)ChartGetInteger(0, CHART_VISIBLE_BARS));\r\n   long w2 = 0; ChartGetInteger(0, CHART_WIDTH_IN_PIXELS, 0, w2); GlobalVariableSet(\"NS_W2\", (double)w2);\r\n   int x = 0, y = 0; ChartTimePriceToXY(0, 0, iTime(_Symbol, PERIOD_CURRENT, 5), iClose(_Symbol, PERIOD_CURRENT, 5), x, y);\r\n   int sub = -1; datetime t = 0; double p = 0; ChartXYToTimePrice(0, x, y, sub, t, p);\r\n   GlobalVariableSet(\"NS_RT\", (t == iTime(_Symbol, PERIOD_CURRENT, 5) && MathAbs(p - iClose(_Symbol, PERIOD_CURRENT, 5)) < 1000 * _Point && sub == 0) ? 1 : 0);\r\n   EventChartCustom(0, 7, 40, 2.0, \"merhaba\");\r\n   return(INIT_SUCCEEDED);\r\n}\r\nvoid OnChartEvent(const int id, const long &lparam, const double &dparam, const string &sparam)\r\n{\r\n   if(id == CHARTEVENT_OBJECT_CLICK && sparam == \"EA_BTN\")\r\n      ObjectSetString(0, \"EA_LBL2\", OBJPROP_TEXT, \"dugme tiklandi, durum=\" + IntegerToString(ObjectGetInteger(0, \"EA_BTN\", OBJPROP_STATE)));\r\n   if(id == CHARTEVENT_OBJECT_ENDEDIT && sparam == \"EA_EDT\")\r\n      ObjectSetString(0, \"EA_LBL2\", OBJPROP_TEXT, \"lot girildi: \" + ObjectGetString(0, \"EA_EDT\", OBJPROP_TEXT));\r\n   if(id == CHARTEVENT_CLICK) GlobalVariableSet(\"NS_TIK\", GlobalVariableGet(\"NS_TIK\") + 1);\r\n   if(id == CHARTEVENT_CHART_CHANGE) GlobalVariableSet(\"NS_EDEGISIM\", GlobalVariableGet(\"NS_EDEGISIM\") + 1);\r\n}\r\nvoid OnTick() { ObjectSetString(0, \"EA_LBL\", OBJPROP_TEXT, \"EA nesnesi - Bid \" + DoubleToString(SymbolInfoDouble(_Symbol, SYMBOL_BID), _Digits)); }\r\nvoid OnDeinit(const int reason) { ObjectsDeleteAll(0, \"EA_\"); }\r\n";
        private SuggestBox activeView;
        private ContextMenuStrip contextMenu;
        /// <summary>
        /// Public and writable from any other class, as are Account, HeaderNote, FocusedIndex,
        /// IsPublished, BaseTitle and Caption. Nothing here validates their values, so other code
        /// can change them at any time.
        /// </summary>
        public bool AccountChanged;
        public ZalvaRa.Terminal.THesap Account;
        public string HeaderNote;
        /// <summary>
        /// settings, session, server, Branding and itemCatalog are readonly, so they can be
        /// assigned only in a constructor or an initializer. None has an initializer here, so a
        /// constructor must set them or they stay null for the form's whole lifetime.
        /// </summary>
        private readonly ZalvaRa.Terminal.TAyar settings;
        private readonly global::App.ApiSession session;
        private readonly ZalvaRa.Terminal.TSunucu server;
        private readonly ServerBranding Branding;
        private readonly global::App.InstrumentSet itemCatalog;
        private MenuStrip MenuBar;
        private ToolStrip toolStrip;
        private StatusStrip StatusBar;
        private ToolStripStatusLabel statusLabel;
        private ToolStripStatusLabel StatusConnection;
        private ToolStripStatusLabel StatusMessage;
        private ToolStripStatusLabel StatusExtra;
        private ToolStripStatusLabel[] StatusLabels;
        private SplitContainer MainSplit;
        private SplitContainer MwSplit;
        private Panel LeftPanel;
        private Panel RightPanel;
        private global::App.HeaderBar headerBar;
        /// <summary>
        /// The readonly collections from here on also have no initializers, so each is null until a
        /// constructor creates it. readonly stops the field from being reassigned, but Add, Remove
        /// and Clear can still change the contents.
        /// </summary>
        private readonly List<ToolStripItem> StandardToolItems;
        private readonly List<ToolStripItem> DrawToolItems;
        private readonly List<ToolStripItem> TimeToolItems;
        private readonly List<ToolStripItem> OperationToolItems;
        private readonly Dictionary<string, ToolStripItem> ToolItemsByKey;
        private readonly List<string> StandardToolKeys;
        private readonly List<string> DrawToolKeys;
        private readonly List<string> DefaultTimeToolOrder;
        private readonly List<string> OperationToolKeys;
        private readonly List<string> TimeToolKeys;
        private readonly List<ToolStripItem> ExtraToolItems;
        private ToolStripButton ToolButton;
        private ToolStripDropDownButton DropDownButton;
        /// <summary>
        /// System.Windows.Forms timers raise Tick on the thread running the form's message loop, so
        /// a Tick handler may touch controls directly. RefreshTimer and the later refreshTimer are
        /// separate fields whose names differ only in case.
        /// </summary>
        private readonly System.Windows.Forms.Timer RefreshTimer;
        private readonly System.Windows.Forms.Timer PollTimer;
        /// <summary>
        /// A readonly object reference keeps the same instance for the form's lifetime, which lets
        /// it serve as a stable lock target.
        /// </summary>
        private readonly object cacheLock;
        /// <summary>
        /// Each key maps to a single pair of a double and a long. KeyValuePair cannot be changed
        /// after creation, so updating either half means storing a new pair under the key.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<double, long>> QuoteCache;
        /// <summary>
        /// HashSet keeps one copy of each key. Add returns false for a key already present, so a
        /// true result marks its first appearance.
        /// </summary>
        private readonly HashSet<string> SeenKeys;
        private Dictionary<string, object> StateMap;
        private Dictionary<string, object> LatestSnapshot;
        /// <summary>
        /// IsClosing and IsRunning are volatile, so a read sees the latest write from any thread. A
        /// read followed by a write on them is still not atomic.
        /// </summary>
        private volatile bool IsClosing;
        private bool IsInitialized;
        private FormWindowState PreviousWindowState;
        private FormBorderStyle PreviousBorderStyle;
        private string LastMessage;
        private long LastRefreshMs;
        private bool IsBusy;
        private ToolStripMenuItem FileMenu;
        private ToolStripMenuItem ViewMenu;
        private ToolStripMenuItem ToolsMenu;
        private ToolStripMenuItem HelpMenu;
        private ToolStripMenuItem OrdersMenu;
        private ToolStripMenuItem ChartMenu;
        private ToolStripMenuItem AccountMenu;
        private ToolStripMenuItem WindowMenu;
        private ToolStripLabel ClockLabel;
        private bool IsLocked;
        private int PendingCount;
        private int ActiveIndex;
        private int RetryCount;
        private Form ChildForm;
        private TabControl tabControl;
        private bool IsDirty;
        private Panel DocumentHost;
        /// <summary>
        /// Lookups use the comparer supplied when the dictionary is created. That comparer decides
        /// whether two keys that differ only in case refer to one document or two.
        /// </summary>
        private readonly Dictionary<string, CodeEditor> Documents;
        private List<string> TabOrder;
        private bool IsRefreshing;
        private TreeView NavTree;
        private Action<string> OnMessage;
        private Action<ZalvaRa.Terminal.GostergeAyar> OnIndicatorSettings;
        private DocumentTabPanel chartHost2;
        private Panel BottomPanel;
        private DetailsPanel infoPanel;
        private ToolStripMenuItem ViewToggleItem;
        private ToolStripMenuItem ThemeMenu;
        private readonly Dictionary<string, ToolStripButton> ButtonsByKey;
        private readonly Dictionary<string, ToolStripButton> SecondaryButtonsByKey;
        private readonly List<ToolStripMenuItem> MenuItems;
        private bool IsCompact;
        private int selectedIndex;
        private readonly List<ChartPanel> ItemsList;
        private int DragIndex;
        public int FocusedIndex;
        private global::App.TabbedPanel Workspace;
        private global::App.Hosting.ReportGrid PrimaryPane;
        private global::App.Hosting.ReportGrid detailList;
        private global::App.QuoteGrid quoteGrid;
        private global::App.PriceChart InfoView;
        private ImageList iconList;
        private readonly Dictionary<string, ListViewItem> ListItemsByKey;
        private bool IsSortPending;
        private string SortKey;
        private QuoteMonitorForm QuoteMonitor;
        private int SortDirection;
        private TextBox SearchBox;
        private string SearchText;
        private int SearchCaret;
        private bool HasSearch;
        private string[] Arguments;
        private FileSystemWatcher FileWatcher;
        public bool IsPublished;
        private SplitContainer ContentSplit;
        private CardControl DetailView;
        private global::App.Hosting.ReportGrid ProfileGrid;
        private string ProfileCode;
        private Dictionary<string, object> ProfileData;
        private double lastValue;
        private long Profit;
        private long ProfileLoadedAt;
        private volatile bool IsRunning;
        private bool IsAutoSave;
        private string ProfileError;
        private readonly System.Windows.Forms.Timer refreshTimer;
        private string Locale;
        private global::App.TabbedPanel BackupWorkspace;
        private global::App.Hosting.ReportGrid DockLeft;
        private global::App.Hosting.ReportGrid ExposureGrid;
        private global::App.Hosting.ReportGrid DockTop;
        private global::App.Hosting.ReportGrid DockBottom;
        private global::App.Hosting.ReportGrid DockCenter;
        private global::App.Hosting.ReportGrid DockFloating;
        private global::App.Hosting.ReportGrid DockHidden;
        private global::App.Hosting.ReportGrid ExpertsLogGrid;
        private global::App.Hosting.ReportGrid JournalGrid;
        private Panel ScrollPanel;
        private bool IsScrolling;
        private readonly Dictionary<string, List<ListViewItem>> ColumnItemsByGroup;
        private ListViewItem SelectedItem;
        private string SelectedText;
        private ListViewItem FocusedItem;
        private global::App.Hosting.ReportGrid FocusedPane;
        private Panel ResizePanel;
        private List<Dictionary<string, object>> HistoryDeals;
        private object[] HistoryOrders;
        private readonly Dictionary<string, List<ToolStripMenuItem>> menuGroups;
        private ToolStripMenuItem ActiveMenu;
        private global::App.TradeReportForm TradeReportWindow;
        private List<ChartRow> HistoryChartRows;
        private int ColumnCount;
        private long HistoryTo;
        private long HistoryFrom;
        private readonly List<Dictionary<string, object>> pendingRecords;
        private readonly HashSet<string> HistoryKeys;
        public string BaseTitle;
        private global::App.AccountMonitor Selection;
        /// <summary>
        /// Each ChartPanel key maps to at most one ExpertHost. Add throws if the panel already has
        /// an entry, while assigning through the indexer replaces the existing host.
        /// </summary>
        private readonly Dictionary<ChartPanel, global::Experts.ExpertHost> ExtraMap;
        private readonly List<ChartPanel> OrderedItems;
        private global::App.NavigationPanel Outline;
        private SplitContainer SplitView;
        private ToolStripMenuItem ExitMenuItem;
        private readonly Dictionary<string, string> Aliases;
        private FileSystemWatcher ConfigWatcher;
        private string ConfigPath;
        private System.Windows.Forms.Timer AutoRefreshTimer;
        private readonly List<global::Experts.ExpertHost> PublicPanels;
        public string Caption;
        private VariableEditorForm VariableEditor;
        private readonly Dictionary<string, ZalvaRa.Terminal.KumTanim> KindDescriptions;
        private bool IsEditing;
    }
}
