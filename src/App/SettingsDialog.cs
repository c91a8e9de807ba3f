using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZalvaRa.Terminal;

namespace App
{
    /// <summary>
    /// Settings of an expert on a chart: the program's inputs (SettingsDialog2's pages, validated
    /// the same way) and whether it may trade on its own.
    /// </summary>
    public class SettingsDialog : SettingsDialog2
    {
        public SettingsDialog(UzmanAyar uzman, KumTanim tanim, string altBaslik)
            : this(uzman, new GostergeAyar { Dosya = uzman.Dosya, Girdiler = uzman.Girdiler }, tanim, altBaslik) { }

        private SettingsDialog(UzmanAyar uzman, GostergeAyar girdiAyari, KumTanim tanim, string altBaslik) : base(girdiAyari, tanim, altBaslik)
        {
            var algo = new CheckBox { Text = Translations.Translate("Allow Algo Trading"), Checked = uzman.AlgoIzin, AutoSize = true, Location = new Point(12, 388) };
            Controls.Add(algo);
            FormClosing += (sender, e) =>
            {
                if (e.Cancel || DialogResult != DialogResult.OK) { return; }
                uzman.Girdiler = girdiAyari.Girdiler ?? new Dictionary<string, string>();
                uzman.AlgoIzin = algo.Checked;
            };
        }
    }
}
