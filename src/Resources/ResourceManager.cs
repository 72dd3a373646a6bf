using System;
using System.Globalization;

namespace DRAVEVIO.Robotics.Paint.Resources
{
    /// <summary>
    /// Holds the current language and hands out the strings of a type in that language.
    /// </summary>
    public class ResourceManager
    {
        private static readonly ResourceManager _instance = new ResourceManager();

        private Language _language;

        /// <summary>
        /// Raised when the language is set.
        /// </summary>
        public event Handler<ResourceManager, Language> LanguageChanged;

        private ResourceManager()
        {
            _language = new Language(CultureInfo.CurrentUICulture.Name);
        }

        /// <summary>
        /// The singleton.
        /// </summary>
        public static ResourceManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The current language.
        /// </summary>
        public Language Language
        {
            get
            {
                return _language;
            }
            set
            {
                _language = value;

                if (LanguageChanged != null)
                    LanguageChanged(this, value);
            }
        }

        /// <summary>
        /// Returns the strings of the type in the current language, or null when the type's
        /// assembly holds no resources for it.
        /// </summary>
        public Resources LoadResources(Type type)
        {
            if (type.Assembly.GetManifestResourceInfo(type.FullName + ".resources") == null)
                return null;

            return new Resources(new System.Resources.ResourceManager(type), _language);
        }
    }
}
