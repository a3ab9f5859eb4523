/*
 * Exercises the program's download side against the local ImageSites server, started once on a
 * free port over generated images, so every expected count follows from the file names. Tests
 * touch Sites to force that setup. They then either show a FormPhoto, open its Download tab and
 * pump messages until the preview panel fills, or drive the finders and a Downloader directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zalvozo.MusicPlayer.PhotoManager;
using Zalvozo.MusicPlayer.PhotoManager.Stubs;

public class DownloadTests {
    // Le immagini dei siti: 9 per "Pink Floyd" (una sola per "The Wall Pink Floyd"), 30 per "Muse", una per "Simon & Garfunkel"
    private static readonly string Sites = StartSites();

    /// <summary>
    /// Matching ignores case and needs every query word, so "Paul Simon.png" lacks "&amp;" and
    /// "Garfunkel" and never matches "Simon &amp; Garfunkel".
    /// </summary>
    private static string StartSites() {
        string folder = ProgramTests.NewFolder();
        for ( int i = 0; i < 8; i++ ) {
            ProgramTests.SaveImage( Path.Combine( folder, "Pink Floyd " + i + ".png" ), 30, 20 );
        }
        ProgramTests.SaveImage( Path.Combine( folder, "pink floyd the wall.jpg" ), 20, 30 );
        for ( int i = 0; i < 30; i++ ) {
            ProgramTests.SaveImage( Path.Combine( folder, "Muse " + i + ".png" ), 20, 20 );
        }
        ProgramTests.SaveImage( Path.Combine( folder, "Simon & Garfunkel.png" ), 20, 20 );
        ProgramTests.SaveImage( Path.Combine( folder, "Paul Simon.png" ), 20, 20 );

        // The system picks a free port, which is released at once for the server; the loop retries
        // every 50 ms until the server accepts, and only then is http_proxy pointed at it.
        string port = FreePort();
        new Thread( () => ImageSites.Main( new[] { port, folder } ) ) { IsBackground = true }.Start();
        for ( bool listening = false; !listening; Thread.Sleep( 50 ) ) {
            try {
                new TcpClient( "127.0.0.1", int.Parse( port ) ).Close();
                listening = true;
            }
            catch ( SocketException ) { }
        }
        Environment.SetEnvironmentVariable( "http_proxy", "http://127.0.0.1:" + port );
        return folder;
    }

    private static string FreePort() {
        TcpListener free = new TcpListener( System.Net.IPAddress.Loopback, 0 );
        free.Start();
        string port = ( (System.Net.IPEndPoint) free.LocalEndpoint ).Port.ToString();
        free.Stop();
        return port;
    }

    // Mostra la finestra e seleziona la scheda Download, che avvia la ricerca
    private static FormPhoto Search( FormPhoto form ) {
        // Reading Sites forces the static initializer to run first.
        Assert.NotNull( Sites );
        form.Show();
        ( (TabControl) ProgramTests.Find( form, "tabControlPhoto" ) ).SelectedIndex = 1;
        return form;
    }

    /// <summary>
    /// Waits up to 20 seconds for the expected pictures, then one more second, so surplus or
    /// repeated images raise the returned count; with expected 0 only that second is spent.
    /// </summary>
    private static int Downloaded( Form form, int expected ) {
        PreviewPanel panel = FormTests.Panel( form, "previewPanelDownload" );
        for ( DateTime end = DateTime.Now.AddSeconds( 20 ); DateTime.Now < end && panel.Controls.OfType<PictureBox>().Count() < expected; Thread.Sleep( 20 ) ) {
            Application.DoEvents();
        }
        Pump( 1 );
        return panel.Controls.OfType<PictureBox>().Count();
    }

    /// <summary>
    /// The shown form handles its events only while the test thread pumps messages.
    /// </summary>
    private static void Pump( double seconds ) {
        for ( DateTime end = DateTime.Now.AddSeconds( seconds ); DateTime.Now < end; Thread.Sleep( 20 ) ) {
            Application.DoEvents();
        }
    }

    private static void Stop( Form form ) {
        ( (Button) ProgramTests.Find( form, "buttonStop" ) ).PerformClick();
        Pump( 0.5 );
    }

    [Fact]
    public void DownloadTabShowsEachListedImageOnce() {
        using ( FormPhoto form = Search( new FormPhoto( "Pink Floyd", ProgramTests.NewFolder() ) ) ) {
            // Both sites list the nine Pink Floyd images, nine each.
            Assert.Equal( 9 + 9, Downloaded( form, 9 + 9 ) );
            Stop( form );
        }
        using ( FormPhoto form = Search( new FormPhoto( "Pink Floyd", "The Wall", ProgramTests.NewFolder() ) ) ) {
            Assert.Equal( 1, Downloaded( form, 1 ) );
            Stop( form );
        }
        using ( FormPhoto form = Search( new FormPhoto( "Simon & Garfunkel", ProgramTests.NewFolder() ) ) ) {
            // An unescaped ampersand would cut the Google query at "Simon", which also matches
            // "Paul Simon.png" and gives three.
            Assert.Equal( 1 + 1, Downloaded( form, 1 + 1 ) );
            Stop( form );
        }
        Assert.NotEqual( Utilities.GenerateFilename( "image", "jpg" ), Utilities.GenerateFilename( "image", "jpg" ) );

        // Senza rete la finestra resta aperta, senza immagini: nessuna eccezione chiude il programma
        IWebProxy proxy = WebRequest.DefaultWebProxy;
        // Nothing listens on a port just released, so every request fails; finally restores the
        // proxy and the handler even after a failed assertion.
        WebRequest.DefaultWebProxy = new WebProxy( "http://127.0.0.1:" + FreePort() );
        List<object> errors = new List<object>();
        UnhandledExceptionEventHandler crash = ( sender, e ) => errors.Add( e.ExceptionObject );
        AppDomain.CurrentDomain.UnhandledException += crash;
        try {
            using ( FormPhoto form = Search( new FormPhoto( "Pink Floyd", ProgramTests.NewFolder() ) ) ) {
                Assert.Equal( 0, Downloaded( form, 0 ) );
                Stop( form );
            }
        }
        finally {
            WebRequest.DefaultWebProxy = proxy;
            AppDomain.CurrentDomain.UnhandledException -= crash;
        }
        Assert.Empty( errors );
    }

    [Fact]
    public void FindersEndTheirSearch() {
        Assert.NotNull( Sites );
        int downloaded = 0;
        Downloader downloader = new Downloader( ProgramTests.NewFolder(), "image" );
        downloader.NewFileDownloaded += delegate { Interlocked.Increment( ref downloaded ); };

        // Con il limite a 15 Last.fm si ferma dopo la seconda pagina di 10
        new LastfmFinder( "Muse", downloader, 15 ).Start();
        // Muse fills three pages of 10; 15 is passed after page two, so 20 downloads, and the
        // extra second shows no third page follows.
        for ( DateTime end = DateTime.Now.AddSeconds( 20 ); DateTime.Now < end && downloaded < 20; Thread.Sleep( 20 ) ) { }
        Thread.Sleep( 1000 );
        Assert.Equal( 20, downloaded );

        // Una pagina senza risultati chiude la ricerca
        Finder[] finders = { new LastfmFinder( "Nessuno", downloader ), new GoogleFinder( "Nessuno", downloader ) };
        // With no match the server returns the same empty page for any page number; the request
        // count, taken after a second and compared a second later, must not grow.
        Array.ForEach( finders, f => f.Start() );
        Thread.Sleep( 1000 );
        int requests = ImageSites.Requests;
        Thread.Sleep( 1000 );
        Array.ForEach( finders, f => f.Stop() );
        Assert.Equal( requests, ImageSites.Requests );
    }

    [Fact]
    public void CopySavesCheckedImagesIntoTheFolder() {
        string folder = Path.Combine( ProgramTests.NewFolder(), "Pink Floyd" );
        using ( FormPhoto form = Search( new FormPhoto( "Pink Floyd", folder ) ) ) {
            Downloaded( form, 9 + 9 );
            Stop( form );
            PreviewPanel panel = FormTests.Panel( form, "previewPanelDownload" );
            Button copy = (Button) ProgramTests.Find( form, "buttonCopy" );
            List<string> captions = FormTests.Answer( "OK" );

            // Copying with nothing checked must not create the folder; the single caption read
            // after both clicks means one message box appeared in all.
            copy.PerformClick();
            Assert.False( Directory.Exists( folder ) );

            panel.Controls.OfType<CheckBox>().Take( 2 ).ToList().ForEach( c => c.Checked = true );
            copy.PerformClick();
            Assert.Equal( new[] { "Gestione immagini" }, captions );
            // Copies keep the selected file names, and Size checks that each is JPEG.
            Assert.Equal( panel.SelectedItems.Select( Path.GetFileName ).OrderBy( f => f ), Directory.GetFiles( folder ).Select( Path.GetFileName ).OrderBy( f => f ) );
            Assert.All( Directory.GetFiles( folder ), f => ProgramTests.Size( f ) );
        }
        using ( FormPhoto form = Search( new FormPhoto( "Pink Floyd", "The Wall", folder ) ) ) {
            Downloaded( form, 1 );
            Stop( form );
            FormTests.Panel( form, "previewPanelDownload" ).Controls.OfType<CheckBox>().Single().Checked = true;
            FormTests.Answer( "OK" );
            ( (Button) ProgramTests.Find( form, "buttonCopy" ) ).PerformClick();
            // Named after artist and album, with the 20x30 size of "pink floyd the wall.jpg", the
            // one match.
            Assert.Equal( new[] { 20, 30 }, ProgramTests.Size( Path.Combine( folder, "Pink Floyd - The Wall.jpg" ) ) );
        }
    }

    [Fact]
    public void StopEndsSearchAndDownloads() {
        using ( FormPhoto form = Search( new FormPhoto( "Muse", ProgramTests.NewFolder() ) ) ) {
            Stop( form );
            Pump( 3 );
            // Left running, the sites would list 30 Muse images each; after Stop and three more
            // seconds at most 10 may be shown.
            Assert.InRange( FormTests.Panel( form, "previewPanelDownload" ).Controls.OfType<PictureBox>().Count(), 0, 10 );
        }
    }
}
