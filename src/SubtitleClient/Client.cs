/*
 * Finds and downloads subtitles for one video file, or for each matching video in a folder,
 * through the OpenSubtitles XML-RPC service, and reports progress through a BackgroundWorker.
 * Main_old turns command-line style arguments into flags, a path and a language list, then
 * converts the languages to two-letter codes and calls _Main. _Main collects the videos and hashes
 * each one. It then builds search batches of hash and three-letter language pairs, logs in, and
 * searches every batch. Results are matched back to videos by hash and downloaded by language and
 * format. The session token is released in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CookComputing.XmlRpc;

namespace SubtitleClient
{
    /// <summary>
    /// All state is static, so the static constructor runs once and every call shares the extension
    /// list and language map.
    /// </summary>
    public static class Client
    {
        /// <summary>
        /// Sent as the client identifier in the LogIn call.
        /// </summary>
        private static string userAgent = "iSE 2.4";
        private static int responseTime = 0;
        /// <summary>
        /// Assigned to the XML-RPC proxy's Url before login.
        /// </summary>
        static string baseUrl = "http://api.opensubtitles.org/xml-rpc";
        /// <summary>
        /// Name handed to MovieFile.newFolder when runAfterSubtitleDownloaded is set.
        /// </summary>
        private static string extractedFolderName = "Extracted";
        /// <summary>
        /// Not assigned in this class; _Main iterates it when given a folder, so it must be set
        /// before a folder is passed, or the foreach throws.
        /// </summary>
        public static string[] movieFormats;
        /// <summary>
        /// Handed to MovieFile.getOldSubtitle for each video found.
        /// </summary>
        private static readonly List<string> _movieExtensions;
        public static readonly List<langMap> theLangMap;

        static Client()
        {
            // The extensions are split from one comma list, so each entry keeps its leading dot,
            // for example ".mkv".
            _movieExtensions = new List<string>(".avi,.mkv,.mp4,.rmvb,.d2v,.mpg,.3gp,.mov,.swf,.asf,.wmv,.mpeg,.flv,.m4v,.ogm".Split(','));
            // Built once here; both language converters and getOldSubtitle read it.
            theLangMap = langMap.populate();
        }

        #region To generate the langList,   2letter coded

        /// <summary>
        /// Maps a comma list of language codes to the distinct two-letter codes found in
        /// theLangMap, in input order; Main_old uses it to normalise the user's language argument
        /// before _Main.
        /// </summary>
        private static string convertLanguage(string list)
        {
            string res = string.Empty;
            foreach (string lang in list.Split(','))
            {
                foreach (langMap lm in Client.theLangMap)
                {
                    // Contains is a substring test, so a one-letter input matches every map entry
                    // whose code contains that letter.
                    if (lm.twoLetter.Contains(lang))
                    {
                        // Duplicates are skipped by searching the result so far. If the map holds
                        // entries with twoLetter "en" and "fr", the input "en,fr,en" yields
                        // "en,fr".
                        if (!res.Contains(lm.twoLetter))
                        {
                            res += "," + (lm.twoLetter);    //except for the ,
                        }
                    }
                }
            }
            if (res != string.Empty)
            {
                // Every code is appended with a leading comma, so the first character is dropped
                // to leave a plain list.
                res = res.Substring(1);
            }
            return res;
        }

        #endregion

        #region To generate the langList,   3letter coded

        /// <summary>
        /// Same matching as convertLanguage: the input is compared against the two-letter codes,
        /// but each hit appends the entry's three-letter code, which is the form the search
        /// requests carry in sublanguageid.
        /// </summary>
        private static string convertLanguageTo3(string list)
        {
            string res = string.Empty;
            foreach (string lang in list.Split(','))
            {
                foreach (langMap lm in Client.theLangMap)
                {
                    if (lm.twoLetter.Contains(lang))
                    {
                        if (!res.Contains(lm.threeLetter))
                        {
                            res += "," + (lm.threeLetter);    //except for the ,
                        }
                    }
                }
            }
            if (res != string.Empty)
            {
                res = res.Substring(1);
            }
            return res;
        }

        #endregion

        /// <summary>
        /// Runs the whole search and download pass for one path. On success it stores the number of
        /// saved subtitles in e.Result. Any error is reported with level 2 and rethrown. Passing
        /// ReportProgress 0 marks progress text, and 2 marks errors.
        /// </summary>
        private static void _Main(
            string file
            , string destinationFolder, string languages
            , bool keepOriginal, bool deleteOldestArchive
            , bool onlyMissingSubtitles, bool deleteUnknown
            , bool runAfterSubtitleDownloaded
            , bool recursive
            , bool anySubtitlesExists
            , bool embedMKVSubtitle
            , BackgroundWorker worker
            , DoWorkEventArgs e)
        {
            // Declared outside the try so that the finally block can log out of whatever session
            // was opened.
            IOSDb proxy = null;
            string token = null;
            try
            {
                List<MovieFile> movieFiles = new List<MovieFile>();

                worker.ReportProgress(0, string.Format("Checking file.."));
                if (File.Exists(file))
                {
                    // With no destination, a single file's own directory is used, so the move step
                    // later finds the file already there and leaves it in place.
                    if (destinationFolder == string.Empty)
                    {
                        destinationFolder = Path.GetDirectoryName(file);
                    }
                    MovieFile movieFile = new MovieFile();
                    movieFile.filename = file;
                    movieFile.getOldSubtitle(_movieExtensions, theLangMap, languages);
                    movieFiles.Add(movieFile);
                }
                else
                {
                    if (!Directory.Exists(file))
                        throw new Exception(string.Format("No such file or directory '{0}'", file));
                    if (destinationFolder == string.Empty)
                    {
                        // For a folder with no destination, destinationFolder equals file, which
                        // is what the later move step tests to skip moving.
                        destinationFolder = file;
                    }

                    foreach (string format in movieFormats)
                    {
                        // Each format is searched separately. With recursive set, subfolders are
                        // included as well.
                        foreach (string filename in Directory.GetFiles(file, "*." + format, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                        {

                            MovieFile movieFile = new MovieFile();
                            movieFile.filename = filename;
                            movieFile.getOldSubtitle(_movieExtensions, theLangMap, languages);
                            // In folder mode, videos that already have a subtitle are dropped here
                            // when only missing subtitles are wanted.
                            if (onlyMissingSubtitles && movieFile.oldSubtitle != string.Empty)
                                continue;
                            movieFiles.Add(movieFile);

                        }
                    }
                    worker.ReportProgress(0, string.Format("Found" + movieFiles.Count + " matched video files..."));
                }

                worker.ReportProgress(0, string.Format("Calculating moviehash ..."));
                // 3-letter coded languages
                string[] tempLanguageFlags = convertLanguageTo3(languages).Split(',');

                // Counts search entries, which is one per video and language, not per video; zero
                // means nothing can be searched.
                int counter = 0;
                List<List<lMovieInfo>> batches = new List<List<lMovieInfo>>();
                foreach (MovieFile movieFile in movieFiles)
                {
                    List<lMovieInfo> movieList = new List<lMovieInfo>();
                    // && binds tighter than ||, so this reads (onlyMissingSubtitles && no old
                    // subtitle) || !onlyMissingSubtitles. It repeats the folder-mode filter for
                    // the single-file path.
                    if (onlyMissingSubtitles && movieFile.oldSubtitle == string.Empty || !onlyMissingSubtitles)
                    {
                        #region Calculate moviehash
                        // The hash is taken from the video file itself.
                        string movieHash = Hasher.ComputeMovieHash(movieFile.filename);
                        // The byte size is sent as a string alongside the hash in each search
                        // entry.
                        string movieBytesize = (new FileInfo(movieFile.filename).Length).ToString();
                        #endregion
                        foreach (string lang in tempLanguageFlags)
                        {
                            try
                            {
                                // Each batch holds at most 40 entries. A new list is started per
                                // video, so a batch never mixes videos. With 45 languages, one
                                // video gives a batch of 40 and a batch of 5.
                                if (movieList.Count >= 40)
                                {
                                    batches.Add(movieList);
                                    movieList = new List<lMovieInfo>();
                                }
                                lMovieInfo tempMovie = new lMovieInfo();
                                tempMovie.sublanguageid = lang;
                                // The hash is stored on the MovieFile because the later join
                                // matches search results back to videos through it.
                                movieFile.hash = movieHash;
                                tempMovie.moviehash = movieHash;
                                tempMovie.moviebytesize = movieBytesize;
                                movieList.Add(tempMovie);
                                counter++;
                            }
                            catch (Exception ex)
                            {
                                worker.ReportProgress(2, string.Format("Error [{0}] {1}\r\n{2} while calculating hash for {3}",
                                    ex.GetType().ToString(), ex.Message, ex.StackTrace, movieFile.filename));
                            }
                        }
                    }
                    if (movieList.Count > 0)
                    {
                        batches.Add(movieList);
                    }
                }
                // This also covers an empty folder, since no videos means no entries.
                if (counter == 0)
                    throw new ApplicationException("Movie hash could not be created for input " + file);

                worker.ReportProgress(0, string.Format("Succeeded to calculate {0} hashes.", counter));

                #region Login and download subtitle
                proxy = XmlRpcProxyGen.Create<IOSDb>();
                proxy.Url = baseUrl;
                proxy.KeepAlive = false;
                if (movieFiles.Count == 0)
                    worker.ReportProgress(1, string.Format("No Movie Files Found."));
                // The returned table must hold a "token" entry; every later call is made with it.
                Hashtable ht = proxy.LogIn("", "", "eng", userAgent);
                token = ht["token"].ToString();
                worker.ReportProgress(0, string.Format("Succeeded to login with token {0}.", token));
                oDownloadSummaryList list = new oDownloadSummaryList();
                {
                    try
                    {
                        new SearchObject();

                        List<oSubInfo> searchSubtitlesList = new List<oSubInfo>();
                        // A failed batch is reported and skipped, so the remaining batches still
                        // run and the results are partial.
                        foreach (List<lMovieInfo> sublist in batches)
                        {
                            try
                            {
                                oDownloadSummaryList predata = proxy.SearchSubtitles(token, sublist.ToArray());
                                if (predata.data != null)
                                {
                                    searchSubtitlesList.AddRange(predata.data);
                                }

                                // Server timings from each batch are summed into the combined
                                // summary.
                                list.seconds += predata.seconds;
                                worker.ReportProgress(0, string.Format("Succeeded to search and found {0} subtitles.", predata.data == null ? 0 : predata.data.Length));

                            }
                            catch (Exception ex)
                            {
                                worker.ReportProgress(2, string.Format("Client Error : SearchSubtitles [{0}] {1}\r\n{2}", ex.GetType().ToString(), ex.Message, ex.StackTrace));
                            }
                        }
                        // Every batch's results are merged into one array, which the merge step
                        // reads.
                        list.data = searchSubtitlesList.ToArray();

                    }
                    catch (Exception ex)
                    {

                        worker.ReportProgress(2, string.Format("Client Error : SearchSubtitles {0}", ex.Message));
                    }

                    worker.ReportProgress(0, string.Format("Totally found {0} sub(s)", list.data == null ? 0 : list.data.Length));
                    int downloadCount = 0;

                    #region Merge & Filter
                    if (list.data != null && list.data.GetLength(0) > 0)
                    {
                        // Group join, so each video appears once with all results whose MovieHash
                        // equals its hash; a video without matches gets an empty group.
                        var res = (from f in movieFiles
                                   join s in list.data on f.hash equals s.MovieHash
                                   into x
                                   select new
                                   {
                                       movieFile = f,
                                       subInfos = x
                                   }
                     ).ToArray();
                        foreach (var re in res)
                        {
                            var subInfos = re.subInfos;
                            // Results are grouped by lower-cased ISO639 code and then by
                            // lower-cased SubFormat. This makes "SRT" and "srt" land in the same
                            // group.
                            var groups = (from b in subInfos
                                          group b by b.ISO639.ToLower()
                                              into g
                                              select g).ToArray();
                            foreach (var groupItem in groups)
                            {
                                oSubInfo[] infos = (from gr in groupItem select gr).ToArray();
                                var filteredGroups = (from g in infos
                                                      group g by g.SubFormat.ToLower()
                                                          into fg
                                                          select fg).ToArray();

                                foreach (var filteredGroup in filteredGroups)
                                {
                                    // Restarts at zero for each language and format group and
                                    // advances after every attempt, failed ones included, so it is
                                    // the subtitle's position in its group when passed to
                                    // saveSubtitle.
                                    int fileCounter = 0;
                                    foreach (oSubInfo subInfo in filteredGroup)
                                    {
                                        try
                                        {
                                            // One subtitle file ID per request; only the first
                                            // returned item is used.
                                            oDownloadDataList downloadList = proxy.DownloadSubtitles(token, new string[] { subInfo.IDSubtitleFile });
                                            if (downloadList.data != null && downloadList.data.Length > 0)
                                            {
                                                oSubData subData = downloadList.data[0];
                                                // subRes and subtitle are overwritten for every
                                                // download, so saveSubtitle always writes the
                                                // subtitle just fetched.
                                                re.movieFile.subRes = subInfo;
                                                re.movieFile.subtitle = MovieFile.decodeSubContent(subData.data);

                                                if (destinationFolder != file)
                                                {
                                                    if (!Directory.Exists(destinationFolder))
                                                        Directory.CreateDirectory(destinationFolder);
                                                    // After the first successful move the video's
                                                    // filename points into the destination. Later
                                                    // subtitles for the same video therefore find it
                                                    // there and skip the move.
                                                    if (!File.Exists(destinationFolder + "\\" + Path.GetFileName(re.movieFile.filename)))
                                                    {
                                                        try
                                                        {
                                                            // The target path is joined with a backslash, not
                                                            // Path.Combine.
                                                            File.Move(re.movieFile.filename, destinationFolder + "\\" + Path.GetFileName(re.movieFile.filename));
                                                            re.movieFile.originalfilename = Path.GetFileName(re.movieFile.filename);
                                                            re.movieFile.filename = destinationFolder + "\\" + Path.GetFileName(re.movieFile.filename);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            worker.ReportProgress(2, string.Format("Client Error : File.Move {3} [{0}] {1}\r\n{2}", ex.GetType().ToString(), ex.Message, ex.StackTrace, re.movieFile.filename));
                                                            //NOTE: If failed, continue and let embedding happen without moving folder, but log message
                                                        }
                                                    }
                                                }
                                                if (runAfterSubtitleDownloaded)
                                                {
                                                    re.movieFile.newFolder(destinationFolder, extractedFolderName);
                                                }

                                                downloadCount++;
                                                // downloadCount is incremented before the save, so a
                                                // save that throws has already been counted.
                                                re.movieFile.saveSubtitle(keepOriginal, deleteOldestArchive, fileCounter);

                                                worker.ReportProgress(0, string.Format("Subtitle saved as {0} in Subtitles folder.", MovieFile._lastSubtitleFileName));
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            worker.ReportProgress(2, string.Format("Client Error : DownloadSubtitles [{0}] {1}\r\n{2}", ex.GetType().ToString(), ex.Message, ex.StackTrace));
                                        }
                                        fileCounter++;
                                    }
                                }
                            }
                        }

                        // Reached only when search returned data, even if no download succeeded;
                        // the finally block still logs out after this return.
                        e.Result = downloadCount;
                        return;
                    }
                    // Thrown when the search found nothing; the outer catch reports it and
                    // rethrows.
                    throw new ApplicationException("Subtitle not found");
                    #endregion
                }
                #endregion
            }
            catch (Exception ex)
            {
                worker.ReportProgress(2, string.Format("Client Error : DownloadSubtitles [{0}] {1}\r\n{2}", ex.GetType().ToString(), ex.Message, ex.StackTrace));
                throw;
            }
            finally
            {
                worker.ReportProgress(0, string.Format("Now out."));
                // Logout happens only when a token was obtained, so a failed login does not
                // trigger a second call.
                if (!string.IsNullOrEmpty(token) && proxy != null)
                    proxy.LogOut(token);
            }
        }
        /// <summary>
        /// Returns 2 when cancellation was requested before the work started and 1 when fewer than
        /// two arguments are given. It returns 0 after _Main completes, and rethrows any error.
        /// </summary>
        public static int Main_old(string[] args
            , BackgroundWorker worker
            , DoWorkEventArgs e)
        {
            TextWriterTraceListener listner = null;
            // Cleared first because _Main reports the saved name from this static field.
            MovieFile._lastSubtitleFileName = string.Empty;
            try
            {
                // Sends Trace output to the console for the length of this call.
                listner = new System.Diagnostics.TextWriterTraceListener(System.Console.Out);
                Trace.Listeners.Add(listner);
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return 2;
                }
                if (args.Length < 2)
                {
                    worker.ReportProgress(0, string.Format("Invoke service simple with \"ISE.exe\" parameter1 parameter2.\r\nParameter1 - File or Folder, \r\nParameter2 - Folder or File, \r\nPara1 & 2 - Optional \'-r:$(path to save)\' for specifying report destination path."));
                    // Waits for a console line before returning, so the usage text can be read.
                    Console.ReadLine();
                    return 1;
                }
                List<string> list = new List<string>(args);
                // Flags are lower-cased, so upper-case flags are recognized too.
                list = list.ConvertAll(LowerCaseFlag);
                bool recursive = false, deleteUnknown = false, deleteOldestArchive = false;
                bool keepOriginal = false, keepOnlyWithMatchingSubtitle = false;
                string destinationFolder = string.Empty, language = string.Empty;
                string file = string.Empty;
                bool extractToSourceFolder=false;
                bool extractToSourceonFoundSubtitle = false;

                foreach (string arg in list)
                {
                    // A "-r:" argument carries the destination folder, with its case kept by
                    // LowerCaseFlag; the last such argument wins.
                    if (arg.StartsWith("-r:"))
                    {
                            destinationFolder = arg.Replace("-r:", string.Empty);
                    }
                }

                // With exactly two arguments all flags stay false, so only a path and a language
                // list are accepted.
                if (args.Length > 2)
                {
                    // Exact match, so "-r:folder" does not turn on recursion; only a bare "-r"
                    // does.
                    recursive = list.Contains("-r");
                    deleteUnknown = list.Contains("-da");
                    extractToSourceFolder = list.Contains("-et");
                    keepOriginal = list.Contains("-c");
                    deleteOldestArchive = list.Contains("-del");
                    keepOnlyWithMatchingSubtitle = list.Contains("-a");
                    // Set when either "-da" or "-et" is present.
                    extractToSourceonFoundSubtitle = deleteUnknown || extractToSourceFolder;
                }

                list.Remove("-r");
                list.Remove("-a");
                list.Remove("-c");
                list.Remove("-del");
                list.Remove("-et");
                list.Remove("-da");
                list.Remove("-r:" + destinationFolder);

                // The path and language are read from the first two original arguments; either
                // order works. Directories are tried before files. For example, ["en",
                // "C:\movies"] gives file "C:\movies" and language "en". If neither names an
                // existing path, file keeps its initial value and _Main throws "No such file or
                // directory".
                if (Directory.Exists(args[1]))
                {
                    file = args[1];
                    language = args[0];
                }
                else if (Directory.Exists(args[0]))
                {
                    file = args[0];
                    language = args[1];
                }
                else if (File.Exists(args[1]))
                {
                    file = args[1];
                    language = args[0];
                }
                else if (File.Exists(args[0]))
                {
                    file = args[0];
                    language = args[1];
                }

                // Cancellation is checked only before and after parsing; _Main itself does not
                // check it.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return 2;
                }

                // Always true, so _Main always runs with onlyMissingSubtitles set.
                bool NoSubLangGiven = true;
                // Arguments are passed by position in the order of _Main's parameter list
                // (destinationFolder, languages, keepOriginal, deleteOldestArchive,
                // onlyMissingSubtitles, deleteUnknown, runAfterSubtitleDownloaded, recursive, ...).
                _Main(file, destinationFolder, convertLanguage(language),
                    keepOriginal, deleteOldestArchive, NoSubLangGiven, deleteUnknown, keepOnlyWithMatchingSubtitle,
                    recursive, extractToSourceonFoundSubtitle, extractToSourceFolder, 
                    worker, e
                    );
                // Flushes the console listener before it is removed in finally.
                Trace.Flush();
                return 0;
            }
            catch (Exception ex)
            {
                // Reported at level 2 like the other client errors, then rethrown to the worker.
                worker.ReportProgress(2, string.Format("Client Error : 357 [{0}] {1}\r\n{2}", ex.GetType().ToString(), ex.Message, ex.StackTrace));
                throw;
            }
            finally
            {
                // Each call removes its own listener, so traces are not written once per call.
                Trace.Listeners.Remove(listner);
            }
        }

        /// <summary>
        /// Lower-cases an argument; a "-r:" destination folder keeps its case.
        /// </summary>
        static string LowerCaseFlag(string s) { return s.StartsWith("-r:") ? s : s.ToLower(); }
    }
}
