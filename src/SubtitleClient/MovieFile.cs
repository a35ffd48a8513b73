using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace SubtitleClient
{
    /// <summary>
    /// A video file and the subtitle found for it.
    /// </summary>
    public class MovieFile
    {
        /// <summary>
        /// The file name of the subtitle saved last.
        /// </summary>
        public static string _lastSubtitleFileName;

        public string filename;
        public string originalfilename;
        public string hash;
        /// <summary>
        /// The subtitle already beside the video, or empty when there is none.
        /// </summary>
        public string oldSubtitle = string.Empty;
        public oSubInfo subRes;
        public byte[] subtitle;

        /// <summary>
        /// Looks for a subtitle already beside the video: the same base name, no video extension,
        /// and in one of the languages (two- or three-letter) or in none, as in "movie.srt" or
        /// "movie.en.srt".
        /// </summary>
        public void getOldSubtitle(List<string> videoExtensions, List<langMap> langMap, string languages)
        {
            oldSubtitle = string.Empty;
            string name = Path.GetFileNameWithoutExtension(filename);
            List<string> wanted = new List<string>(languages.Split(','));
            foreach (langMap lm in langMap)
                if (wanted.Contains(lm.twoLetter))
                    wanted.Add(lm.threeLetter);
            foreach (string candidate in Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(filename)), name + ".*"))
            {
                if (videoExtensions.Contains(Path.GetExtension(candidate).ToLower()))
                    continue;
                string language = Path.GetFileNameWithoutExtension(candidate).Substring(name.Length).TrimStart('.');
                if (language == string.Empty || wanted.Contains(language.ToLower()))
                {
                    oldSubtitle = candidate;
                    return;
                }
            }
        }

        /// <summary>
        /// Decodes the service's subtitle content: base64, then gzip.
        /// </summary>
        public static byte[] decodeSubContent(string data)
        {
            using (GZipStream gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(data)), CompressionMode.Decompress))
            using (MemoryStream content = new MemoryStream())
            {
                gzip.CopyTo(content);
                return content.ToArray();
            }
        }

        /// <summary>
        /// Moves the video into the folder extractedFolderName under destinationFolder.
        /// </summary>
        public void newFolder(string destinationFolder, string extractedFolderName)
        {
            string folder = Path.Combine(destinationFolder, extractedFolderName);
            Directory.CreateDirectory(folder);
            string target = Path.Combine(folder, Path.GetFileName(filename));
            if (!File.Exists(target))
            {
                File.Move(filename, target);
                originalfilename = Path.GetFileName(filename);
                filename = target;
            }
        }

        /// <summary>
        /// Writes the subtitle beside the video as "video.LANGUAGE.FORMAT", or "video.LANGUAGE.N.FORMAT"
        /// when fileCounter N is above 0. A subtitle already there is archived as "NAME.K.bak" when
        /// keepOriginal, else overwritten; deleteOldestArchive deletes the lowest-numbered archive first.
        /// </summary>
        public void saveSubtitle(bool keepOriginal, bool deleteOldestArchive, int fileCounter)
        {
            string name = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(filename)), Path.GetFileNameWithoutExtension(filename))
                + "." + subRes.ISO639 + (fileCounter > 0 ? "." + fileCounter : string.Empty) + "." + subRes.SubFormat;
            if (File.Exists(name) && keepOriginal)
            {
                int newest = 0, oldest = int.MaxValue, number;
                foreach (string archive in Directory.GetFiles(Path.GetDirectoryName(name), Path.GetFileName(name) + ".*.bak"))
                {
                    if (int.TryParse(archive.Substring(name.Length + 1, archive.Length - name.Length - 5), out number))
                    {
                        newest = Math.Max(newest, number);
                        oldest = Math.Min(oldest, number);
                    }
                }
                if (deleteOldestArchive && newest > 0)
                    File.Delete(name + "." + oldest + ".bak");
                File.Move(name, name + "." + (newest + 1) + ".bak");
            }
            File.WriteAllBytes(name, subtitle);
            _lastSubtitleFileName = Path.GetFileName(name);
        }
    }
}
