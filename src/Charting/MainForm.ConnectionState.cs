/*
 * Recomputes the owner's LastMessage from Symbol as one of two StringTable values, reloads items
 * on one particular transition, logs a translated entry and possibly plays an alert when the value
 * changed, and then restarts the refresh timer.
 */
using System;

using App;
using Resources;

namespace Charting
{
    public partial class MainForm
    {
        private sealed partial class ModeSwitchHandler
        {
            public void Apply()
            {
                // Keeps the value from before the reassignment, so both change checks below
                // compare the old state with the new one.
                var d = Owner.LastMessage;

                Owner.LastMessage = Symbol.StartsWith(StringTable.dT()) ? StringTable.dT() : StringTable.GetString165();

                // A reload happens only on a switch from the GetString165 value to the
                // dT value, and only when ListItemsByKey has entries.
                if (d == StringTable.GetString165() && Owner.LastMessage == StringTable.dT() && Owner.ListItemsByKey.Count > 0)
                {
                    Owner.ReloadItems();
                }

                if (d != Owner.LastMessage)
                {
                    // Runs only on an actual change. By operator precedence, Symbol is appended
                    // only in the non-dT branch and only when it is longer than 8 characters. The
                    // last argument picks one of two StringTable values by the new state.
                    Owner.AddLogEntry(Translations.Translate(StringTable.GetString1313()), StringTable.GetString644() + Owner.session.server.Ad + StringTable.GetString645() + (Owner.LastMessage == StringTable.dT() ? Translations.Translate(StringTable.GetString3881()) : Translations.Translate(StringTable.GetString3880()) + (Symbol.Length > 8 ? StringTable.GetString325() + Symbol : StringTable.GetString18())), Owner.LastMessage == StringTable.dT() ? StringTable.GetString324() : StringTable.GetString409());

                    // The sound plays only while IsBusy is set. It uses a different StringTable
                    // value than the log entry for the non-dT state.
                    if (Owner.IsBusy)
                    {
                        Owner.PlayAlertSound(Owner.LastMessage == StringTable.dT() ? StringTable.GetString324() : StringTable.GetString320());
                    }
                }

                // Reached on every call, whether or not LastMessage changed.
                Owner.StartRefreshTimer();
            }
        }
    }
}
