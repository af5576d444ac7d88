using System;
using System.Drawing;

namespace DataPlotCtrl
{
    /// <summary>
    /// Colour arithmetic in HSB (hue, saturation, brightness), brightness on the 0..255 scale of a
    /// colour component.
    /// </summary>
    public static class HSBColor
    {
        /// <summary>
        /// Adds Shift to the brightness (the largest component), kept within 0..255; hue and
        /// saturation stay, so every component scales by the same factor. Black turns grey.
        /// </summary>
        public static Color ShiftBrighness(Color c, int Shift)
        {
            int max = Math.Max(c.R, Math.Max(c.G, c.B));
            int brightness = Math.Max(0, Math.Min(255, max + Shift));
            if (max == 0)
                return Color.FromArgb(c.A, brightness, brightness, brightness);
            double f = (double)brightness / max;
            return Color.FromArgb(c.A, (int)Math.Round(c.R * f), (int)Math.Round(c.G * f), (int)Math.Round(c.B * f));
        }
    }
}
