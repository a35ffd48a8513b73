/*
 * Exposes three string constants as MEF exports under named contracts, so importers ask for them
 * by those names. The two logo formats take the source language, target language and site as {0},
 * {1} and {2}. It also declares two enums whose Description attributes hold display text for each
 * value.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;

namespace WebUtils
{
    public class MEFRepository
    {
        [Export("WebSite")]
        public const string _strWebSite = "LanguageTranslator.codeplex.com";

        [Export("SubLogoFormat")]
        public const string _strSubLogoFormat = "Translated from {0} to {1} using FreeLanguageTranslator | It's available at http://{2}";

        /// <summary>
        /// Same placeholders as SubLogoFormat, but a CRLF puts the site on its own line in place of
        /// the separator.
        /// </summary>
        [Export("SrtLogoFormat")]
        public const string _strSrtLogoFormat = "Translated from {0} to {1}  using FreeLanguageTranslator\r\nIt's available at http://{2}";
    }

    public enum TranslatorProvider
    {
        [Description("Auto")]
        Auto = 0,
        [Description("Google")]
        Google = 1,
        [Description("Bable Fish")]
        BableFish = 2
    }

    public enum PageSize
    {
        [Description("512B")]
        halfKB = 512,
        [Description("1KB")]
        oneKB = 1024,
        [Description("2KB")]
        twoKB = 2048,
        [Description("4KB")]
        fourKB = 4096,
        [Description("8KB")]
        eightKB = 8192,
        [Description("16KB")]
        sixteenKB = 16384,
        /// <summary>
        /// int.MaxValue sets the size cap so high that no realistic page reaches it.
        /// </summary>
        [Description("Unlimited")]
        Unlimited = int.MaxValue
    }
}
