/*
 * Checks the archived-images tab of FormPhoto: which files an artist or album window lists, where
 * the scroll bar sits, and how deleting works. Answer lets a test perform an action that opens a
 * modal message box by clicking that box's button from a timer.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zalvozo.MusicPlayer.PhotoManager;

public class FormTests {
    // Risponde dal timer al prossimo messaggio premendo il pulsante indicato; restituisce il titolo del messaggio
    internal static List<string> Answer( string button ) {
        // The WinForms timer ticks only while a message loop runs, such as the message box's own
        // modal loop, so the list fills during the action and must be read after it; disposing on
        // the first box answers just one message.
        List<string> captions = new List<string>();
        Timer timer = new Timer();
        timer.Interval = 100;
        timer.Tick += delegate {
            // Message boxes are picked out of the open forms by their type name.
            foreach ( Form box in Application.OpenForms.Cast<Form>().Where( f => f.GetType().Name == "MessageBoxForm" ).ToList() ) {
                captions.Add( box.Text );
                box.Controls.OfType<Button>().First( b => b.Text == button ).PerformClick();
                timer.Dispose();
            }
        };
        timer.Start();
        return captions;
    }

    internal static PreviewPanel Panel( Form form, string name ) {
        return (PreviewPanel) ProgramTests.Find( form, name );
    }

    [Fact]
    public void AlbumWindowShowsOnlyTheAlbumImage() {
        string folder = ProgramTests.NewFolder();
        ProgramTests.SaveImage( Path.Combine( folder, "Pink Floyd - The Wall.jpg" ), 20, 20 );
        ProgramTests.SaveImage( Path.Combine( folder, "other.jpg" ), 20, 20 );

        using ( FormPhoto form = new FormPhoto( "Pink Floyd", "The Wall", folder ) ) {
            // An album window is titled with the album and lists only "Pink Floyd - The Wall.jpg",
            // not "other.jpg".
            Assert.Equal( "The Wall - Photo Manager", form.Text );
            PreviewPanel panel = Panel( form, "previewPanelArchiviate" );
            panel.Controls.OfType<CheckBox>().Single().Checked = true;
            Assert.Equal( new[] { Path.Combine( folder, "Pink Floyd - The Wall.jpg" ) }, panel.SelectedItems );
        }

        // Un carattere non valido nei nomi dei file non porta in un'altra cartella
        ProgramTests.SaveImage( Path.Combine( folder, "AC_DC - Back in Black.jpg" ), 20, 20 );
        // The slash in "AC/DC" becomes an underscore in the file name; of the three images now in
        // the folder only that one is shown.
        using ( FormPhoto form = new FormPhoto( "AC/DC", "Back in Black", folder ) ) {
            Assert.Single( Panel( form, "previewPanelArchiviate" ).Controls.OfType<PictureBox>() );
        }
    }

    [Fact]
    public void ScrollBarLiesInsideThePanel() {
        string folder = ProgramTests.NewFolder();
        // Quattro per riga, due righe visibili: la terza, incompleta, richiede la barra
        for ( int i = 0; i < 9; i++ ) {
            ProgramTests.SaveImage( Path.Combine( folder, i + ".png" ), 20, 20 );
        }

        using ( FormPhoto form = new FormPhoto( "Pink Floyd", folder ) ) {
            form.Show();
            // DoEvents lets the shown form lay out its controls before the bar's visibility and
            // bounds are read.
            Application.DoEvents();
            PreviewPanel panel = Panel( form, "previewPanelArchiviate" );
            VScrollBar bar = panel.Controls.OfType<VScrollBar>().Single();
            Assert.True( bar.Visible );
            Assert.True( panel.ClientRectangle.Contains( bar.Bounds ), bar.Bounds + " fuori da " + panel.ClientRectangle );
        }
    }

    [Fact]
    public void DeleteRemovesOnlyCheckedImages() {
        string folder = ProgramTests.NewFolder();
        for ( int i = 0; i < 3; i++ ) {
            ProgramTests.SaveImage( Path.Combine( folder, i + ".png" ), 20, 20 );
        }

        using ( FormPhoto form = new FormPhoto( "Pink Floyd", folder ) ) {
            form.Show();
            PreviewPanel panel = Panel( form, "previewPanelArchiviate" );
            Button delete = (Button) ProgramTests.Find( form, "buttonDelete" );
            List<string> captions = Answer( "Yes" );

            // With nothing checked, Delete asks nothing and removes nothing.
            delete.PerformClick();
            Assert.Empty( captions );
            Assert.Equal( 3, Directory.GetFiles( folder ).Length );

            panel.Controls.OfType<CheckBox>().First().Checked = true;
            string chosen = panel.SelectedItems.Single();
            // After the one confirmation, answered Yes, the file is gone and the panel is rebuilt
            // with two pictures and an empty selection.
            delete.PerformClick();
            Assert.Equal( new[] { "Gestione immagini" }, captions );
            Assert.False( File.Exists( chosen ) );
            Assert.Equal( 2, Directory.GetFiles( folder ).Length );
            Assert.Equal( 2, panel.Controls.OfType<PictureBox>().Count() );
            Assert.Empty( panel.SelectedItems );
        }
    }
}
