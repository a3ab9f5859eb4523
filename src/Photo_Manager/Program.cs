/*
 * Entry point with two modes chosen by command-line flags. "-compress <folder>" re-encodes every
 * image in the folder tree to new uniquely named JPEG files, deletes the originals and prints a
 * log and a count. Otherwise "-out" and "-artist" are required, "-album" is optional, and
 * FormPhoto is opened. Any exception, including a flag given with no value after it, is caught and
 * prints the usage text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zalvozo.MusicPlayer.PhotoManager {
    static class Program {
        /// <summary>
        /// Punto di ingresso principale dell'applicazione.
        /// </summary>
    [STAThread]
    private static void Main(string[] args) {
        List<string> list;
        string folder = "";
        string artist = "";
        string album = "";

        list = new List<string>( args );

        try {
            // Each flag's value is the next argument, so a flag given last makes list[i + 1]
            // throw, which the catch below reports.
            int i = list.IndexOf( "-compress" );
            if ( i >= 0 ) {
                int convertedCount = 0;
                string log = "";
                // The count and the log are passed by ref so that the recursion adds to them
                // across subfolders.
                Compress( list[i + 1], ref convertedCount, ref log );
                Console.WriteLine( log );
                Console.WriteLine();
                Console.WriteLine( convertedCount.ToString() + " immagini compresse con successo!" );
            } else {
                i = list.IndexOf( "-out" );
                if ( i < 0 ) {
                    throw new Exception( "Parametro mancante per la cartella di salvataggio delle immagini (-out)" );
                } else {
                    folder = list[i + 1];
                }

                i = list.IndexOf( "-artist" );
                if ( i < 0 ) {
                    throw new Exception( "Parametro mancante per il nome artista (-artist)" );
                } else {
                    artist = list[i + 1];
                }

                i = list.IndexOf( "-album" );
                if ( i >= 0 ) {
                    album = list[i + 1];
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault( false );
                // A non-empty album selects the album constructor and its single-file naming.
                Application.Run( album != "" ? new FormPhoto( artist, album, folder ) : new FormPhoto( artist, folder ) );
            }
        }
        // Gestione eccezioni
        catch ( Exception e ) {
            Console.WriteLine( "Errore nella lettura dei parametri di avvio:" );
            Console.WriteLine( e.Message );
            Console.WriteLine( "Uso: photomngr.exe -out <folder> -artist <artist> [-album <album>]" );
            Console.WriteLine( "Uso: photomngr.exe -compress <folder>" );
        }
    }
    
    private static void Compress( string folder, ref int convertedCount, ref string log ) {
        if ( !System.IO.Directory.Exists( folder ) ) {
            Console.WriteLine( "Cartella non valida " + folder );
            return;
        }
        
        List<string> files = new List<string>();
        // Files are gathered one pattern at a time before any new file is written, so the JPEGs
        // created here are not picked up again in this folder.
        files.AddRange( System.IO.Directory.GetFiles( folder, "*.jpg") );
        files.AddRange( System.IO.Directory.GetFiles( folder, "*.jpeg") );
        files.AddRange( System.IO.Directory.GetFiles( folder, "*.gif") );
        files.AddRange( System.IO.Directory.GetFiles( folder, "*.png") );
        files.AddRange( System.IO.Directory.GetFiles( folder, "*.bmp") );
        
        string filename;

        foreach ( string file in files ) {
            Console.WriteLine( "Compressione dell'immagine " + file );
            filename = "";
            // Repeats until the generated name does not exist yet, so no existing file is
            // overwritten.
            do {
                filename = System.IO.Path.Combine( folder, Utilities.GenerateFilename( "image", "jpg" ) );
            } while ( System.IO.File.Exists( filename ) );

            try {
                Compressor.Compress( file, filename );
            }
            catch {
                // If compression fails, the original is kept and not counted.
                log += "Impossibile convertire il file " + file + "\n";
                continue;
            }
            
            try {
                System.IO.File.Delete( file );
            }
            catch {
                // If the delete fails, the file is only logged; it is still counted because the
                // compressed copy exists.
                log += "Impossibile eliminare il file " + file + "\n";
            }

            convertedCount++;
        }
        
        // Subfolders are handled after this folder's files, depth first, with the same counters.
        string[] subfolders = System.IO.Directory.GetDirectories( folder );
        foreach ( string subfolder in subfolders ) {
            Compress( subfolder, ref convertedCount, ref log );
        }
    }
    }
}
