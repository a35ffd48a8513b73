/*
 * Translates a text given on the command line with the Google provider and prints it, then prints
 * the language GuessLanguage detects for the same text; with fewer than three arguments it prints
 * the usage and returns 1.
 */
using System;
using WebUtils;

// Translates a text with the Google provider and guesses its language:
// Translate.exe <from> <to> <text...>
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("Usage: Translate.exe <from> <to> <text...>");
            return 1;
        }
        // Every argument from index 2 on is joined with single spaces, so "en fr Hello world"
        // translates "Hello world".
        string text = string.Join(" ", args, 2, args.Length - 2);
        TranslatorBase provider = TranslatorBase.CreateProvider(null, TranslatorProvider.Google, args[0], args[1]);
        Console.WriteLine("Translation: " + provider.Translate(text));

        string language, error;
        bool isReliable;
        double confidence;
        GoogleTranslator.GuessLanguage(text, out language, out isReliable, out confidence, out error);
        Console.WriteLine("Language: " + language);
        return 0;
    }
}
