using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Welbeza.Services.MediaProcessor.ALMediaProcessor
{
    /// <summary>
    /// Bitmap work of the media processor that the artwork engine calls in process (System.Drawing).
    /// </summary>
    public class ALBitmapProcessor
    {
        /// <summary>
        /// Writes SourcePath scaled to Width x Height (within that box when KeepAspectRatio) to TargetPath, which may
        /// be the source itself, in TargetFormat; ActualWidth and ActualHeight give the size written.
        /// </summary>
        public static void GenerateThumbnail(string SourcePath, string TargetPath, int Width, int Height, bool KeepAspectRatio,
                                             ImageFormat TargetFormat, out int ActualWidth, out int ActualHeight)
        {
            using (MemoryStream objStream = new MemoryStream(File.ReadAllBytes(SourcePath)))
            using (Image objSource = Image.FromStream(objStream))
            {
                ActualWidth = Width;
                ActualHeight = Height;
                if (KeepAspectRatio)
                {
                    double dScale = Math.Min((double)Width / objSource.Width, (double)Height / objSource.Height);
                    ActualWidth = Math.Max(1, (int)Math.Round(objSource.Width * dScale));
                    ActualHeight = Math.Max(1, (int)Math.Round(objSource.Height * dScale));
                }
                using (Bitmap objThumbnail = new Bitmap(ActualWidth, ActualHeight))
                {
                    using (Graphics objGraphics = Graphics.FromImage(objThumbnail))
                    {
                        objGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        objGraphics.DrawImage(objSource, 0, 0, ActualWidth, ActualHeight);
                    }
                    objThumbnail.Save(TargetPath, TargetFormat);
                }
            }
        }
    }
}
