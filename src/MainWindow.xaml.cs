/*
 * Collects .vr.jpg paths into a list box, from a file dialog or by drag and drop, and converts
 * each listed file into a new JPEG on request. The list box items are the only shared state: both
 * add handlers skip paths already listed, the convert handler walks them in order, and convert and
 * clear both empty it. Conversion reads a file's VR metadata to get the right eye, composes it
 * with the file's own image, and saves the result at full JPEG quality beside the source.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VrJpeg;

namespace BatchConvertVR2SBS
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".vr.jpg";
            openFileDialog.Filter = "VR Images (.vr.jpg)|*.vr.jpg";
            openFileDialog.Multiselect = true;
            var dialogResult = openFileDialog.ShowDialog();
            if (dialogResult == true)
            {
                foreach (var file in openFileDialog.FileNames)
                {
                    // Contains compares path strings exactly, so the same file given with
                    // different letter casing can be listed twice.
                    if (!FileListBox.Items.Contains(file))
                    {
                        FileListBox.Items.Add(file);
                    }
                }
            }
        }

        private void FileListBox_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void FileListBox_DragDrop(object sender, DragEventArgs e)
        {
            var files = new List<string>();
            // Dropped folders are expanded one level only, because Directory.GetFiles with no
            // search option does not look into subfolders.
            foreach (var file in (string[])e.Data.GetData(DataFormats.FileDrop, false))
            {
                if (Directory.Exists(file))
                {
                    files.AddRange(Directory.GetFiles(file));
                }
                else
                {
                    files.Add(file);
                }
            }
            foreach (var file in files)
            {
                // The extension test runs after folder expansion, so files of other types found
                // inside a dropped folder are filtered out as well.
                if (file.EndsWith(".vr.jpg", StringComparison.OrdinalIgnoreCase) && !FileListBox.Items.Contains(file))
                {
                    FileListBox.Items.Add(file);
                }
            }
        }

        private void ConvertButton_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            foreach (string file in FileListBox.Items)
            {
                // Only a trailing ".vr.jpg" in any casing is replaced; for example
                // C:\a\Shot.VR.JPG becomes C:\a\Shot.sbs.jpg.
                var outputName = Regex.Replace(file, @"\.vr\.jpg$", ".sbs.jpg", RegexOptions.IgnoreCase);
                var gPano = new GPanorama(VrJpegMetadataReader.ReadMetadata(file).ToList());
                var left = new Bitmap(file);
                var right = VrJpegHelper.ExtractRightEye(gPano);

                // A null right eye ends the whole batch at this file, so later files are not
                // processed and the list keeps all its entries instead of being cleared.
                if (right == null) // not a VR file, return
                {
                    left.Dispose();
                    Mouse.OverrideCursor = Cursors.Arrow;
                    return;
                }

                // The source bitmap and right eye are disposed once composed; the composed image
                // stays in use for the save below and is disposed after it.
                Bitmap sbs = VrJpegHelper.ComposeEyes(left, right);
                left.Dispose();
                right.Dispose();

                // Quality 100 is the highest JPEG setting, and it is passed as a long because the
                // quality parameter takes a 64-bit value.
                System.Drawing.Imaging.Encoder qualityEncoder = System.Drawing.Imaging.Encoder.Quality;
                EncoderParameters eps = new EncoderParameters(1);
                eps.Param[0] = new EncoderParameter(qualityEncoder, 100L);
                System.Drawing.Imaging.ImageCodecInfo jpegEncoder = GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg);
                sbs.Save(outputName, jpegEncoder, eps);
                eps.Dispose();
                sbs.Dispose();
            }
            // This point is reached only when every listed file produced a right eye; clearing the
            // list then stops the same files from being converted again.
            Mouse.OverrideCursor = Cursors.Arrow;
            FileListBox.Items.Clear();
        }

        private System.Drawing.Imaging.ImageCodecInfo GetEncoder(System.Drawing.Imaging.ImageFormat format)
        {
            // Codecs are matched by comparing FormatID with the format's Guid, and null is
            // returned when none matches.
            System.Drawing.Imaging.ImageCodecInfo[] codecs = System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders();
            foreach(System.Drawing.Imaging.ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            FileListBox.Items.Clear();
        }
    }
}
