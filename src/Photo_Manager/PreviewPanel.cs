/*
 * Scrollable grid of 100x100 thumbnails, each with a checkbox in its corner. Three lists hold the
 * path, picture and checkbox for each preview at the same index, and every add and remove keeps
 * them aligned. Resize works out how many columns and rows fit and the gap between columns.
 * Scrolling shifts every preview by whole rows. SelectedItems returns the paths whose boxes are
 * checked.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System;

namespace Zalvozo.MusicPlayer.PhotoManager
{
    class PreviewPanel : Panel
    {
        private const int PREVIEW_WIDTH = 100;
        private const int PREVIEW_HEIGHT = 100;
        /// <summary>
        /// 105, used as the row pitch and column width, is PREVIEW_WIDTH plus this border.
        /// </summary>
        private const int H_BORDER = 5;
        private const int V_BORDER = 5;

        private List<string> images;
        private List<PictureBox> pictures;
        private List<CheckBox> checks;

        private VScrollBar bar;

        private int imgPerRow;
        private int displayRows;
        private int xSpace;
        /// <summary>
        /// offset is the vertical pixel shift from scrolling, always a multiple of 105.
        /// </summary>
        private int offset;

        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing) {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.bar = new System.Windows.Forms.VScrollBar();
            this.SuspendLayout();
            // 
            // bar
            // 
            this.bar.Name = "previewBar";
            this.bar.SmallChange = 1;
            this.bar.LargeChange = 1;
            this.bar.Maximum = 1;
            this.bar.Minimum = 0;
            this.bar.Visible = false;
            this.bar.Dock = DockStyle.Right;

            this.bar.Scroll += new ScrollEventHandler( bar_Scroll );

            this.Controls.Add( this.bar );
            // 
            // PanelPreview
            // 
            this.Name = "PanelPreview";
            this.Resize += new EventHandler( this.PreviewPanel_Resize );
            this.Size = new System.Drawing.Size( 200, 100 );
            this.ResumeLayout( false );
        }

        private void PreviewPanel_Resize( object sender, EventArgs e ) {
            this.bar.Location = new System.Drawing.Point(this.DisplayRectangle.Width - this.bar.Width - 1, 0);
            this.bar.Size = new System.Drawing.Size( 19, this.DisplayRectangle.Height );

            // Max keeps at least one column; a width of 430 with a 19-pixel bar gives 411/105 = 3
            // columns, and a height of 277 gives 2 visible rows.
            imgPerRow = Math.Max( 1, ( this.Width - this.bar.Width ) / 105 );
            displayRows = this.Height / 105;

            // The gap is spread over imgPerRow - 1 spaces, so with one column xSpace is left
            // unchanged.
            if ( imgPerRow > 1 ) {
                xSpace = ( this.DisplayRectangle.Width - bar.Width - 2 * H_BORDER - imgPerRow * PREVIEW_WIDTH ) / ( imgPerRow - 1 );
            }
        }

        private void bar_Scroll( object sender, ScrollEventArgs e ) {
            // With LargeChange 1, Value runs from 0 to Maximum, one step per hidden row.
            offset = bar.Value * 105;

            for ( int i = 0; i < pictures.Count; i++ ) {
                DrawPreview( i );
            }
        }

        public PreviewPanel() {
            images = new List<string>();
            pictures = new List<PictureBox>();
            checks = new List<CheckBox>();

            this.InitializeComponent();
        }

        public void AddPreview( string filename ) {
            // Any failure, such as an unreadable image, adds nothing; the lists are appended only
            // after the thumbnail succeeds.
            try {
                PictureBox picture = new PictureBox();

                picture.Name = "picture_" + pictures.Count;
                picture.Size = new System.Drawing.Size( PREVIEW_WIDTH, PREVIEW_HEIGHT );
                picture.BackColor = Color.White;
                picture.SizeMode = PictureBoxSizeMode.Zoom;
                picture.Cursor = Cursors.Hand;
                picture.Click += new EventHandler( this.Picture_Click );

                CheckBox check = new CheckBox();

                check.AutoSize = false;
                check.Size = new System.Drawing.Size( 13, 13 );
                check.BackColor = Color.Transparent;

                Image img = Image.FromFile( filename );
                Size size = Size.Empty;
                if ( img.Width > img.Height ) {
                    // Fits the thumbnail inside 100x100 while keeping aspect ratio: 400x200 gives
                    // 100x50, 200x400 gives 50x100, and a square takes the else branch at 100x100.
                    size = new Size( PREVIEW_WIDTH, img.Height * PREVIEW_WIDTH / img.Width );
                } else {
                    size = new Size( PREVIEW_WIDTH * img.Width / img.Height, PREVIEW_HEIGHT );
                }

                picture.Image = img.GetThumbnailImage( size.Width, size.Height, new Image.GetThumbnailImageAbort( this.ThumbnailCallback ), IntPtr.Zero );

                // Disposing the source releases the file that Image.FromFile keeps open; only the
                // thumbnail is kept.
                img.Dispose();
                img = null;

                pictures.Add( picture );
                checks.Add( check );
                images.Add( filename );

                DrawPreview( pictures.Count - 1 );
                AdjustBar();

                this.Controls.Add( picture );
                this.Controls.Add( check );

                // Keeps the checkbox drawn on top of the picture it overlaps.
                check.BringToFront();
            }
            catch { }
        }

        private void DrawPreview( int index ) {
            int x;
            // With 3 columns, index 4 lands in row 1, column 1, at x = 5 + (xSpace + 100) and y =
            // 5 - offset + 105.
            int row = index / imgPerRow;
            x = index % imgPerRow;
            
            pictures[index].Location = new Point( H_BORDER + ( xSpace + PREVIEW_WIDTH ) * x, V_BORDER - offset + ( 105 ) * row );
            checks[index].Location = new Point( pictures[index].Location.X + 3, pictures[index].Location.Y + 3 );
        }

        private void AdjustBar() {
            // Ceiling division gives the row count; 7 previews in 3 columns give 3 rows, so with 2
            // visible rows Maximum becomes 1.
            int rows = ( pictures.Count + imgPerRow - 1 ) / imgPerRow;

            int hiddenRows = rows - this.displayRows;
            if ( hiddenRows > 0 ) {
                bar.Maximum = hiddenRows;
                bar.Visible = true;
            } else {
                // When everything fits, the scroll value is reset to 0 before the bar is hidden.
                bar.Value = 0;
                bar.Visible = false;
            }
        }

        private void Picture_Click( object sender, EventArgs e ) {
            PictureBox picture = (PictureBox) sender;
            int index = pictures.IndexOf( picture );
            
            // Opens the image file through the shell's default handler.
            System.Diagnostics.Process.Start( images[index] );
        }

        public void RemovePreview( string filename ) {
            int index = images.IndexOf( filename );
            RemovePreview( index );
        }

        public void RemovePreview( int index ) {
            // The same index is removed from all three lists, so they stay aligned.
            PictureBox picture = pictures[index];
            this.Controls.Remove( picture );
            pictures.RemoveAt( index );

            CheckBox check = checks[index];
            this.Controls.Remove( check );
            checks.RemoveAt( index );

            images.RemoveAt( index );
        }

        public List<string> SelectedItems {
            get {
                // A new list is built on each read, so callers get a snapshot.
                List<string> items = new List<string>();
                for ( int i = 0; i < images.Count; i++ ) {
                    if ( checks[i].Checked ) {
                        items.Add( images[i] );
                    }
                }

                return items;
            }
        }

        private bool ThumbnailCallback() {
            return true;
        }

        public void LoadFromFolder( string folder ) {
            if ( !Directory.Exists( folder ) ) {
                return;
            }

            string[] filenames = Directory.GetFiles( folder );
            foreach ( string filename in filenames ) {
                LoadFromFilename( filename );
            }
        }

        public void LoadFromFilename( string filename ) {
            List<string> extensions = new List<string>( new string[] { ".BMP", ".JPG", ".JPEG", ".GIF", ".PNG" } );
            // The extension check ignores case because of ToUpper; files with other extensions are
            // skipped silently.
            if ( File.Exists( filename ) && extensions.Contains( Path.GetExtension( filename ).ToUpper() ) ) {
                AddPreview( filename );
            }
        }
    }
}
