using System;

namespace DRAVEVIO.Robotics.Paint.Controls.IO.FileServices
{
    using System.Drawing;

    /// <summary>
    /// Filter class.
    /// </summary>
    public class Filter
    {
        /// <summary>
        /// Extension is compared as a plain suffix of the file name. The Browser removes one extra
        /// character before it when showing a name.
        /// </summary>
        private string _extension;

        private Bitmap _icon;

        /// <summary>
        /// Constructor
        /// </summary>
        public Filter(string extension, Bitmap icon)
        {
            _extension = extension;
            _icon = icon;
        }

        /// <summary>
        /// Property
        /// </summary>
        public string Extension
        {
            set { _extension = value; }
            get { return _extension; }
        }

        /// <summary>
        /// Property
        /// </summary>
        public Bitmap Icon
        {
            set { _icon = value; }
            get { return _icon; }
        }

        /// <summary>
        /// Returns true if the incoming filename matches the filtered extension.
        /// </summary>
        /// <param name="fileName">File name to check for filtered extension</param>
        /// <returns>True is filtered extension is contained in the incomming file name</returns>
        public bool IsPartOf(string fileName)
        {
            // Case-insensitive suffix test, so "photo.PNG" matches "png".
            return fileName.EndsWith(_extension, StringComparison.OrdinalIgnoreCase);
        }
    }
}
