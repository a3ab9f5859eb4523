/*
 * Window for managing an artist's or album's images across two tabs. The first tab previews images
 * already stored in the target folder and deletes the ones the user selects. The first time the
 * download tab is selected, the form creates a temporary folder, a Downloader and the finders.
 * Each downloaded file is added as a preview, and the selected files are compressed into the
 * target folder. Closing the window stops the finders, removes the temporary folder and ends the
 * process.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Zalvozo.MusicPlayer.PhotoManager.Properties;
using System;
using Microsoft.Win32;

namespace Zalvozo.MusicPlayer.PhotoManager {
    public class FormPhoto : Form {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.TabControl tabControlPhoto;
    private System.Windows.Forms.TabPage tabPageLocal;
    private System.Windows.Forms.TabPage tabPageDownload;
    private System.Windows.Forms.Button buttonDelete;
    private PreviewPanel previewPanelArchiviate;
    private System.Windows.Forms.Button buttonCopy;
    private PreviewPanel previewPanelDownload;
    private System.Windows.Forms.Button buttonStop;
    private System.Windows.Forms.CheckBox checkLastfm;
    private System.Windows.Forms.CheckBox checkGoogle;

    private string artist;
    private string album;
    private string folder;
    private string query;
    /// <summary>
    /// Empty in artist-only mode, so copied files keep their own names; in album mode, every copy
    /// is written to this one name.
    /// </summary>
    private string preferredFilename;
    /// <summary>
    /// Stays empty until the download tab is first opened, and so also marks whether the search has
    /// been set up.
    /// </summary>
    private string tempFolder;

    protected override void Dispose( bool disposing ) {
        if ( disposing && ( components != null ) ) {
            components.Dispose();
        }
        base.Dispose( disposing );
    }

    private List<Finder> finders;
    private Downloader downloader;

    private void InitializeComponent() {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( FormPhoto ) );
        this.tabControlPhoto = new System.Windows.Forms.TabControl();
        this.tabPageLocal = new System.Windows.Forms.TabPage();
        this.buttonDelete = new System.Windows.Forms.Button();
        this.previewPanelArchiviate = new Zalvozo.MusicPlayer.PhotoManager.PreviewPanel();
        this.tabPageDownload = new System.Windows.Forms.TabPage();
        this.checkLastfm = new System.Windows.Forms.CheckBox();
        this.checkGoogle = new System.Windows.Forms.CheckBox();
        this.buttonStop = new System.Windows.Forms.Button();
        this.buttonCopy = new System.Windows.Forms.Button();
        this.previewPanelDownload = new Zalvozo.MusicPlayer.PhotoManager.PreviewPanel();
        this.tabControlPhoto.SuspendLayout();
        this.tabPageLocal.SuspendLayout();
        this.tabPageDownload.SuspendLayout();
        this.SuspendLayout();
        // 
        // tabControlPhoto
        // 
        this.tabControlPhoto.Controls.Add( this.tabPageLocal );
        this.tabControlPhoto.Controls.Add( this.tabPageDownload );
        this.tabControlPhoto.Location = new System.Drawing.Point( 6, 6 );
        this.tabControlPhoto.Multiline = true;
        this.tabControlPhoto.Name = "tabControlPhoto";
        this.tabControlPhoto.SelectedIndex = 0;
        this.tabControlPhoto.Size = new System.Drawing.Size( 450, 349 );
        this.tabControlPhoto.TabIndex = 0;
        this.tabControlPhoto.Selecting += new System.Windows.Forms.TabControlCancelEventHandler( this.tabControlPhoto_Selecting );
        // 
        // tabPageLocal
        // 
        this.tabPageLocal.Controls.Add( this.buttonDelete );
        this.tabPageLocal.Controls.Add( this.previewPanelArchiviate );
        this.tabPageLocal.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( ( byte )( 0 ) ) );
        this.tabPageLocal.ForeColor = System.Drawing.Color.Black;
        this.tabPageLocal.Location = new System.Drawing.Point( 4, 22 );
        this.tabPageLocal.Name = "tabPageLocal";
        this.tabPageLocal.Padding = new System.Windows.Forms.Padding( 3 );
        this.tabPageLocal.Size = new System.Drawing.Size( 442, 323 );
        this.tabPageLocal.TabIndex = 0;
        this.tabPageLocal.Text = "Archiviate";
        this.tabPageLocal.UseVisualStyleBackColor = true;
        // 
        // buttonDelete
        // 
        this.buttonDelete.Image = Resources.cancel;
        this.buttonDelete.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.buttonDelete.Location = new System.Drawing.Point( 307, 289 );
        this.buttonDelete.Name = "buttonDelete";
        this.buttonDelete.Size = new System.Drawing.Size( 129, 28 );
        this.buttonDelete.TabIndex = 1;
        this.buttonDelete.Text = "Elimina selezionate";
        this.buttonDelete.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        this.buttonDelete.UseVisualStyleBackColor = true;
        this.buttonDelete.Click += new System.EventHandler( this.buttonDelete_Click );
        // 
        // previewPanelArchiviate
        // 
        this.previewPanelArchiviate.BackColor = System.Drawing.Color.FromArgb( ( ( int )( ( ( byte )( 40 ) ) ) ), ( ( int )( ( ( byte )( 40 ) ) ) ), ( ( int )( ( ( byte )( 40 ) ) ) ) );
        this.previewPanelArchiviate.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
        this.previewPanelArchiviate.Location = new System.Drawing.Point( 6, 6 );
        this.previewPanelArchiviate.Name = "previewPanelArchiviate";
        this.previewPanelArchiviate.Size = new System.Drawing.Size( 430, 277 );
        this.previewPanelArchiviate.TabIndex = 0;
        // 
        // tabPageDownload
        // 
        this.tabPageDownload.Controls.Add( this.checkLastfm );
        this.tabPageDownload.Controls.Add( this.checkGoogle );
        this.tabPageDownload.Controls.Add( this.buttonStop );
        this.tabPageDownload.Controls.Add( this.buttonCopy );
        this.tabPageDownload.Controls.Add( this.previewPanelDownload );
        this.tabPageDownload.Location = new System.Drawing.Point( 4, 22 );
        this.tabPageDownload.Name = "tabPageDownload";
        this.tabPageDownload.Padding = new System.Windows.Forms.Padding( 3 );
        this.tabPageDownload.Size = new System.Drawing.Size( 442, 323 );
        this.tabPageDownload.TabIndex = 1;
        this.tabPageDownload.Text = "Download";
        this.tabPageDownload.UseVisualStyleBackColor = true;
        // 
        // checkLastfm
        // 
        this.checkLastfm.AutoSize = true;
        this.checkLastfm.Checked = true;
        this.checkLastfm.CheckState = System.Windows.Forms.CheckState.Checked;
        this.checkLastfm.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ( ( byte )( 0 ) ) );
        this.checkLastfm.ForeColor = System.Drawing.SystemColors.ActiveCaption;
        this.checkLastfm.Location = new System.Drawing.Point( 72, 296 );
        this.checkLastfm.Name = "checkLastfm";
        this.checkLastfm.Size = new System.Drawing.Size( 60, 17 );
        this.checkLastfm.TabIndex = 6;
        this.checkLastfm.Text = "LastFM";
        this.checkLastfm.UseVisualStyleBackColor = true;
        this.checkLastfm.CheckedChanged += new System.EventHandler( this.checkLastfm_CheckedChanged );
        // 
        // checkGoogle
        // 
        this.checkGoogle.AutoSize = true;
        this.checkGoogle.Checked = true;
        this.checkGoogle.CheckState = System.Windows.Forms.CheckState.Checked;
        this.checkGoogle.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ( ( byte )( 0 ) ) );
        this.checkGoogle.ForeColor = System.Drawing.SystemColors.ActiveCaption;
        this.checkGoogle.Location = new System.Drawing.Point( 8, 296 );
        this.checkGoogle.Name = "checkGoogle";
        this.checkGoogle.Size = new System.Drawing.Size( 59, 17 );
        this.checkGoogle.TabIndex = 5;
        this.checkGoogle.Text = "Google";
        this.checkGoogle.UseVisualStyleBackColor = true;
        this.checkGoogle.CheckedChanged += new System.EventHandler( this.checkGoogle_CheckedChanged );
        // 
        // buttonStop
        // 
        this.buttonStop.Image = Resources.no;
        this.buttonStop.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.buttonStop.Location = new System.Drawing.Point( 196, 289 );
        this.buttonStop.Name = "buttonStop";
        this.buttonStop.Size = new System.Drawing.Size( 105, 28 );
        this.buttonStop.TabIndex = 4;
        this.buttonStop.Text = "Arresta ricerca";
        this.buttonStop.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        this.buttonStop.UseVisualStyleBackColor = true;
        this.buttonStop.Click += new System.EventHandler( this.buttonStop_Click );
        // 
        // buttonCopy
        // 
        this.buttonCopy.Image = Resources.kthememgr;
        this.buttonCopy.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.buttonCopy.Location = new System.Drawing.Point( 307, 289 );
        this.buttonCopy.Name = "buttonCopy";
        this.buttonCopy.Size = new System.Drawing.Size( 129, 28 );
        this.buttonCopy.TabIndex = 3;
        this.buttonCopy.Text = "Scarica selezionate";
        this.buttonCopy.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        this.buttonCopy.UseVisualStyleBackColor = true;
        this.buttonCopy.Click += new System.EventHandler( this.buttonCopy_Click );
        // 
        // previewPanelDownload
        // 
        this.previewPanelDownload.BackColor = System.Drawing.Color.FromArgb( ( ( int )( ( ( byte )( 40 ) ) ) ), ( ( int )( ( ( byte )( 40 ) ) ) ), ( ( int )( ( ( byte )( 40 ) ) ) ) );
        this.previewPanelDownload.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
        this.previewPanelDownload.Location = new System.Drawing.Point( 6, 6 );
        this.previewPanelDownload.Name = "previewPanelDownload";
        this.previewPanelDownload.Size = new System.Drawing.Size( 430, 277 );
        this.previewPanelDownload.TabIndex = 2;
        // 
        // FormPhoto
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size( 462, 361 );
        this.Controls.Add( this.tabControlPhoto );
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        this.Icon = ( ( System.Drawing.Icon )( resources.GetObject( "$this.Icon" ) ) );
        this.Name = "FormPhoto";
        this.Text = "FormPhoto";
        this.FormClosed += new System.Windows.Forms.FormClosedEventHandler( this.FormPhoto_FormClosed );
        this.tabControlPhoto.ResumeLayout( false );
        this.tabPageLocal.ResumeLayout( false );
        this.tabPageDownload.ResumeLayout( false );
        this.tabPageDownload.PerformLayout();
        this.ResumeLayout( false );

    }
    public FormPhoto(string artist, string folder) {
        this.artist = artist;
        this.folder = folder;
        query = artist;
        preferredFilename = "";

        InitializeComponent();
        this.Text = artist + " - Photo Manager";

        // In artist-only mode, every image in the folder is previewed.
        previewPanelArchiviate.LoadFromFolder( folder );

        tempFolder = "";
    }

    public FormPhoto(string artist, string album, string folder) {
        this.artist = artist;
        this.album = album;
        this.folder = folder;
        query = album + " " + artist;
        preferredFilename = artist + " - " + album + ".jpg";
        // Invalid filename characters become '_'; for example, artist "AC/DC" and album "Live"
        // give "AC_DC - Live.jpg".
        foreach ( char c in Path.GetInvalidFileNameChars() ) {
            preferredFilename = preferredFilename.Replace( c, '_' );
        }

        InitializeComponent();
        this.Text = album + " - Photo Manager";

        // Only the one file named after the album is previewed.
        previewPanelArchiviate.LoadFromFilename( Path.Combine( folder, preferredFilename ) );

        tempFolder = "";
    }
    
    private void tabControlPhoto_Selecting( object sender, TabControlCancelEventArgs e ) {
        // Setup runs once, on the first selection of the download tab, because tempFolder is
        // non-empty afterwards.
        if ( e.TabPageIndex == 1 && tempFolder == "" ) {
            // Gestione cartelle temporanee
            string root = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), "Zenvetra Music Player", "Search" );
            if ( !Directory.Exists( root ) ) {
                Directory.CreateDirectory( root );
            }

            // Eliminazione vecchie cartelle temporanee
            string[] oldTempFolders = Directory.GetDirectories( root );
            // Inside this loop, folder is the local loop variable and hides the field.
            // Directory.Delete without the recursive flag removes only empty directories, and
            // those it cannot remove are skipped by the empty catch.
            foreach ( string folder in oldTempFolders ) {
                try {
                    Directory.Delete( folder );
                }
                catch { }
            }

            // Creazione nuova cartella temporanea
            do {
                // New names are generated until one is found that does not exist yet.
                tempFolder = Path.Combine( root, Utilities.GenerateFoldername( "search" ) );
            } while ( Directory.Exists( tempFolder ) );
            Directory.CreateDirectory( tempFolder );
            
            downloader = new Downloader( tempFolder, "image" );
            downloader.NewFileDownloaded += new NewFileDownloaded( downloader_NewFileDownloaded );
            
            // Ricerca immagini
            if ( finders != null ) {
                foreach ( Finder finder in finders ) {
                    finder.Stop();
                }
                finders = null;
            }
            finders = new List<Finder>();

            // LastfmFinder is added only when no album was given, so album mode runs a single
            // GoogleFinder.
            if ( album == null || album.Length == 0 ) {
                finders.Add( new LastfmFinder( query, downloader ) );
            }
            finders.Add( new GoogleFinder( query, downloader ) );

            foreach ( Finder finder in finders ) {
                finder.Start();
            }
        }
    }

    private void downloader_NewFileDownloaded( object sender, string filename ) {
        // The event can be raised off the UI thread, so the same handler is re-dispatched through
        // Invoke before the panel is touched.
        if ( this.InvokeRequired ) {
            NewFileDownloaded del = new NewFileDownloaded( downloader_NewFileDownloaded );
            this.Invoke( del, sender, filename );
        } else {
            previewPanelDownload.AddPreview( filename );
        }
    }

    private void FormPhoto_FormClosed( object sender, FormClosedEventArgs e ) {
        if ( finders != null ) {
            foreach ( Finder finder in finders ) {
                finder.Stop();
            }
        }

        try {
            if ( tempFolder != "" ) {
                // Recursive delete removes the downloaded files with the folder, and any failure
                // is ignored.
                Directory.Delete( tempFolder, true );
            }
        }
        catch { }

        // Ends the whole process, not just this window.
        Environment.Exit( 0 );
    }

    private void buttonStop_Click( object sender, System.EventArgs e ) {
        if ( finders != null ) {
            foreach ( Finder finder in finders ) {
                finder.Stop();
            }
        }
    }

    private void buttonCopy_Click( object sender, System.EventArgs e ) {
        if ( previewPanelDownload.SelectedItems.Count <= 0 ) {
            return;
        }

        string filename;
        foreach ( string file in previewPanelDownload.SelectedItems ) {
            // In album mode, every selected file targets the same preferredFilename path.
            filename = Path.Combine( folder, preferredFilename != "" ? preferredFilename : Path.GetFileName( file ) );

            // Creazione cartella in caso non esistesse
            if ( !Directory.Exists( folder ) ) {
                Directory.CreateDirectory( folder );
            }

            Compressor.Compress( file, filename );
        }

        MessageBox.Show( previewPanelDownload.SelectedItems.Count.ToString() + " immagini archiviate con successo!", "Gestione immagini", MessageBoxButtons.OK, MessageBoxIcon.Information );
    }

    private void buttonDelete_Click( object sender, System.EventArgs e ) {
        if ( previewPanelArchiviate.SelectedItems.Count <= 0 ) {
            return;
        }

        if ( MessageBox.Show( "Eliminare le " + previewPanelArchiviate.SelectedItems.Count.ToString() + " immagini selezionate?", "Gestione immagini", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes ) {
            foreach ( string file in previewPanelArchiviate.SelectedItems ) {
                // Each file is deleted from disk before its preview is removed, keeping the panel
                // in step with the folder.
                File.Delete( file );
                previewPanelArchiviate.RemovePreview( file );
            }
        }
    }

    private void checkGoogle_CheckedChanged( object sender, EventArgs e ) {
        foreach ( Finder finder in finders ) {
            // The exact type is compared, so unchecking stops only GoogleFinder instances;
            // checking the box again restarts nothing.
            if ( finder.GetType() == typeof( GoogleFinder ) && !checkGoogle.Checked ) {
                finder.Stop();
            }
        }
    }

    private void checkLastfm_CheckedChanged( object sender, EventArgs e ) {
        foreach ( Finder finder in finders ) {
            if ( finder.GetType() == typeof( LastfmFinder ) && !checkLastfm.Checked ) {
                finder.Stop();
            }
        }
    }
    }
}
