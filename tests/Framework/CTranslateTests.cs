using System.IO;
using System.Text;
using dalnetix;
using Xunit;

namespace QuadClient.Tests.Framework
{
    public class CTranslateTests
    {
        private const string LanguageFile =
            "<root>" +
            "<text key=\"#ok\" default=\"OK\"><lang id=\"en\" value=\"Okay\"/><lang id=\"de\" value=\"Gut\"/></text>" +
            "<text key=\"#exit\" default=\"Exit\"><lang id=\"en\" value=\"Leave\"/></text>" +
            "</root>";

        [Fact]
        public void KeysAreLookedUpInTheClientLanguageWithDefaultAndKeyAsFallback()
        {
            // The language code is static and must be set before readTransData, which picks the
            // <lang> entries for it.
            CTranslate._langCode = "de";
            CTranslate.readTransData(new MemoryStream(Encoding.UTF8.GetBytes(LanguageFile)));

            Assert.Equal("de", CTranslate.LanguageCode);
            // A key with a "de" entry gets that value.
            Assert.Equal("Gut", CTranslate.translate("#ok"));
            // A key with no entry for the language falls back to its default attribute.
            Assert.Equal("Exit", CTranslate.translate("#exit"));
            // An unknown key comes back unchanged, as does plain text and null.
            Assert.Equal("#unknown", CTranslate.translate("#unknown"));
            Assert.Equal("plain text", CTranslate.translate("plain text"));
            Assert.Null(CTranslate.translate(null));
        }
    }
}
