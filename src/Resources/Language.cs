using System.Globalization;

namespace DRAVEVIO.Robotics.Paint.Resources
{
    /// <summary>
    /// Language names a UI culture, such as "en" or "de-CH".
    /// </summary>
    public class Language : CultureInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Language(string name)
            : base(name)
        {
        }
    }
}
