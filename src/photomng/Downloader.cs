/*
 * Downloads queued image URLs into a folder with five WebClient instances working in parallel,
 * each tied to a numbered slot. Start enables the downloader and gives every idle slot a URL. When
 * a slot's download finishes, its handler reports or deletes the file, frees the slot and pulls
 * the next URL. The slots keep draining the queue until it is empty or Stop is called, and the
 * queue object itself is the lock guarding dequeues and slot reuse.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.ComponentModel;

namespace Zalvozo.MusicPlayer.PhotoManager {
    internal delegate void NewFileDownloaded(object sender, string filename);

    internal class Downloader {
        public event NewFileDownloaded NewFileDownloaded;

        protected const int MAX_DOWNLOAD_THREADS = 5;

        private string folder;
        private string prefix;
        private Queue<string> urls;
        private bool enabled;


        private WebClient[] downloaders;
        /// <summary>
        /// Target file path for each slot, parallel to downloaders; null means the slot is idle.
        /// </summary>
        private string[] dlAssociations;

        public Downloader(string folder, string prefix) {
            this.folder = folder;
            this.prefix = prefix;
            urls = new Queue<string>();
            downloaders = new WebClient[MAX_DOWNLOAD_THREADS];
            dlAssociations = new string[MAX_DOWNLOAD_THREADS];
            for (int i = 0; i < MAX_DOWNLOAD_THREADS; i++) {
                downloaders[i] = new WebClient();
                downloaders[i].DownloadFileCompleted += new AsyncCompletedEventHandler(Downloader_DownloadFileCompleted);
                dlAssociations[i] = null;
            }
        }

        public Queue<string> Urls {
            get {
                return urls;
            }
            set {
                urls = value;
            }
        }

        public void Start() {
            enabled = true;
            lock (urls) {
                // Only null slots are started, so calling Start again while downloads run leaves
                // busy clients alone.
                for (int i = 0; i < MAX_DOWNLOAD_THREADS; i++) {
                    if (dlAssociations[i] == null)
                        Download(i);
                }
            }
        }

        private void Download(int freeDownloader) {
            if (!enabled) return;
            if (urls.Count <= 0) return;
            try {
                string url = urls.Dequeue();
                UriBuilder ub = new UriBuilder(url);
                string fname = "";
                string ext = url.Substring(url.LastIndexOf(".") + 1).ToLower();
                if (ext.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
                    Download(freeDownloader);
                    return;
                }
                // Random names are regenerated until one does not already exist in the folder.
                do {
                    fname = Path.Combine(folder, Utilities.GenerateFilename(prefix, ext));
                } while (File.Exists(fname));

                dlAssociations[freeDownloader] = fname;
                downloaders[freeDownloader].DownloadFileAsync(ub.Uri, fname);
            } catch {
                // Any failure, such as an unparsable URL, drops that URL and retries the same slot
                // with the next one; each call dequeues, so this ends once the queue is empty.
                Download(freeDownloader);
            }
        }

        private void Downloader_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
            int i = -1;
            for (int j = 0; j < MAX_DOWNLOAD_THREADS; j++) {
                if (downloaders[j] == sender) {
                    i = j;
                    break;
                }
            }
            if (i < 0)
                throw new Exception("Cannot find downloader object");

            // Failed or cancelled downloads leave no partial file behind; errors while deleting
            // are ignored.
            if (e.Cancelled || e.Error != null) {
                try {
                    downloaders[i].CancelAsync();
                    if (File.Exists(dlAssociations[i]))
                        File.Delete(dlAssociations[i]);
                } catch { }
            } else {
                if (NewFileDownloaded != null)
                    NewFileDownloaded(this, dlAssociations[i]);
            }

            // The slot is freed and refilled under the queue lock, in step with Start; after Stop,
            // Download returns at once so the slot stays idle.
            lock (urls) {
                dlAssociations[i] = null;
                Download(i);
            }
        }

        public void Stop() {
            enabled = false;
            for (int i = 0; i < MAX_DOWNLOAD_THREADS; i++) {
                downloaders[i].CancelAsync();          
            }

        }
    }
}
