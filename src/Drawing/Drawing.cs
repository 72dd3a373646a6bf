using System.Drawing;

namespace DRAVEVIO.Robotics.Paint.Drawing
{
    /// <summary>
    /// Drawing helpers.
    /// </summary>
    public static class Drawing
    {
        /// <summary>
        /// Returns the size that the text takes in the font.
        /// </summary>
        public static SizeF MeasureStringEx(Graphics graphics, string text, Font font)
        {
            return graphics.MeasureString(text, font);
        }
    }
}
