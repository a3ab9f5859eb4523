using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zalvozo.MusicPlayer.PhotoManager;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

public class ProgramTests {
    // Avvia photomngr.exe con mono e restituisce quanto scrive sulla console
    internal static string Run( params string[] args ) {
        ProcessStartInfo info = new ProcessStartInfo( "mono", "\"" + typeof( FormPhoto ).Assembly.Location + "\" " + string.Join( " ", args.Select( a => "\"" + a + "\"" ) ) );
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        using ( Process process = Process.Start( info ) ) {
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    internal static string NewFolder() {
        string folder = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
        Directory.CreateDirectory( folder );
        return folder;
    }

    internal static void SaveImage( string filename, int width, int height ) {
        using ( System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap( width, height ) ) {
            bitmap.Save( filename, filename.EndsWith( ".png" ) ? System.Drawing.Imaging.ImageFormat.Png : System.Drawing.Imaging.ImageFormat.Jpeg );
        }
    }

    internal static Control Find( Form form, string name ) {
        return form.Controls.Find( name, true )[0];
    }

    [Fact]
    public void MissingArgumentsPrintUsage() {
        string output = Run( "-artist", "Pink Floyd" );
        Assert.Contains( "Parametro mancante per la cartella di salvataggio delle immagini (-out)", output );
        Assert.Contains( "Uso: photomngr.exe -out <folder> -artist <artist> [-album <album>]", output );
        Assert.Contains( "Uso: photomngr.exe -compress <folder>", output );

        Assert.Contains( "(-artist)", Run( "-out", NewFolder() ) );
    }

    [Fact]
    public void ArtistWindowShowsItsImages() {
        string folder = NewFolder();
        SaveImage( Path.Combine( folder, "a.png" ), 64, 32 );
        SaveImage( Path.Combine( folder, "b.jpg" ), 32, 64 );
        File.WriteAllText( Path.Combine( folder, "c.txt" ), "testo" );

        using ( FormPhoto form = new FormPhoto( "Pink Floyd", folder ) ) {
            Assert.Equal( "Pink Floyd - Photo Manager", form.Text );
            Assert.Equal( 2, Find( form, "previewPanelArchiviate" ).Controls.OfType<PictureBox>().Count() );
        }
    }
}
