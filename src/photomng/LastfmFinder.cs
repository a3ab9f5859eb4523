/*
 * Scans last.fm artist image pages for the search string and queues an image URL for each picture
 * on the Downloader. ScanUrls requests one page after another. ParseHtml builds URLs from the page
 * markup and records them in found, which lets it notice when a page only repeats earlier
 * pictures.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;

namespace Zalvozo.MusicPlayer.PhotoManager {
    internal class LastfmFinder : Finder {

        /// <summary>
        /// Every URL queued so far, across all pages; used to detect repeats.
        /// </summary>
        private List<string> found;

        public LastfmFinder(string searchString, Downloader downloader) : base(searchString, downloader) {
            found = new List<string>();
        }

        public LastfmFinder(string searchString, Downloader downloader, int maxResults) : base(searchString, downloader, maxResults) {
            found = new List<string>();
        }

        protected override void ScanUrls() {
            string ss = Uri.EscapeDataString(searchString).Replace("%20", "+");
            int page = 1;
            while (enabled && searchCount <= maxResults) {

                WebRequest req = WebRequest.Create("http://www.lastfm.it/music/" + ss + "/+images?page=" + page.ToString());
                WebResponse resp;
                try {
                    resp = req.GetResponse();
                } catch (WebException) {
                    break;
                }
                Stream stream = resp.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                string html = sr.ReadToEnd();

                sr.Close();
                stream.Close();
                sr.Dispose();
                stream.Dispose();

                int count = searchCount;
                ParseHtml(html);
                // Stops when a page yields nothing new; ParseHtml may also clear enabled, which
                // ends the loop.
                if (searchCount == count)
                    break;

                page++;
            }
        }

        private void ParseHtml(string html) {
            int i = 0;
            while (true) {
                int j = html.IndexOf("class=\"pic\"", i);
                if (j < 0)
                    break;

                // The picture id is read from the 20 characters before the class attribute: the
                // text after the last '/' up to the last '"', made into a .jpg URL on the image
                // server.
                string s = html.Substring(j - 20, 20);
                int k = s.LastIndexOf("/") + 1;
                string s2 = s.Substring(k, s.LastIndexOf("\"") - k);
                string url = "http://userserve-ak.last.fm/serve/_/" + s2 + ".jpg";

                // A URL seen before is taken as the end of new results; clearing enabled stops
                // this page, the page loop and the Start call below.
                if (found.Contains(url)) {
                    enabled = false;
                    break;
                }
                found.Add(url);
                lock (downloader.Urls)
                    downloader.Urls.Enqueue(url);
                searchCount++;

                // Moving past the match start makes the next IndexOf find the following picture.
                i = j + 10;
            }
            if (enabled)
                downloader.Start();
        }
    }
}
