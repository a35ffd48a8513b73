/*
 * Runs the subtitle client as its own Mono process against a StandIn process that serves the
 * service folder. The constructor builds fresh folders for each test, since xunit makes a new
 * instance per test, and Dispose removes them. The service folder holds movie.avi with English and
 * French subtitles, and the videos folder is the client's working directory. Videos written with
 * movie.avi's bytes get subtitles, while the zero-filled unknown.avi gets none.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SubtitleClient;
using Xunit;

public class SubtitleClientTests : IDisposable
{
    private readonly string service = Path.Combine(TestSetup.Home, Path.GetRandomFileName());
    private readonly string videos = Path.Combine(TestSetup.Home, Path.GetRandomFileName());
    private readonly byte[] movie = new byte[200000];

    public SubtitleClientTests()
    {
        // A fixed seed gives the same 200000 bytes on every run.
        new Random(1).NextBytes(movie);
        Directory.CreateDirectory(service);
        Directory.CreateDirectory(Path.Combine(videos, "more"));
        File.WriteAllBytes(Path.Combine(service, "movie.avi"), movie);
        File.WriteAllText(Path.Combine(service, "movie.eng.srt"), "1\n00:00:01,000 --> 00:00:02,000\nHello\n");
        File.WriteAllText(Path.Combine(service, "movie.fre.srt"), "1\n00:00:01,000 --> 00:00:02,000\nBonjour\n");
    }

    public void Dispose()
    {
        Directory.Delete(service, true);
        Directory.Delete(videos, true);
    }

    private int Run(out string output, params string[] args)
    {
        // Each argument, including the client's own path, is wrapped in quotes, so a path with
        // spaces such as "My Movie.avi" arrives whole.
        ProcessStartInfo psi = new ProcessStartInfo("mono", string.Join(" ",
            new[] { new Uri(typeof(Client).Assembly.CodeBase).LocalPath }.Concat(args).Select(a => "\"" + a + "\"")));
        psi.UseShellExecute = false;
        psi.WorkingDirectory = videos;
        psi.RedirectStandardInput = true;
        psi.RedirectStandardOutput = true;
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process pc = Process.Start(psi))
        {
            // Closing stdin at once means any read of input meets end of stream instead of
            // waiting.
            pc.StandardInput.Close();
            output = pc.StandardOutput.ReadToEnd();
            pc.WaitForExit();
            return pc.ExitCode;
        }
    }

    [Fact]
    public void Download_ForOneFile_SavesTheSubtitleBesideTheVideo()
    {
        string video = Path.Combine(videos, "My Movie.avi");
        File.WriteAllBytes(video, movie);
        string output;
        using (new StandIn("--subtitles \"" + service + "\""))
        {
            Assert.Equal(0, Run(out output, "en", video));
            // "en" fetches the eng file, so the saved text must be Hello.
            Assert.Contains("Subtitle saved as My Movie.en.srt", output);
            Assert.Equal("1\n00:00:01,000 --> 00:00:02,000\nHello\n", File.ReadAllText(Path.Combine(videos, "My Movie.en.srt")));

            // With -r:FOLDER the video moves there first and its subtitle is saved beside it.
            string destination = Path.Combine(videos, "dest");
            // The video may come before the language, and -r: with a folder asks for the move.
            Assert.Equal(0, Run(out output, video, "fr", "-r:" + destination));
            Assert.True(File.Exists(Path.Combine(destination, "My Movie.avi")));
            Assert.Contains("Bonjour", File.ReadAllText(Path.Combine(destination, "My Movie.fr.srt")));
        }
    }

    [Fact]
    public void Download_ForAFolderWithR_SavesOneForEachVideoAndLanguage()
    {
        File.WriteAllBytes(Path.Combine(videos, "first.mkv"), movie);
        File.WriteAllBytes(Path.Combine(videos, "more", "second.avi"), movie);
        string output;
        using (new StandIn("--subtitles \"" + service + "\""))
            Assert.Equal(0, Run(out output, "en,fr", videos, "-r"));
        // first.mkv and more/second.avi both count, so -r also searches subfolders.
        Assert.Contains("Found2 matched video files", output);
        foreach (string subtitle in new[] { "first.en.srt", "first.fr.srt", "more/second.en.srt", "more/second.fr.srt" })
            Assert.True(File.Exists(Path.Combine(videos, subtitle)), subtitle);
    }

    [Fact]
    public void Run_ReportsUsageAndErrors()
    {
        string output;
        // One argument is too few, so the client prints its usage and exits with 1.
        Assert.Equal(1, Run(out output, "en"));
        Assert.Contains("Parameter1 - File or Folder", output);

        Assert.NotEqual(0, Run(out output, "en", Path.Combine(videos, "missing.avi")));
        Assert.Contains("No such file or directory", output);

        // These 70000 zero bytes differ from every video the service holds, so the search finds
        // nothing.
        File.WriteAllBytes(Path.Combine(videos, "unknown.avi"), new byte[70000]);
        using (new StandIn("--subtitles \"" + service + "\""))
            Assert.NotEqual(0, Run(out output, "en", Path.Combine(videos, "unknown.avi")));
        Assert.Contains("Succeeded to search and found 0 subtitles.", output);
        Assert.Contains("Subtitle not found", output);
    }

    [Fact]
    public void ComputeMovieHash_AddsTheSizeAndTheSumsOfBothEnds()
    {
        string file = Path.Combine(videos, "known.bin");
        File.WriteAllBytes(file, Enumerable.Range(0, 100000).Select(i => (byte)(i * 7)).ToArray());
        // The content is fixed, each byte being i*7 cut to a byte, so the expected hash never
        // changes.
        Assert.Equal("9fe02060a0e086a0", Hasher.ComputeMovieHash(file));
    }
}
