// Stand-in for the broker backend (see README "Backend stand-in"): what it serves, read from the
// configuration file it is started with. Roles, server kinds and permissions are the client's
// hidden strings, so the file names them by their StringTable accessor (e.g. "Tw").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Backend
{
    class Account
    {
        public string Email, Password, Role;
        public bool NeedsCode, Restricted;
        public readonly HashSet<string> Denied = new HashSet<string>();
        public double Balance;
        public int Number;
    }

    class ServerEntry
    {
        public string Name, Kind, Tenant;
    }

    class InstrumentSpec
    {
        public string Code, Category, Base, Quote, Description;
        public int Digits, Spread;
        public double Price, Contract;
    }

    class UpdateEntry
    {
        public string Version, Date, Notes;
    }

    class MessageEntry
    {
        public string Id, Title, Text;
        public int Number;
        public DateTime Date;
    }

    class LinkEntry
    {
        public string Category, Url, Title;
        public DateTime Date;
    }

    class EventEntry
    {
        public string Country, Period, Actual, Forecast, Previous, Title;
        public int Level;
        public DateTime Date;
    }

    class Config
    {
        public string Institution = "", TaxNumber = "";
        public readonly List<ServerEntry> Servers = new List<ServerEntry>();
        public readonly List<Account> Accounts = new List<Account>();
        public readonly List<InstrumentSpec> Instruments = new List<InstrumentSpec>();
        public readonly List<MessageEntry> Messages = new List<MessageEntry>();
        public readonly List<LinkEntry> Links = new List<LinkEntry>();
        public readonly List<EventEntry> Events = new List<EventEntry>();
        public readonly Dictionary<string, UpdateEntry> Updates = new Dictionary<string, UpdateEntry>();

        /// <summary>
        /// Lines: "institution TAXNO NAME...", "server NAME KIND TENANT", "account EMAIL PASSWORD ROLE
        /// [code] [restricted] [deny=PERMISSION] [balance=N]", "instrument CODE CATEGORY DIGITS PRICE
        /// SPREAD CONTRACT BASE QUOTE DESCRIPTION...", "message ID NUMBER DATE TITLE... | TEXT..." (\n: new line), "update CHANNEL VERSION DATE NOTES...",
        /// "link DATE CATEGORY URL TITLE...", "event DATE COUNTRY LEVEL PERIOD ACTUAL FORECAST PREVIOUS TITLE..." ("-": none); KIND, ROLE and PERMISSION are accessor names.
        /// </summary>
        public static Config Read(string path)
        {
            var config = new Config();
            var inv = CultureInfo.InvariantCulture;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                switch (f[0])
                {
                    case "institution":
                        config.TaxNumber = f[1];
                        config.Institution = string.Join(" ", f, 2, f.Length - 2);
                        break;
                    case "server":
                        config.Servers.Add(new ServerEntry { Name = f[1], Kind = S.Of(f[2]), Tenant = f[3] });
                        break;
                    case "account":
                        var account = new Account { Email = f[1], Password = f[2], Role = S.Of(f[3]), Number = 100001 + config.Accounts.Count };
                        for (int i = 4; i < f.Length; i++)
                        {
                            if (f[i] == "code") account.NeedsCode = true;
                            else if (f[i] == "restricted") account.Restricted = true;
                            else if (f[i].StartsWith("deny=")) account.Denied.Add(S.Of(f[i].Substring(5)));
                            else if (f[i].StartsWith("balance=")) account.Balance = double.Parse(f[i].Substring(8), inv);
                            else throw new FormatException("unknown account flag " + f[i]);
                        }
                        config.Accounts.Add(account);
                        break;
                    case "instrument":
                        config.Instruments.Add(new InstrumentSpec
                        {
                            Code = f[1], Category = f[2], Digits = int.Parse(f[3], inv), Price = double.Parse(f[4], inv),
                            Spread = int.Parse(f[5], inv), Contract = double.Parse(f[6], inv), Base = f[7], Quote = f[8],
                            Description = string.Join(" ", f, 9, f.Length - 9)
                        });
                        break;
                    case "message":
                        string[] parts = string.Join(" ", f, 4, f.Length - 4).Split(new[] { '|' }, 2);
                        config.Messages.Add(new MessageEntry
                        {
                            Id = f[1], Number = int.Parse(f[2], inv), Date = Utc(f[3]),
                            Title = parts[0].Trim(), Text = parts.Length > 1 ? parts[1].Trim().Replace("\\n", Environment.NewLine) : ""
                        });
                        break;
                    case "update":
                        config.Updates[f[1]] = new UpdateEntry { Version = f[2], Date = f[3], Notes = string.Join(" ", f, 4, f.Length - 4) };
                        break;
                    case "link":
                        config.Links.Add(new LinkEntry { Date = Utc(f[1]), Category = f[2], Url = f[3], Title = string.Join(" ", f, 4, f.Length - 4) });
                        break;
                    case "event":
                        Func<string, string> value = v => v == "-" ? "" : v;
                        config.Events.Add(new EventEntry
                        {
                            Date = Utc(f[1]), Country = f[2], Level = int.Parse(f[3], inv), Period = value(f[4]), Actual = value(f[5]),
                            Forecast = value(f[6]), Previous = value(f[7]), Title = string.Join(" ", f, 8, f.Length - 8)
                        });
                        break;
                    default:
                        throw new FormatException("unknown line: " + line);
                }
            }
            return config;
        }

        static DateTime Utc(string text) { return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal); }

        public Account FindAccount(string email)
        {
            return Accounts.Find(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        }
    }
}
