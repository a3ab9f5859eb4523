// Stand-in for Google Images and Last.fm, which no machine here reaches: a small HTTP server on
// 127.0.0.1 that answers, from a folder of images, the search pages GoogleFinder and LastfmFinder read
// and the image URLs they list. Photo Manager reaches it through the http_proxy variable, so its URLs
// stay as they are. Uso: mono ImageSites.exe <porta> <cartella>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Zalvozo.MusicPlayer.PhotoManager.Stubs {
    public static class ImageSites {
        private const int GOOGLE_PAGE = 21;
        private const int LASTFM_PAGE = 10;

        private static string folder;

        // Le richieste ricevute: quando non crescono piu' la ricerca e' finita
        public static int Requests;

        public static void Main( string[] args ) {
            folder = args[1];
            TcpListener listener = new TcpListener( IPAddress.Loopback, int.Parse( args[0] ) );
            listener.Start();
            Console.WriteLine( "Google Images e Last.fm su 127.0.0.1:" + args[0] + " dalla cartella " + folder );
            while ( true ) {
                TcpClient client = listener.AcceptTcpClient();
                new Thread( () => Serve( client ) ) { IsBackground = true }.Start();
            }
        }

        private static void Serve( TcpClient client ) {
            // Una connessione chiusa prima della risposta (un download annullato) resta senza risposta
            try {
                ServeRequest( client );
            }
            catch ( Exception ) { }
        }

        private static void ServeRequest( TcpClient client ) {
            using ( client ) {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader( stream );
                string[] request = reader.ReadLine().Split( ' ' );
                Interlocked.Increment( ref Requests );
                string line, host = "";
                while ( !string.IsNullOrEmpty( line = reader.ReadLine() ) ) {
                    if ( line.StartsWith( "Host:", StringComparison.OrdinalIgnoreCase ) ) {
                        host = line.Substring( 5 ).Trim();
                    }
                }

                // Tramite proxy la richiesta porta l'URL completo
                byte[] body = Answer( new Uri( request[1].StartsWith( "/" ) ? "http://" + host + request[1] : request[1] ) );
                byte[] head = Encoding.ASCII.GetBytes( ( body != null ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found" ) + "\r\nContent-Length: " + ( body != null ? body.Length : 0 ) + "\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n" );
                stream.Write( head, 0, head.Length );
                if ( body != null ) {
                    stream.Write( body, 0, body.Length );
                }
            }
        }

        private static byte[] Answer( Uri url ) {
            string[] path = url.AbsolutePath.Split( '/' );
            string[] images = Directory.GetFiles( folder ).Where( f => new[] { ".bmp", ".jpg", ".jpeg", ".gif", ".png" }.Contains( Path.GetExtension( f ).ToLowerInvariant() ) ).OrderBy( f => f, StringComparer.Ordinal ).ToArray();
            StringBuilder html = new StringBuilder( "<html><body>" );

            if ( url.Host == "images.google.it" && url.AbsolutePath == "/images" ) {
                // Risultati come li legge GoogleFinder: l'URL e' il quarto elemento, con un solo array interno
                string[] found = Matching( images, Parameter( url, "q" ) ).Skip( int.Parse( Parameter( url, "start" ) ) ).Take( GOOGLE_PAGE ).ToArray();
                html.Append( "<script>dyn.setResults([" );
                html.Append( string.Join( ",", found.Select( f => "[\"" + Array.IndexOf( images, f ) + "\",\"\",\"\",\"http://images.google.it/img/" + Uri.EscapeDataString( Path.GetFileName( f ) ) + "\",[\"\"]]" ) ) );
                html.Append( "]);</script>" );
            } else if ( url.Host == "www.lastfm.it" && path.Length == 4 && path[1] == "music" && path[3] == "+images" ) {
                // Oltre l'ultima pagina Last.fm risponde di nuovo con l'ultima
                string[] found = Matching( images, Uri.UnescapeDataString( path[2].Replace( '+', ' ' ) ) ).ToArray();
                int pages = Math.Max( 1, ( found.Length + LASTFM_PAGE - 1 ) / LASTFM_PAGE );
                int page = Math.Min( int.Parse( Parameter( url, "page" ) ), pages );
                foreach ( string f in found.Skip( ( page - 1 ) * LASTFM_PAGE ).Take( LASTFM_PAGE ) ) {
                    html.Append( "<a href=\"/music/" + path[2] + "/+images/" + Array.IndexOf( images, f ) + "\" class=\"pic\"></a>" );
                }
            } else if ( url.AbsolutePath.StartsWith( "/img/" ) ) {
                string file = Path.Combine( folder, Uri.UnescapeDataString( path[2] ) );
                return images.Contains( file ) ? File.ReadAllBytes( file ) : null;
            } else if ( url.Host == "userserve-ak.last.fm" && url.AbsolutePath.StartsWith( "/serve/_/" ) ) {
                int id;
                return int.TryParse( Path.GetFileNameWithoutExtension( path[3] ), out id ) && id < images.Length ? File.ReadAllBytes( images[id] ) : null;
            } else {
                return null;
            }

            return Encoding.UTF8.GetBytes( html.Append( "</body></html>" ).ToString() );
        }

        // Le immagini il cui nome contiene tutte le parole della ricerca
        private static string[] Matching( string[] images, string query ) {
            string[] words = query.ToLowerInvariant().Split( new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
            return images.Where( f => words.All( w => Path.GetFileName( f ).ToLowerInvariant().Contains( w ) ) ).ToArray();
        }

        private static string Parameter( Uri url, string name ) {
            foreach ( string pair in url.Query.TrimStart( '?' ).Split( '&' ) ) {
                if ( pair.StartsWith( name + "=" ) ) {
                    return Uri.UnescapeDataString( pair.Substring( name.Length + 1 ).Replace( '+', ' ' ) );
                }
            }
            return "";
        }
    }
}
