using System.Web.Script.Serialization;
using Xunit;
using ZalvaRa.Terminal;

namespace App.Tests
{
    public class EngineTests
    {
        [Fact]
        public void ChartObjectSettingsSurviveJsonAndTakeTheFiboTemplate()
        {
            var js = new JavaScriptSerializer();
            var nesne = new NesneAyar { Tur = "fibo", Ad = "f1", T1 = 60000, P1 = 1.25, FiboUzat = 3, CaprazRenk = -16776961, FiboSeviye = new double[] { 0, 50, 100 } };
            var geri = js.Deserialize<NesneAyar>(js.Serialize(nesne));
            Assert.Equal(new object[] { "f1", 60000L, 1.25, 3, (int?)-16776961, null }, new object[] { geri.Ad, geri.T1, geri.P1, geri.FiboUzat, geri.CaprazRenk, geri.SeviyeRenk });
            Assert.Equal(new double[] { 0, 50, 100 }, geri.FiboKullan);

            var yeni = new NesneAyar { Tur = "fibo", Ad = "f2" };
            Assert.Equal(NesneAyar.FiboSeviyeleri, yeni.FiboKullan);
            yeni.A(geri);
            Assert.Equal(new object[] { "f2", 3, (int?)-16776961 }, new object[] { yeni.Ad, yeni.FiboUzat, yeni.CaprazRenk });
            geri.FiboSeviye[1] = 61.8;
            Assert.Equal(50, yeni.FiboKullan[1]);
        }
    }
}
