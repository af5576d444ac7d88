/*
 * Checks LayoutView drawing by rendering the control into a bitmap and counting pixels of exact
 * colours. A solid olive photo is written to a temporary file, and the olive and gray counts are
 * compared with the photo set, after it is removed, and after the layout is cut to one row.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using HippoDataNetDll;
using LayoutViewCtrl;
using LTPPropNetDll;
using Xunit;

namespace LTPAnalyzer.Tests
{
    public class LayoutViewCtrlTests
    {
        /// <summary>
        /// Only exact ARGB matches count, so edge pixels blended to another shade are left out.
        /// </summary>
        private static int CountPixels(LayoutView view, Color color)
        {
            int count = 0;
            using (Bitmap shot = new Bitmap(view.Width, view.Height))
            {
                view.DrawToBitmap(shot, new Rectangle(0, 0, view.Width, view.Height));
                for (int x = 0; x < shot.Width; x++)
                    for (int y = 0; y < shot.Height; y++)
                        if (shot.GetPixel(x, y).ToArgb() == color.ToArgb())
                            count++;
            }
            return count;
        }

        /// <summary>The layout is drawn over the photo; without it the reference electrode is filled.</summary>
        [Fact]
        public void LayoutOverAPhoto_SetImageAndRemoveImage()
        {
            CMeaLayoutNet meaLayout = new CMeaLayoutNet();
            meaLayout.ReadAvailableLayouts(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CommonData"));
            // SelectMeaLayout must return 0 for the first Amp16 layout before GetSelectedMeaLayout
            // is read.
            Assert.Equal(0, meaLayout.SelectMeaLayout(meaLayout.GetAvailableMeaLayouts("Amp16")[0]));
            LayoutNet[] layout = meaLayout.GetSelectedMeaLayout();

            // A GUID in the name keeps concurrent runs from sharing one file.
            string photo = Path.Combine(Path.GetTempPath(), "LayoutViewTest" + Guid.NewGuid().ToString("N") + ".png");
            using (Bitmap bmp = new Bitmap(400, 400))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                    g.Clear(Color.Olive);
                bmp.Save(photo);
            }
            try
            {
                // The square layout takes the left 200 x 200 pixels, and the photo only them.
                LayoutView view = new LayoutView { Size = new Size(300, 200) };
                view.SetColor(Color.Gray, Color.Red, Color.Blue);
                view.SetLayout(layout);
                // One default selection state per electrode, so the array length matches the
                // layout.
                view.SetStimSelection(new CPropChannelsNet.enSelStates[layout.Length]);
                view.SetImage(photo, meaLayout.GetMeaLayoutIndex(11), meaLayout.GetMeaLayoutIndex(44), 60, 60, 340, 340);
                // Olive must cover 20000 to 40000 pixels, half to all of the 200 x 200 area,
                // leaving room for electrodes drawn on top.
                Assert.InRange(CountPixels(view, Color.Olive), 200 * 200 / 2, 200 * 200);
                Assert.Equal(0, CountPixels(view, Color.Gray));

                view.RemoveImage();
                Assert.Equal(0, CountPixels(view, Color.Olive));
                Assert.True(CountPixels(view, Color.Gray) > 0);

                // A single row of electrodes is drawn too.
                view.SetLayout(layout.Where(l => l.y == layout[0].y).ToArray());
                Assert.True(CountPixels(view, Color.Gray) > 0);
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary photo never stays behind.
                File.Delete(photo);
            }
        }
    }
}
