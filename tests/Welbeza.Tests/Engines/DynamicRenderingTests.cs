/*
 * Renders a generated 40x20 PNG through DynamicRendering with one crop action, then checks the
 * output's format, size and resolution. The crop leaves 20x10, and the size argument of 10 scales
 * that to 10x5, keeping the 2:1 ratio.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Welbeza.Services.Engines;
using Xunit;

namespace Welbeza.Tests.Engines
{
    public class DynamicRenderingTests
    {
        [Fact]
        public void RenderCropsThenScalesToTheTargetWidthAndWritesTheFormatAndDPI()
        {
            string strSource = Path.Combine(Path.GetTempPath(), "WelbezaRender" + Guid.NewGuid().ToString("N") + ".png");
            string strTarget = Path.ChangeExtension(strSource, ".JPG");
            using (Bitmap objSource = new Bitmap(40, 20))
            using (FileStream objStream = new FileStream(strSource, FileMode.Create))
            {
                objSource.Save(objStream, ImageFormat.Png);
            }
            DynamicRendering objRendering = new DynamicRendering(1, 9, "English", EngineData.Tenant, false);
            // The ARGUMENT reads width x height + x offset + y offset: a 20x10 region at (5, 5)
            // that fits inside the 40x20 source.
            objRendering.ActionListInformation = "<ACTIONLIST><ACTION SEQUENCENUMBER='1' NAME='crop' ARGUMENT='20x10+5+5'/></ACTIONLIST>";

            // Of the two size arguments one is 0 and the other 10. The 10x5 result shows the 10
            // went to the width and the height followed the cropped ratio: 10 * 10 / 20 = 5. The
            // 150 becomes the DPI.
            Assert.Null(objRendering.Render(strSource, strTarget, "JPG", 0, 10, 150));
            using (FileStream objStream = new FileStream(strTarget, FileMode.Open))
            using (Image objResult = Image.FromStream(objStream))
            {
                Assert.Equal(ImageFormat.Jpeg, objResult.RawFormat);
                Assert.Equal(new Size(10, 5), objResult.Size);
                // Resolution is a float and may not come back exactly 150, hence the rounding.
                Assert.Equal(150, (int)Math.Round(objResult.HorizontalResolution));
            }
            File.Delete(strSource);
            File.Delete(strTarget);
        }
    }
}
