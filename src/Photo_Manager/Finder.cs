/*
 * Abstract base for image searches that share one Downloader. Start sets the enabled flag and then
 * runs the subclass's ScanUrls on a new thread. Stop clears the flag and stops the downloader.
 */
using System.Threading;

namespace Zalvozo.MusicPlayer.PhotoManager {
    abstract class Finder {
    protected string searchString;
    protected int maxResults;
    protected Downloader downloader;
    protected bool enabled;
    protected int searchCount;

    public Finder( string searchString, Downloader downloader ) {
        this.searchString = searchString;
        this.downloader = downloader;
        // Without an explicit limit, maxResults defaults to 50.
        this.maxResults = 50;
        this.searchCount = 0;
    }

    public Finder( string searchString, Downloader downloader, int maxResults ) {
        this.searchString = searchString;
        this.downloader = downloader;
        this.maxResults = maxResults;
        this.searchCount = 0;
    }

    protected abstract void ScanUrls();

    /// <summary>
    /// Metodo che avvia la ricerca e il download delle immagini
    /// </summary>
    public void Start() {
        // The flag is set before the thread starts, so it is already true when ScanUrls begins.
        enabled = true;
        Thread thread = new Thread( new ThreadStart( this.ScanUrls ) );
        thread.Start();
    }

    /// <summary>
    /// Metodo che arresta la ricerca delle immagini
    /// </summary>
    public void Stop() {
        enabled = false;
        // FormPhoto hands the same Downloader to all of its finders, so stopping any one finder
        // also stops downloads for the rest.
        if ( downloader != null ) {
            downloader.Stop();
        }
    }
    }
}
