using System;
using Resources;

namespace Charting
{
    public static class TimeFrames
    {
        #region Zaman Aralığı Çevirimleri

        /// <summary>
        /// Three codes map to fixed day, week and month minute counts, the others of AllPeriodCodes
        /// to their place in it; any other code is a letter plus a number, counted in hours when
        /// the letter is 'H' and in minutes otherwise.
        /// Example: "H4" gives 240. An empty string or a non-numeric tail throws.
        /// </summary>
        public static int PeriodToMinutes(string period)
        {
            if (period == StringTable.fa()) return 1440;
            if (period == StringTable.fB()) return 10080;
            if (period == StringTable.fb()) return 43200;
            int index = Array.IndexOf(AllPeriodCodes, period);
            if (index >= 0) return AllPeriodMinutes[index];
            return period[0] == 'H' ? int.Parse(period.Substring(1)) * 60 : int.Parse(period.Substring(1));
        }

        public static string GetPeriodGroup(string period)
        {
            if (period == StringTable.FR() || period == StringTable.Fr() || period == StringTable.FS() || period == StringTable.Fs() || period == StringTable.Ft() || period == StringTable.Fu())
                return StringTable.Oh();
            if (period == StringTable.FT() || period == StringTable.FU() || period == StringTable.Fv())
                return StringTable.Xq();
            if (period == StringTable.FV() || period == StringTable.FW())
                return StringTable.XR();
            if (period == StringTable.Fy())
                return StringTable.Xr();
            if (period == StringTable.fa() || period == StringTable.fB() || period == StringTable.fb())
                return StringTable.XS();
            return StringTable.Xs();
        }

        /// <summary>
        /// The day group counts as 1440 minutes; a group of AllPeriodCodes is as long as the
        /// shortest period it serves (the codes are placeholder words in this build); every other
        /// group name must parse as an integer or this throws.
        /// </summary>
        public static int ParseDayOrMinutes(string group)
        {
            if (group == StringTable.XS()) return 1440;
            int shortest = int.MaxValue;
            foreach (string code in AllPeriodCodes)
                if (GetPeriodGroup(code) == group) shortest = Math.Min(shortest, PeriodToMinutes(code));
            return shortest != int.MaxValue ? shortest : int.Parse(group);
        }

        public static string GetPeriodUnitName(string period)
        {
            if (period == StringTable.fa()) return StringTable.XU();
            if (period == StringTable.fB()) return StringTable.Xt();
            if (period == StringTable.fb()) return StringTable.XT();
            return period;
        }

        #endregion

        #region Zaman Dilimlerine Bükme

        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Values are read as UTC milliseconds since 1970.
        /// </summary>
        public static DateTime FromUnixMs(long milliseconds)
        {
            return UnixEpoch.AddMilliseconds(milliseconds);
        }

        public static long ToUnixMs(DateTime time)
        {
            // Fractional milliseconds are truncated.
            return (long)(time - UnixEpoch).TotalMilliseconds;
        }

        /// <summary>
        /// Month periods snap to the first of the month and week periods to Monday, both at UTC
        /// midnight; all others round down to a multiple of the period length.
        /// </summary>
        public static long AlignToPeriod(long milliseconds, string period)
        {
            if (period == StringTable.fb())
            {
                var date = FromUnixMs(milliseconds);
                return ToUnixMs(new DateTime(date.Year, date.Month, 1, 0, 0, 0, DateTimeKind.Utc));
            }
            if (period == StringTable.fB())
            {
                DateTime day = FromUnixMs(milliseconds).Date;
                // Shifts DayOfWeek so that Monday is 0 and Sunday 6. Example: a Wednesday gives (3
                // + 6) % 7 = 3, stepping back three days.
                int idx = ((int)day.DayOfWeek + 6) % 7;
                return ToUnixMs(DateTime.SpecifyKind(day.AddDays(-idx), DateTimeKind.Utc));
            }
            long step = PeriodToMinutes(period) * 60000L;
            // Integer division floors for positive times. Example: 15-minute step, 10:07 becomes
            // 10:00.
            return milliseconds / step * step;
        }

        #endregion

        #region Yönetim

        public static readonly string[] AllPeriodCodes = { StringTable.FR(), StringTable.Fr(), StringTable.FS(), StringTable.Fs(), StringTable.FT(), StringTable.Ft(), StringTable.FU(), StringTable.Fu(), StringTable.FV(), StringTable.Fv(), StringTable.FW(), StringTable.FX(), StringTable.Fx(), StringTable.FY(), StringTable.Fy(), StringTable.FZ(), StringTable.Fz(), StringTable.fA(), StringTable.fa(), StringTable.fB(), StringTable.fb() };
        // The length in minutes of each code of AllPeriodCodes, in the same order: the codes are
        // placeholder words in this build, so their letters and digits cannot be read.
        private static readonly int[] AllPeriodMinutes = { 1, 2, 3, 4, 5, 6, 10, 12, 15, 20, 30, 60, 120, 180, 240, 360, 480, 720, 1440, 10080, 43200 };
        public static readonly string[] ChartPeriodCodes = { StringTable.FR(), StringTable.FT(), StringTable.FV(), StringTable.FW(), StringTable.FX(), StringTable.Fy(), StringTable.fa(), StringTable.fB(), StringTable.fb() };

        public static string FormatPeriodLabel(string period)
        {
            if (period == StringTable.fa()) return StringTable.XU();
            if (period == StringTable.fB()) return StringTable.Xt();
            if (period == StringTable.fb()) return StringTable.XT();
            int minutes = PeriodToMinutes(period);
            // Periods of 60 minutes or more are shown in whole hours, with a separate singular
            // suffix for exactly one hour.
            if (minutes >= 60) return (minutes / 60) + (minutes == 60 ? StringTable.XV() : StringTable.Xu());
            return minutes + (minutes == 1 ? StringTable.XW() : StringTable.Xv());
        }

        #endregion
    }
}
