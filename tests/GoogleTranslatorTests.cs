/*
 * xUnit tests of the Google provider: translation in page and API mode, language guessing, the
 * languages document and the release check. Each call is made inside a using StandIn block, whose
 * argument picks a behaviour such as a page without translation. After the block is disposed,
 * several tests repeat the call to check the result without the service. The static flags these
 * tests change are reset in the constructor or restored in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using WebUtils;
using Xunit;

public class GoogleTranslatorTests
{
    public GoogleTranslatorTests()
    {
        // _bUseGoogleApi is static and shared by all tests. xUnit builds a new instance for each
        // test, so every test starts in page mode.
        GoogleTranslator._bUseGoogleApi = false;
    }

    private static TranslatorBase Provider(string from, string to)
    {
        return TranslatorBase.CreateProvider(null, TranslatorProvider.Google, from, to);
    }

    /// <summary>
    /// Runs the translation on another thread and fails when it has not ended within a minute.
    /// </summary>
    private static string Ended(Func<string> translate)
    {
        Task<string> task = Task.Run(translate);
        // Wait with a timeout returns false after 60 s. The task keeps running, but the assertion
        // fails the test.
        Assert.True(task.Wait(60000), "The translation did not end.");
        return task.Result;
    }

    [Fact]
    public void Translate_PageMode()
    {
        using (new StandIn())
        {
            // Each response is closed, so the connections do not run out.
            for (int n = 0; n < 30; n++)
                Assert.Equal("Bonjour bon monde", Ended(() => Provider("en", "fr").Translate("Hello good world")));
            // A second language pair checks that the provider follows from and to. The flag
            // staying false shows page mode worked without falling back.
            Assert.Equal("Hallo welt", Provider("fr", "de").Translate("Bonjour monde"));
            Assert.False(GoogleTranslator._bUseGoogleApi);
        }
        // Same languages and blank text come back without a request.
        Assert.Equal("Hello", Provider("en", "en").Translate("Hello"));
        Assert.Equal(" ", Provider("en", "fr").Translate(" "));
    }

    [Fact]
    public void Translate_FallsBackToTheApiWhenThePageHasNoTranslation()
    {
        using (new StandIn("--page-without-translation"))
        {
            Assert.Equal("Hola mundo", Provider("en", "es").Translate("Hello world"));
            // The fall-back sets the shared static flag, so later calls go to the API until the
            // constructor resets it.
            Assert.True(GoogleTranslator._bUseGoogleApi);
        }
    }

    [Fact]
    public void Translate_ApiMode_SendsLineBreaksAsBr()
    {
        // In API mode the CR LF in the input is expected back as <BR>, as in "Gut<BR>Hund".
        GoogleTranslator._bUseGoogleApi = true;
        using (new StandIn())
            Assert.Equal("Gut<BR>Hund", Provider("en", "de").Translate("Good\r\nDog"));
    }

    [Fact]
    public void Translate_ApiMode_GivesEmptyTextWhenTheServiceFails()
    {
        GoogleTranslator._bUseGoogleApi = true;
        using (new StandIn("--api-without-json"))
            Assert.Equal("", Provider("en", "de").Translate("Good dog"));
        // Without the service, the tries run out.
        Assert.Equal("", Ended(() => Provider("en", "de").Translate("Good dog")));
    }

    [Fact]
    public void Translate_SpecialFormat_GivesOneLinePerSentence()
    {
        TranslatorBase provider = Provider("en", "fr");
        // With SpecialFormat "srt", the expected result has one line per sentence, each ending in
        // CR LF, and the input's periods are gone.
        provider.SpecialFormat = "srt";
        using (new StandIn())
            Assert.Equal("Bonjour monde\r\nBon matin\r\n", provider.Translate("Hello world.\r\nGood morning."));
    }

    [Fact]
    public void GuessLanguage_ReturnsTheDetectedLanguageAndHebrewAsHe()
    {
        string language, error;
        bool reliable;
        double confidence;
        using (new StandIn())
        {
            // Both the return value and the language out parameter carry the detected code; the
            // text includes an '&'.
            Assert.Equal("de", GoogleTranslator.GuessLanguage("Guten Morgen, Welt & Hund", out language, out reliable, out confidence, out error));
            Assert.Equal("de", language);
            // Hebrew is expected as "he", while the languages document lists it as "iw".
            Assert.Equal("he", GoogleTranslator.GuessLanguage("שלום עולם", out language, out reliable, out confidence, out error));
            // A 700-character Cyrillic text checks that a long input still gets a result.
            Assert.Equal("ru", GoogleTranslator.GuessLanguage(new string('м', 700), out language, out reliable, out confidence, out error));
        }
    }

    [Fact]
    public void AvailableLanguages_AreKeptInLangXmlAndReadBack()
    {
        // _ckDate is static. The finally block deletes _fileLangLoc so the saved document does not
        // reach other tests.
        TranslatorBase._ckDate = new DateTime(2031, 5, 6);
        try
        {
            using (new StandIn())
            {
                XmlDocument doc = GoogleTranslator.GetAvailableLanguagesAsXML();
                Assert.NotNull(doc.SelectSingleNode("/Translator/Services2003//option[@value='iw']"));
                Assert.Equal("<a class=\"new sls\">", doc.SelectSingleNode("/Translator/Url/Url1").InnerText);

                // The host program keeps the document; its markers and check date are read back.
                doc.SelectSingleNode("/Translator/Url/Url1").FirstChild.Value = "<b>";
                doc.SelectSingleNode("/Translator/Url/Url2").FirstChild.Value = "</b>";
                doc.Save(TranslatorBase._fileLangLoc);
                // Resetting the date to MinValue before LoadPersistedData shows that the date is
                // restored from the saved file, not from memory.
                TranslatorBase._ckDate = DateTime.MinValue;
                Assert.NotNull(GoogleTranslator.LoadPersistedData());
                Assert.Equal(new DateTime(2031, 5, 6), TranslatorBase._ckDate);
                // With the file saved, the Url markers come from it: Url1 reads "<b>", not the
                // service's marker.
                doc = GoogleTranslator.GetAvailableLanguagesAsXML();
                Assert.Equal("<b>", doc.SelectSingleNode("/Translator/Url/Url1").InnerText);
                Assert.Equal("</b>", doc.SelectSingleNode("/Translator/Url/Url2").InnerText);
            }
            // Without the service, the fall-back document holds only the placeholder and the date.
            XmlDocument fallBack = GoogleTranslator.GetAvailableLanguagesAsXML();
            Assert.Equal("*|*", fallBack.SelectSingleNode("/Translator/Services2003").InnerText);
            // The fall-back CheckDate is the base64 of the UTF-8 bytes of the short date in the
            // current culture.
            Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes(new DateTime(2031, 5, 6).ToShortDateString())),
                fallBack.SelectSingleNode("/Translator/CheckDate").InnerText);
        }
        finally
        {
            File.Delete(TranslatorBase._fileLangLoc);
        }
    }

    [Fact]
    public void IsNewVersion_FollowsTheReleaseLinksOnlyForANewerRelease()
    {
        Version version = typeof(Program).Assembly.GetName().Version;
        // The expected versions are built from the Program assembly's own version, one major above
        // it for a newer release and equal to it for the same release, so the test holds for any
        // version.
        string newer = string.Format("{0}.{1}", version.Major + 1, version.Minor);
        string same = string.Format("{0}.{1}", version.Major, version.Minor);
        using (new StandIn("--release " + newer))
        {
            // Trust installs StandIn.Certificate once, in the first block, so that the release
            // check's HTTPS request is accepted.
            Trust(StandIn.Certificate);
            Assert.Equal("True https://languagetranslator.codeplex.com/downloads/translator-" + newer + ".zip " + (version.Major + 1),
                Program.Run("IsNewVersion"));
        }
        using (new StandIn("--release " + same))
        {
            Assert.Equal("False https://languagetranslator.codeplex.com/releases/ " + version.Major, Program.Run("IsNewVersion"));
        }
        // Without the service, the error is shown with no form open and the check gives false.
        Assert.Equal("False https://languagetranslator.codeplex.com/releases/ 0", Program.Run("IsNewVersion"));
    }

    /// <summary>
    /// Puts the stand-in's certificate into the Mono user store under the tests' XDG_CONFIG_HOME.
    /// </summary>
    private static void Trust(string certificate)
    {
        // cert-sync is Mono's tool. --user writes to the user store rather than the machine store,
        // and the path is quoted in case it holds spaces.
        ProcessStartInfo psi = new ProcessStartInfo("cert-sync", "--quiet --user \"" + certificate + "\"");
        psi.UseShellExecute = false;
        using (Process pc = Process.Start(psi))
            pc.WaitForExit();
    }
}
