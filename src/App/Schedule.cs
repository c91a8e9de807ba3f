/*
 * Schedule arithmetic over entries that arrive as JSON-decoded dictionaries, with all maths done
 * in UTC epoch milliseconds and a display-zone offset (zMin, in minutes) applied only to read or
 * build wall-clock fields. Entries are either date-anchored (their "repeat" matches
 * StringTable.ahf()) or "daily", and each may hold nested child rules keyed by StringTable.ahH().
 * ResolveWindow turns an entry into a concrete UTC window, and GetMinuteWindow places a child
 * inside its parent by minute offsets. ApplyRules folds every non-delisted entry and child into a
 * two-value range, and GetNominalValue takes its midpoint. The remaining methods report window
 * state, describe entries and conflicts, and build new entries in the same field layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Resources;

namespace App
{
public static class ScheduleCalculator
{
/// <summary>
/// 24 * 60 * 60 * 1000.
/// </summary>
public const long MillisecondsPerDay = 86400000;
public const long MillisecondsPerMinute = 60000;
/// <summary>
/// Unix epoch; every long timestamp in this class counts milliseconds from here.
/// </summary>
static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

// ---- time handling: all maths in UTC, rendering in the display zone ---------

public struct LocalTime { public int Year, Month, Day, Hour, Minute; }

/// <summary>
/// Adds the zone offset before reading UTC fields, so a positive zMin is east of UTC: t = 0 with
/// zMin = 120 reads as hour 2. Month comes back 0-based, matching ToUtcMilliseconds.
/// </summary>
public static LocalTime ToLocalTime(long t, int zMin)
{
    DateTime d = Epoch.AddMilliseconds(t + zMin * MillisecondsPerMinute);
    return new LocalTime { Year = d.Year, Month = d.Month - 1, Day = d.Day, Hour = d.Hour, Minute = d.Minute };
}
/// <summary>
/// Inverse of ToLocalTime. It builds from January 1 with AddMonths and AddDays, so a day or hour
/// past the end of its month or day rolls into the next one instead of throwing.
/// </summary>
public static long ToUtcMilliseconds(int year, int month, int day, int hour, int minute, int zMin)
{
    // month is 0-based, day and time are display-zone wall time.
    DateTime local = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(month).AddDays(day - 1).AddHours(hour).AddMinutes(minute);
    return (long)Math.Round((local - Epoch).TotalMilliseconds) - zMin * MillisecondsPerMinute;
}
/// <summary>
/// Gives 0-9 a leading zero so times and dates keep a fixed width.
/// </summary>
static string Pad(int n) { return n >= 10 ? n.ToString(Inv) : "0" + n; }
/// <summary>
/// Adds 1 back to the 0-based month. The year format comes from StringTable.ahc().
/// </summary>
public static string FormatDate(long t, int zMin) { LocalTime l = ToLocalTime(t, zMin); return l.Year.ToString(StringTable.ahc(), Inv) + "-" + Pad(l.Month + 1) + "-" + Pad(l.Day); }
public static string FormatTime(long t, int zMin) { LocalTime l = ToLocalTime(t, zMin); return Pad(l.Hour) + ":" + Pad(l.Minute); }
public static long UtcNowMilliseconds() { return (long)Math.Round((DateTime.UtcNow - Epoch).TotalMilliseconds); }

// ---- field access (shared models arrive as JSON-decoded objects) ------------

static object Get(Dictionary<string, object> o, string k) { object v; return o != null && o.TryGetValue(k, out v) ? v : null; }
static bool IsNum(object v) { return v is int || v is long || v is double || v is decimal || v is float || v is short || v is byte; }
/// <summary>
/// Coerces any field to a double without throwing. Missing or unrecognised values give 0, booleans
/// give 1 or 0, numeric NaN and infinities give 0, and strings are trimmed and parsed with the
/// invariant culture.
/// </summary>
static double Num(Dictionary<string, object> o, string k)
{
    object v = Get(o, k);
    if (v == null) return 0;
    if (IsNum(v)) { double d = Convert.ToDouble(v, Inv); return double.IsNaN(d) || double.IsInfinity(d) ? 0 : d; }
    if (v is bool) return (bool)v ? 1 : 0;
    string s = v as string;
    if (s != null)
    {
        s = s.Trim();
        if (s.Length == 0) return 0;
        double d;
        return double.TryParse(s, NumberStyles.Float, Inv, out d) && !double.IsInfinity(d) ? d : 0;
    }
    return 0;
}
static string Str(Dictionary<string, object> o, string k)
{
    object v = Get(o, k);
    if (v == null) return "";
    string s = v as string;
    return s != null ? s : Convert.ToString(v, Inv);
}
static bool IsStr(Dictionary<string, object> o, string k, string s) { string v = Get(o, k) as string; return v != null && v == s; }
static bool IsFalse(Dictionary<string, object> o, string k) { object v = Get(o, k); return v is bool && !(bool)v; }
/// <summary>
/// Loose truthiness: null, false, zero, NaN and the empty string are false. Any other string and
/// any non-string object are true.
/// </summary>
static bool Truthy(Dictionary<string, object> o, string k)
{
    object v = Get(o, k);
    if (v == null) return false;
    if (v is bool) return (bool)v;
    if (IsNum(v)) { double d = Convert.ToDouble(v, Inv); return d != 0 && !double.IsNaN(d); }
    string s = v as string;
    return s == null || s.Length > 0;
}
/// <summary>
/// Accepts only object[] or ArrayList, the shapes a JSON decoder yields for arrays. Any other value
/// gives an empty list, and elements that are not dictionaries are dropped.
/// </summary>
static List<Dictionary<string, object>> Objs(object v)
{
    List<Dictionary<string, object>> r = new List<Dictionary<string, object>>();
    IEnumerable items = v as object[];
    if (items == null) { ArrayList a = v as ArrayList; if (a != null) items = a.ToArray(); }
    if (items != null) foreach (object it in items) { Dictionary<string, object> d = it as Dictionary<string, object>; if (d != null) r.Add(d); }
    return r;
}
/// <summary>
/// Accepts "H:MM" or "HH:MM": the colon must sit at index 1 or 2 and be followed by exactly two
/// digits. For example "7:05" gives [7, 5], while "24:00" and "7:5" give null.
/// </summary>
public static int[] ParseTimeOfDay(string s)
{
    s = s ?? "";
    int c = s.IndexOf(':');
    if (c < 1 || c > 2 || s.Length != c + 3) return null;
    for (int i = 0; i < s.Length; i++) if (i != c && (s[i] < '0' || s[i] > '9')) return null;
    int h = int.Parse(s.Substring(0, c), Inv), m = int.Parse(s.Substring(c + 1), Inv);
    return h >= 24 || m >= 60 ? null : new[] { h, m };
}
// Calendar-date field ("YYYY-MM-DD") -> [year, 0-based month, day] or null.
public static int[] ParseDateParts(string s)
{
    // Beyond the shape check, the year must fall in 2000-2100 and the day must exist in that
    // month, so a 30th of February gives null.
    s = s ?? "";
    if (s.Length != 10 || s[4] != '-' || s[7] != '-') return null;
    foreach (int i in new[] { 0, 1, 2, 3, 5, 6, 8, 9 }) if (s[i] < '0' || s[i] > '9') return null;
    int y = int.Parse(s.Substring(0, 4), Inv), m = int.Parse(s.Substring(5, 2), Inv), d = int.Parse(s.Substring(8, 2), Inv);
    return y < 2000 || y > 2100 || m < 1 || m > 12 || d < 1 || d > DateTime.DaysInMonth(y, m) ? null : new[] { y, m - 1, d };
}
/// <summary>
/// Minute of day, e.g. "07:30" gives 450; null when the time does not parse.
/// </summary>
static int? MinOf(Dictionary<string, object> o, string k) { int[] hm = ParseTimeOfDay(Str(o, k)); return hm == null ? (int?)null : hm[0] * 60 + hm[1]; }

// ---- pure core: runtime math, no ui -----------------------------------------

public static double[] GetMinMaxRange(Dictionary<string, object> r, string col) { object st = Get(r, col + "End"), bo = Get(r, col + "Start"); return IsNum(st) && IsNum(bo) ? (Convert.ToDouble(st, Inv) <= Convert.ToDouble(bo, Inv) ? new[] { Convert.ToDouble(st, Inv), Convert.ToDouble(bo, Inv) } : new[] { Convert.ToDouble(bo, Inv), Convert.ToDouble(st, Inv) }) : (IsNum(Get(r, col)) ? new[] { Convert.ToDouble(Get(r, col), Inv), Convert.ToDouble(Get(r, col), Inv) } : new double[] { 0, 0 }); }
/// <summary>
/// Multiplies by 10^digits when "oreMultActive" matches StringTable.Gr(). It then takes either the
/// base/peak pair or the flat value twice, and swaps so that index 0 is the low end. Example:
/// digits 2, base 3 and peak 1.5 give [150, 300].
/// </summary>
public static double[] GetScaledRange(Dictionary<string, object> r, int digits)
{
    double scale = IsStr(r, "oreMultActive", StringTable.Gr()) ? Math.Pow(10, digits) : 1;
    double[] b = IsStr(r, "oreCurveActive", StringTable.ahE()) ? new[] { Num(r, "oreBase") * scale, Num(r, "orePeak") * scale } : new[] { Num(r, "oreFlat") * scale, Num(r, "oreFlat") * scale };
    if (b[1] < b[0]) { double t = b[0]; b[0] = b[1]; b[1] = t; }
    return b;
}
/// <summary>
/// Linear interpolation with the fraction clamped to 0..1: a = [10, 20], b = [30, 40], f = 0.25
/// gives [15, 25].
/// </summary>
static double[] Blend(double[] a, double[] b, double f) { double t = Math.Max(0, Math.Min(1, f)); return new[] { a[0] + (b[0] - a[0]) * t, a[1] + (b[1] - a[1]) * t }; }
public class TimeRange { public long StartMilliseconds, EndMilliseconds; public bool CrossesMidnight; }
/// <summary>
/// Minutes measured from the parent's issue time. BaseEndOffset is the parent's own length.
/// </summary>
public class MinuteWindow { public int StartOffset, EndOffset, BaseEndOffset; }
public class WindowState { public string Status; public double Fraction; public long RemainingMilliseconds; public long SpanMilliseconds; public long NextStartMilliseconds; }
/// <summary>
/// Returns null on unparseable times, a bad start date, or a start date after runUntil. An expiry
/// at or before the issue time pushes the end one day later.
/// </summary>
public static TimeRange ResolveWindow(Dictionary<string, object> r, long now, int zMin)
{
    int[] iss = ParseTimeOfDay(Str(r, "issueTime")), exp = ParseTimeOfDay(Str(r, "expiryTime"));
    if (iss == null || exp == null) return null;
    long s, e; bool ov = false;
    if (IsStr(r, "repeat", StringTable.ahf())) {
        int[] st = ParseDateParts(Str(r, "startTime"));
        if (st == null) return null;
        s = ToUtcMilliseconds(st[0], st[1], st[2], iss[0], iss[1], zMin); e = ToUtcMilliseconds(st[0], st[1], st[2], exp[0], exp[1], zMin);
        if (e <= s) { e += MillisecondsPerDay; ov = true; }
        TimeRange once = new TimeRange(); once.StartMilliseconds = s; once.EndMilliseconds = e; once.CrossesMidnight = ov;
        return once;
    }
    // Daily entries are placed on the display-zone date of now.
    LocalTime l = ToLocalTime(now, zMin);
    s = ToUtcMilliseconds(l.Year, l.Month, l.Day, iss[0], iss[1], zMin); e = ToUtcMilliseconds(l.Year, l.Month, l.Day, exp[0], exp[1], zMin);
    if (e <= s) { e += MillisecondsPerDay; ov = true; }
    // For an overnight window, shift back a day if now is before today's start. Example:
    // 22:00-02:00 at 01:00 first gives today 22:00 to tomorrow 02:00. The shift makes it yesterday
    // 22:00 to today 02:00, which contains now.
    if (ov && now < s) { s -= MillisecondsPerDay; e -= MillisecondsPerDay; }
    // runUntil is compared as a "YYYY-MM-DD" string, where ordinal order matches date order; a
    // start date after runUntil yields no window.
    if (Truthy(r, "runUntil") && string.CompareOrdinal(FormatDate(s, zMin), Str(r, "runUntil")) > 0) return null;
    TimeRange w = new TimeRange(); w.StartMilliseconds = s; w.EndMilliseconds = e; w.CrossesMidnight = ov;
    return w;
}
/// <summary>
/// Example: parent 22:00-02:00 gives dur 240, and child 23:00-00:30 gives start 60 and end 150.
/// Equal parent times count as a full 1440 minutes. A child end at or before its start wraps by a
/// day, so EndOffset is always above StartOffset.
/// </summary>
public static MinuteWindow GetMinuteWindow(Dictionary<string, object> r, Dictionary<string, object> model)
{
    int? ii = MinOf(r, "issueTime"), ee = MinOf(r, "expiryTime"), mi = MinOf(model, "issueTime"), me = MinOf(model, "expiryTime");
    if (ii == null || ee == null || mi == null || me == null) return null;
    int dur = ee.Value - ii.Value; if (dur <= 0) dur += 1440;
    int issO = mi.Value - ii.Value; if (issO < 0) issO += 1440;
    int expO = me.Value - ii.Value; if (expO <= issO) expO += 1440;
    MinuteWindow b = new MinuteWindow(); b.StartOffset = issO; b.EndOffset = expO; b.BaseEndOffset = dur;
    return b;
}
/// <summary>
/// Only the first child whose half-open window contains t is applied, and the method returns at
/// once. Children that do not resolve or that run past the parent's end are skipped.
/// </summary>
static double[] ApplyNested(Dictionary<string, object> r, TimeRange range, long t, double[] cur, int digits)
{
    foreach (Dictionary<string, object> m in Objs(Get(r, StringTable.ahH())))
    {
        MinuteWindow b = GetMinuteWindow(r, m); if (b == null || b.EndOffset > b.BaseEndOffset) continue;
        long ms = range.StartMilliseconds + b.StartOffset * MillisecondsPerMinute, me = range.StartMilliseconds + b.EndOffset * MillisecondsPerMinute;
        if (t < ms || t >= me) continue;
        // sinceIssue set to false means the full effect from the child's first minute. Otherwise
        // it ramps with elapsed time.
        double f = IsFalse(m, "sinceIssue") ? 1 : (double)(t - ms) / (me - ms);
        double[] eb = GetScaledRange(m, digits);
        if (IsStr(m, "layeringMode", "additive"))
        {
            // Additive children add their ramped range on top of cur. Other children blend cur
            // toward their range.
            double[] part = Blend(new double[2], eb, f);
            return new[] { cur[0] + part[0], cur[1] + part[1] };
        }
        return Blend(cur, eb, f);
    }
    return cur;
}
/// <summary>
/// Date-anchored entries run first, in start-date then issue-minute order. Each one that has begun
/// blends the running range toward its own, fully once expired. Daily entries follow in list order
/// and add to the range instead of blending. baseRange is copied, so the caller's array is not
/// modified.
/// </summary>
public static double[] ApplyRules(double[] baseRange, object models, int digits, long t, int zMin)
{
    double[] cur = new[] { baseRange[0], baseRange[1] };
    List<Dictionary<string, object>> active = Objs(models).Where(m => !Truthy(m, "delisted")).ToList();
    List<Dictionary<string, object>> once = active
        .Where(m => IsStr(m, "repeat", StringTable.ahf()))
        .OrderBy(m => Str(m, "startTime"), StringComparer.Ordinal)
        .ThenBy(m => { int? v = MinOf(m, "issueTime"); return v.HasValue ? v.Value : 0; })
        .ToList();
    foreach (Dictionary<string, object> m in once)
    {
        TimeRange w = ResolveWindow(m, t, zMin);
        if (w == null || t < w.StartMilliseconds) continue;
        double f = t >= w.EndMilliseconds ? 1 : IsFalse(m, "sinceIssue") ? 1 : (double)(t - w.StartMilliseconds) / (w.EndMilliseconds - w.StartMilliseconds);
        cur = Blend(cur, GetScaledRange(m, digits), f);
        // Children count only while the parent window is still open.
        if (t < w.EndMilliseconds) cur = ApplyNested(m, w, t, cur, digits);
    }
    string today = null;
    foreach (Dictionary<string, object> m in active)
    {
        if (!IsStr(m, "repeat", "daily")) continue;
        TimeRange w = ResolveWindow(m, t, zMin);
        if (w == null || t < w.StartMilliseconds) continue;
        double[] eb = GetScaledRange(m, digits);
        if (t >= w.EndMilliseconds)
        {
            // An expired daily entry keeps adding its full range unless dropAfterExpiry is false.
            // The add is also skipped when its StringTable.ahK() field equals today's display
            // date.
            if (IsFalse(m, "dropAfterExpiry")) continue;
            if (today == null) today = FormatDate(t, zMin);
            if (!Truthy(m, StringTable.ahK()) || Str(m, StringTable.ahK()) != today) cur = new[] { cur[0] + eb[0], cur[1] + eb[1] };
        }
        else
        {
            // Example: window 10:00-10:30, t at 10:12 gives f = 0.4, so a range of [100, 200] adds
            // [40, 80].
            double f = IsFalse(m, "sinceIssue") ? 1 : (double)(t - w.StartMilliseconds) / (w.EndMilliseconds - w.StartMilliseconds);
            cur = new[] { cur[0] + eb[0] * f, cur[1] + eb[1] * f };
            cur = ApplyNested(m, w, t, cur, digits);
        }
    }
    return cur;
}
public static double Midpoint(double[] b) { return (b[0] + b[1]) / 2; }
public static bool HasActiveEntries(object models) { foreach (Dictionary<string, object> m in Objs(models)) if (!Truthy(m, "delisted")) return true; return false; }
public static double? GetNominalValue(Dictionary<string, object> item, long t)
{
    if (item == null) return null;
    // The first two "priceByHour" values form the base range. Fewer than two values gives null.
    object[] prices = JsonHelper.AsArray(Get(item, "priceByHour"));
    if (prices.Length < 2) return null;
    double[] pb = new[] { Convert.ToDouble(prices[0], Inv), Convert.ToDouble(prices[1], Inv) };
    // The entry list is "ohlc", digits come from "bonusStep", and zMin is read from the field
    // named by StringTable.gr().
    return HasActiveEntries(Get(item, "ohlc")) ? Midpoint(ApplyRules(pb, Get(item, "ohlc"), (int)Num(item, "bonusStep"), t, (int)Num(item, StringTable.gr()))) : Midpoint(pb);
}
/// <summary>
/// Checks run in a fixed order, and the first match wins. The first check is a delisted
/// date-anchored entry, then unparseable fields. Next come no window (its next start is looked up
/// one day ahead, else 0), an overnight date-anchored span over 12 hours, and not started. The last
/// checks are expired and in progress.
/// </summary>
public static WindowState GetWindowState(Dictionary<string, object> r, long t, int zMin)
{
    bool once = IsStr(r, "repeat", StringTable.ahf());
    if (once && Truthy(r, "delisted")) return new WindowState { Status = "delisted", Fraction = 1 };
    if (ParseTimeOfDay(Str(r, "issueTime")) == null || ParseTimeOfDay(Str(r, "expiryTime")) == null || once && ParseDateParts(Str(r, "startTime")) == null) return new WindowState { Status = "unset" };
    TimeRange w = ResolveWindow(r, t, zMin);
    if (w == null) { TimeRange w2 = ResolveWindow(r, t + MillisecondsPerDay, zMin); return new WindowState { Status = "idle", NextStartMilliseconds = w2 != null ? w2.StartMilliseconds : 0 }; }
    if (once && w.CrossesMidnight && w.EndMilliseconds - w.StartMilliseconds > MillisecondsPerDay / 2) return new WindowState { Status = "sinceIssue", SpanMilliseconds = w.EndMilliseconds - w.StartMilliseconds };
    if (t < w.StartMilliseconds) return new WindowState { Status = "until issue", RemainingMilliseconds = w.StartMilliseconds - t };
    // After expiry, date-anchored entries report "delisted". Daily ones report "expired" when
    // dropAfterExpiry is false, otherwise "anchor".
    if (t >= w.EndMilliseconds) return new WindowState { Status = once ? "delisted" : (IsFalse(r, "dropAfterExpiry") ? "expired" : "anchor"), Fraction = 1 };
    return new WindowState { Status = IsFalse(r, "sinceIssue") ? "hold" : "to peak", Fraction = (double)(t - w.StartMilliseconds) / (w.EndMilliseconds - w.StartMilliseconds), RemainingMilliseconds = w.EndMilliseconds - t };
}
/// <summary>
/// Returns null when the child at index is fine or index is past the end. Overlap uses half-open
/// ranges, so children at [60, 90) and [90, 120) do not conflict. The first overlapping sibling is
/// reported by its 1-based position.
/// </summary>
public static string DescribeConflict(Dictionary<string, object> r, int index)
{
    List<Dictionary<string, object>> rules = Objs(Get(r, StringTable.ahH()));
    if (index >= rules.Count) return null;
    MinuteWindow w = GetMinuteWindow(r, rules[index]);
    if (w == null) return StringTable.GetString306();
    if (w.EndOffset > w.BaseEndOffset) return StringTable.ahP();
    for (int i = 0; i < rules.Count; i++)
    {
        if (i == index) continue;
        MinuteWindow other = GetMinuteWindow(r, rules[i]);
        if (other != null && w.StartOffset < other.EndOffset && other.StartOffset < w.EndOffset) return StringTable.ahp() + (i + 1);
    }
    return null;
}
/// <summary>
/// Fields are joined with StringTable.fs(), and the child descriptions follow, joined with
/// StringTable.hJ(). For daily entries, dropAfterExpiry appears as bool.ToString(), i.e. "True" or
/// "False".
/// </summary>
public static string DescribeEntry(Dictionary<string, object> r)
{
    Func<Dictionary<string, object>, string> describe = DescribeRule;
    bool notDaily = !IsStr(r, "repeat", "daily");
    return (notDaily ? StringTable.ahq() + Str(r, "startTime") : StringTable.ahQ()) + StringTable.fs() + describe(r) + StringTable.fs() + (notDaily ? StringTable.ahR() : (!IsFalse(r, "dropAfterExpiry")).ToString()) + StringTable.JL() + string.Join(StringTable.hJ(), Objs(Get(r, StringTable.ahH())).Select(describe).ToArray());
}
/// <summary>
/// The window opens 5 minutes after t and lasts 30 minutes, with fields written as display-zone
/// text. The id appends t to StringTable.ahr().
/// </summary>
public static Dictionary<string, object> CreateDefaultEntry(long t, int zMin)
{
    long start = t + 5 * MillisecondsPerMinute;
    long end = start + 30 * MillisecondsPerMinute;
    return new Dictionary<string, object>
    {
        { StringTable.Gs(), StringTable.ahr() + t },
        { "repeat", StringTable.ahf() },
        { "startTime", FormatDate(start, zMin) },
        { "issueTime", FormatTime(start, zMin) },
        { "expiryTime", FormatTime(end, zMin) },
        { "sinceIssue", true },
        { "dropAfterExpiry", true },
        { "oreMultActive", StringTable.ahS() },
        { "oreCurveActive", StringTable.qp() },
        { "oreFlat", 0 },
        { "oreBase", 0 },
        { "orePeak", 0 },
        { StringTable.ahH(), new object[0] },
        { "delisted", false }
    };
}
/// <summary>
/// Builds a child covering the middle third of the parent. Example: parent 10:00-11:00 gives span
/// 60 and length 20, so the start is 600 + 20, giving "10:20" to "10:40". A zero or unparseable
/// span falls back to 30, and a missing issue time starts from midnight.
/// </summary>
public static Dictionary<string, object> CreateSplitEntry(Dictionary<string, object> r, long id)
{
    int? issue = MinOf(r, "issueTime"), expiry = MinOf(r, "expiryTime");
    int span = issue == null || expiry == null ? 30 : ((expiry.Value - issue.Value) % 1440 + 1440) % 1440;
    if (span <= 0) span = 30;
    int length = Math.Max(1, (int)Math.Round(span / 3.0, MidpointRounding.AwayFromZero));
    int start = (issue.HasValue ? issue.Value : 0) + Math.Max(1, (int)Math.Round((span - length) / 2.0, MidpointRounding.AwayFromZero));
    Func<int, string> format = FormatMinuteOfDay;
    return new Dictionary<string, object>
    {
        { StringTable.Gs(), StringTable.jP() + id },
        { "issueTime", format(start) },
        { "expiryTime", format(start + length) },
        { "sinceIssue", false },
        { "layeringMode", "multiply" },
        { "oreMultActive", StringTable.ahS() },
        { "oreCurveActive", StringTable.qp() },
        { "oreFlat", 0 },
        { "oreBase", 0 },
        { "orePeak", 0 }
    };
}
/// <summary>
/// Numbers use the format from StringTable.Lf(). Booleans and mode strings are written normalised,
/// so equal rules give equal text.
/// </summary>
static string DescribeRule(Dictionary<string, object> m)
{
    return string.Concat(new object[]
    {
        Str(m, "issueTime"), StringTable.fs(),
        Str(m, "expiryTime"), StringTable.fs(),
        !IsFalse(m, "sinceIssue"), StringTable.fs(),
        IsStr(m, "layeringMode", "additive") ? "additive" : "multiply", StringTable.fs(),
        IsStr(m, "oreMultActive", StringTable.Gr()) ? StringTable.Gr() : StringTable.ahS(), StringTable.fs(),
        IsStr(m, "oreCurveActive", StringTable.ahE()) ? StringTable.ahE() : StringTable.qp(), StringTable.fs(),
        Num(m, "oreFlat").ToString(StringTable.Lf(), Inv), StringTable.fs(),
        Num(m, "oreBase").ToString(StringTable.Lf(), Inv), StringTable.fs(),
        Num(m, "orePeak").ToString(StringTable.Lf(), Inv)
    });
}
/// <summary>
/// Wraps into one day, negatives included: 1500 gives "01:00" and -30 gives "23:30".
/// </summary>
static string FormatMinuteOfDay(int minutes)
{
    minutes = (minutes % 1440 + 1440) % 1440;
    return Pad(minutes / 60) + ":" + Pad(minutes % 60);
}
}
}
