/*
 * Runs the program as a separate mono process to check its console output for missing arguments
 * and for image compression. It also opens FormPhoto in-process to check the artist window, and it
 * holds the helpers the other test classes share for folders, images and controls. Parallel runs
 * are turned off for the assembly, since the tests share one server, its request count, the
 * default web proxy and the open forms.
 */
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
        // Each argument is wrapped in quotes so a value with spaces, like "Pink Floyd", stays one
        // argument; output is read fully before WaitForExit so a full pipe cannot block the child.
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
        // A random name under the temp folder gives each caller its own empty folder.
        string folder = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
        Directory.CreateDirectory( folder );
        return folder;
    }

    internal static void SaveImage( string filename, int width, int height ) {
        using ( System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap( width, height ) ) {
            // Only names ending in ".png" become PNG; any other name, ".jpg" included, is saved as
            // JPEG.
            bitmap.Save( filename, filename.EndsWith( ".png" ) ? System.Drawing.Imaging.ImageFormat.Png : System.Drawing.Imaging.ImageFormat.Jpeg );
        }
    }

    internal static Control Find( Form form, string name ) {
        // Searches nested controls too; a missing name throws on the [0] index.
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
            // c.txt is not an image, so only the PNG and the JPEG appear.
            Assert.Equal( 2, Find( form, "previewPanelArchiviate" ).Controls.OfType<PictureBox>().Count() );
        }
    }
    [Fact]
    public void CompressReplacesImagesInTheirFolders() {
        string folder = NewFolder();
        string sub = Path.Combine( folder, "sub" );
        Directory.CreateDirectory( sub );
        SaveImage( Path.Combine( folder, "big.png" ), 800, 600 );
        SaveImage( Path.Combine( sub, "small.jpg" ), 100, 50 );
        File.WriteAllText( Path.Combine( folder, "bad.jpg" ), "non un'immagine" );

        string output = Run( "-compress", folder );

        Assert.Contains( "Impossibile convertire il file " + Path.Combine( folder, "bad.jpg" ), output );
        Assert.Contains( "2 immagini compresse con successo!", output );
        Assert.Equal( new[] { "bad.jpg" }, Directory.GetFiles( folder ).Select( Path.GetFileName ).Where( f => !f.StartsWith( "image_" ) ) );
        // 800x600 comes out 500x375 with the 4:3 ratio kept (600 × 500 / 800 = 375), while 100x50
        // keeps its size; the subfolder is processed too and its original replaced.
        Assert.Equal( new[] { 500, 375 }, Size( Directory.GetFiles( folder, "image_*.jpg" ).Single() ) );
        Assert.Equal( new[] { 100, 50 }, Size( Directory.GetFiles( sub, "image_*.jpg" ).Single() ) );
        Assert.Single( Directory.GetFiles( sub ) );

        Assert.Contains( "Cartella non valida " + Path.Combine( folder, "manca" ), Run( "-compress", Path.Combine( folder, "manca" ) ) );
    }

    internal static int[] Size( string filename ) {
        using ( System.Drawing.Image image = System.Drawing.Image.FromFile( filename ) ) {
            // Every caller thus also checks that the file was saved as JPEG.
            Assert.Equal( System.Drawing.Imaging.ImageFormat.Jpeg, image.RawFormat );
            return new[] { image.Width, image.Height };
        }
    }
}
