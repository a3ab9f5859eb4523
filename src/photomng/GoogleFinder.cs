/*
 * Searches Google Images page by page for the search string and queues every image URL it finds on
 * the Downloader, starting it after each page. ScanUrls fetches result pages and passes their HTML
 * to ParseHtml, which walks the results array and has ParseGoogleArray take one URL per entry.
 */
using System;
using System.IO;
using System.Net;

namespace Zalvozo.MusicPlayer.PhotoManager {
    internal class GoogleFinder : Finder {

        public GoogleFinder(string searchString, Downloader downloader) : base(searchString, downloader) { }

        public GoogleFinder(string searchString, Downloader downloader, int maxResults) : base(searchString, downloader, maxResults) { }

        protected override void ScanUrls() {
            // Spaces become '+' as in a form query, so "pink floyd" is sent as "pink+floyd".
            string ss = Uri.EscapeDataString(searchString).Replace("%20", "+");
            int start = 0;
            while (enabled && searchCount <= maxResults) {
                WebRequest req = WebRequest.Create("http://images.google.it/images?q=" + ss + "&start=" + start.ToString());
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
                // A page that adds no URLs ends the scan, as does a failed request; otherwise the
                // offset advances by 21 results.
                if (searchCount == count)
                    break;

                start += 21;
            }
        }

        private void ParseHtml(string html) {
            int i = 0;
            i = html.IndexOf("dyn.setResults", i + 1);
            if (i < 0) return;

            // The first '[' after the marker opens the outer array and is skipped; each later '['
            // starts one entry.
            i = html.IndexOf('[', i + 1);
            if (i < 0) return;


            while (true) {
                i = html.IndexOf('[', i + 1);
                if (i < 0)
                    break;
                ParseGoogleArray(ref html, ref i);
            }

            if (enabled)
                downloader.Start();
        }

        private void ParseGoogleArray(ref string html, ref int start) {
            int bra = html.IndexOf('[', start);
            if (bra < 0) return;

            int bra2 = html.IndexOf(']', bra + 1);
            if (bra2 < 0) return;

            int bra3 = html.IndexOf(']', bra2 + 1);
            if (bra3 < 0) return;

            // The entry text runs from just after its '[' to the second ']' that follows, and
            // start moves there so the caller's next search begins past this entry.
            string g = html.Substring(start + 1, bra3 - start - 1);
            start = bra3;

            string[] a = g.Split(',');
            if (a.Length > 3) {
                string url = a[3].Substring(1, a[3].Length - 2);
                // Enqueues under the same lock the Downloader holds while it dequeues, since
                // downloads may already be running from an earlier page.
                lock (downloader.Urls)
                    downloader.Urls.Enqueue(url);
                searchCount++;
            }
        }
    }
}
