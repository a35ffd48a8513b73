using System;
using System.ComponentModel;

namespace SubtitleClient
{
    /// <summary>
    /// The command-line start: SubtitleClient.exe LANGUAGES FILE-OR-FOLDER [-r] [-r:FOLDER] [-c] [-del] [-a] [-et] [-da]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The video extensions of Client._movieExtensions, without their dots.
            Client.movieFormats = "avi,mkv,mp4,rmvb,d2v,mpg,3gp,mov,swf,asf,wmv,mpeg,flv,m4v,ogm".Split(',');
            // Main_old runs on this thread, so each progress message is printed as it is reported.
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += (sender, e) => Console.WriteLine(e.UserState);
            try
            {
                return Client.Main_old(args, worker, new DoWorkEventArgs(args));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return -1;
            }
        }
    }
}
