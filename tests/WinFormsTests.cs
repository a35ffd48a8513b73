/*
 * Tests the parts of WebUtils that show windows or touch the language file: the donation check
 * date, the reminder shown by Reset, and the way CustomRichTextBox hands over the caret. The check
 * date is kept in the file as Base64 of the short date, which CheckDate rebuilds for comparison.
 * The reminder test runs Tests.exe as a separate process from a copied folder whose age it can
 * set. It reads back whether a box was clicked and which date was saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WebUtils;
using Xunit;

public class WinFormsTests
{
    private static string CheckDate(DateTime date)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(date.ToShortDateString()));
    }

    [Fact]
    public void StarDonationtBrowser_PutsTheCheckDateAYearAhead()
    {
        using (new StandIn())
        {
            // Three days back is already past, so the new date counts from today.
            TranslatorBase._ckDate = DateTime.Today.AddDays(-3);
            // Mono 6.8 hands no URL to a browser: its Process.Start throws for a URL.
            Record.Exception(() => TranslatorBase.StarDonationtBrowser());
            // Reading the language file back shows the date that was saved.
            Assert.Equal(CheckDate(DateTime.Today.AddYears(1)), GoogleTranslator.GetAvailableLanguagesAsXML().DocumentElement["CheckDate"].InnerText);

            // A check date still ahead moves a year past itself.
            TranslatorBase._ckDate = DateTime.Today.AddDays(10);
            Record.Exception(() => TranslatorBase.StarDonationtBrowser());
            Assert.Equal(CheckDate(DateTime.Today.AddDays(10).AddYears(1)), GoogleTranslator.GetAvailableLanguagesAsXML().DocumentElement["CheckDate"].InnerText);
        }
    }

    [Fact]
    public void Reset_ShowsTheReminderOnlyWhenItsConditionsHold()
    {
        // The assembly folder's age is one condition, so the program runs from a copy of its own.
        string copy = Path.Combine(TestSetup.Home, Path.GetRandomFileName());
        Directory.CreateDirectory(copy);
        foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
        string exe = Path.Combine(copy, "Tests.exe");
        Func<DateTime, string> shownAndDate = checkDate =>
        {
            File.WriteAllText(TranslatorBase._fileLangLoc, "<Translator><CheckDate>" + CheckDate(checkDate) + "</CheckDate></Translator>");
            return Program.Run("Reset", exe);
        };
        // passed lies before today and ahead lies after it, so only passed can be due.
        DateTime passed = DateTime.Today.AddDays(-1), ahead = DateTime.Today.AddDays(5);
        try
        {
            File.Delete(TranslatorBase._fileLangLoc);
            // With no file, the date stays DateTime's default and no box appears.
            Assert.Equal("False 0001-01-01", Program.Run("Reset", exe));
            // A passed date alone shows nothing while the copied folder is new.
            Assert.Equal("False " + passed.ToString("yyyy-MM-dd"), shownAndDate(passed));

            Directory.SetLastWriteTime(copy, DateTime.Now.AddDays(-30));
            // Thirty days of folder age with a date still ahead shows nothing either.
            Assert.Equal("False " + ahead.ToString("yyyy-MM-dd"), shownAndDate(ahead));
            // Yes puts the check date a year ahead.
            Assert.Equal("True " + DateTime.Today.AddYears(1).ToString("yyyy-MM-dd"), shownAndDate(passed));
        }
        finally
        {
            File.Delete(TranslatorBase._fileLangLoc);
            Directory.Delete(copy, true);
        }
    }

    private sealed class SyncForm : Form, IUIMisc
    {
        public readonly CustomRichTextBox Box = new CustomRichTextBox();
        /// <summary>
        /// Each SynchronizeText call lands here as line:col:firstVisibleLine.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public bool Ready;

        public SyncForm()
        {
            Box.Dock = DockStyle.Fill;
            Box.OverlayedText = "overlay";
            Controls.Add(Box);
        }

        public void SynchronizeText(int line, int col, int firstVisibleLine)
        {
            Calls.Add(string.Format("{0}:{1}:{2}", line, col, firstVisibleLine));
        }

        public string ToLanguage { get { return "fr"; } }

        public bool IsReady { get { return Ready; } }
    }

    [Fact]
    public void CustomRichTextBox_HandsTheCaretToTheFormOnceItIsReady()
    {
        Exception paintError = null;
        ThreadExceptionEventHandler handler = (sender, e) => paintError = e.Exception;
        // Paint errors arrive on Application.ThreadException, so the handler keeps the exception
        // for the last assertion. The finally block removes the handler so that later tests do not
        // see it.
        Application.ThreadException += handler;
        try
        {
            using (SyncForm form = new SyncForm())
            {
                form.Show();
                form.Box.Text = "line one\nline two";
                // Lets the form handle its pending messages before the caret moves.
                Application.DoEvents();
                form.Box.Select(12, 0);
                form.Ready = true;
                form.Box.Select(13, 0);
                // Mono's SendMessage answers 0, so the column is the character index there.
                Assert.Equal(new[] { "1:13:0" }, form.Calls);
            }
            // The overlay is painted on the window DC: Mono has no user32 GetDC.
            Assert.IsType<EntryPointNotFoundException>(paintError);
        }
        finally
        {
            Application.ThreadException -= handler;
        }
    }
}
