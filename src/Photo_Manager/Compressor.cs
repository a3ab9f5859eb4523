/*
 * Scales an image file down to fit a square size limit from Settings and re-encodes it as JPEG at
 * the quality from Settings. Compress loads the source, works out the target size, draws a resized
 * Bitmap and saves it through the JPEG encoder that GetEncoder finds. Both images are disposed at
 * the end.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Zalvozo.MusicPlayer.PhotoManager.Properties;
using System;

namespace Zalvozo.MusicPlayer.PhotoManager {
    class Compressor {
    public static void Compress( string sourceFilename, string destinationFilename ) {
        Image sourceImage = Image.FromFile( sourceFilename );
        Size size = new Size( sourceImage.Width, sourceImage.Height );
        
        // Scaling only happens when either side exceeds ImageMaximumSize; smaller images keep
        // their own size.
        if ( size.Width > Settings.Default.ImageMaximumSize || size.Height > Settings.Default.ImageMaximumSize ) {
            if ( size.Width > size.Height ) {
                // Height is computed before Width is overwritten because it needs the old Width;
                // with a limit of 500, 1000x600 gives 500*600/1000 = 300, so 500x300, and integer
                // division truncates.
                size.Height = Settings.Default.ImageMaximumSize * size.Height / size.Width;
                size.Width = Settings.Default.ImageMaximumSize;
            } else {
                // Portrait and square images take this branch; 400x800 with a limit of 500 gives
                // 250x500, and 800x800 gives 500x500.
                size.Width = Settings.Default.ImageMaximumSize * size.Width / size.Height;
                size.Height = Settings.Default.ImageMaximumSize;
            }
        }

        Bitmap destinationImage = new Bitmap( sourceImage, size );

        // build an EncoderParameters for the saving process    
        EncoderParameters encParameters = new EncoderParameters( 1 );
           
        // assign the compression Encoder to the EncoderParameters Object    
        EncoderParameter encParameter = new EncoderParameter(
            System.Drawing.Imaging.Encoder.Quality,
            System.Convert.ToInt64( Settings.Default.ImageQuality )
        );
        // The Quality encoder parameter takes an Int64 value, so the int setting is widened before
        // it is passed.
        encParameters.Param[0] = encParameter;

        destinationImage.Save( destinationFilename, GetEncoder( ImageFormat.Jpeg ), encParameters );
        
        destinationImage.Dispose();
        destinationImage = null;
        
        sourceImage.Dispose();
        sourceImage = null;
    }

    /// <summary>
    /// Metodo che restituisce l'encoder tramite cui salvare le immagini
    /// </summary>
    /// <param name="format">Formato dell'immagine</param>
    /// <returns>Restituisce l'oggetto ImageCodecInfo</returns>
    private static ImageCodecInfo GetEncoder( ImageFormat format ) {
        // Scans the installed GDI+ encoders for one whose FormatID equals the format's Guid and
        // returns null if none matches.
        ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

        foreach ( ImageCodecInfo codec in codecs ) {
            if ( codec.FormatID == format.Guid ) {
                return codec;
            }
        }

        return null;
    }
    }
}
