using System;
using Xunit;

namespace App.Tests
{
    public class AppTests
    {
        [Fact]
        public void TurkishWordingComesFirstThenTheTranslatorThenTheKeyItself()
        {
            string saved = Translator.CurrentLanguage;
            try
            {
                Translator.CurrentLanguage = "tr";
                Assert.Equal("Para Yatır", Translations.Translate("Deposit"));
                Assert.Equal("Düzen", Translations.Translate("Edit"));
                Translator.CurrentLanguage = "de";
                Assert.Equal("Schließen", Translations.Translate("Close"));
                Assert.Equal("Einzahlen", Translations.Translate("Deposit"));
                Assert.Equal("no such text", Translations.Translate("no such text"));
                Translator.CurrentLanguage = "en";
                Assert.Equal("Edit", Translations.Translate("Edit"));
            }
            finally { Translator.CurrentLanguage = saved; }
        }
    }
}
