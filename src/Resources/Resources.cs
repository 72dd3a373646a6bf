using System.Globalization;

namespace DRAVEVIO.Robotics.Paint.Resources
{
    /// <summary>
    /// The strings of one type in one language.
    /// </summary>
    public class Resources
    {
        private System.Resources.ResourceManager _manager;
        private CultureInfo _culture;

        /// <summary>
        /// Constructor
        /// </summary>
        public Resources(System.Resources.ResourceManager manager, CultureInfo culture)
        {
            _manager = manager;
            _culture = culture;
        }

        /// <summary>
        /// Returns the named string; a string that the language lacks comes from the neutral
        /// resources.
        /// </summary>
        public string GetString(string name)
        {
            return _manager.GetString(name, _culture);
        }
    }
}
