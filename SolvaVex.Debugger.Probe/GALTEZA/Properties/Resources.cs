/*
 * Reads the probe's strings from GALTEZA/Properties/Resources.resx, embedded as
 * GALTEZA.Properties.Resources.resources.
 */
using System.Globalization;
using System.Resources;

namespace GALTEZA.Properties
{
    internal static class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            // The manager is built on first read. Two threads reading at once may each build one,
            // and the last assignment wins.
            get { return _resourceManager ?? (_resourceManager = new ResourceManager("GALTEZA.Properties.Resources", typeof(Resources).Assembly)); }
        }

        /// <summary>
        /// Left null, ResourceManager looks the strings up for the current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static string PayloadLabel
        {
            get { return ResourceManager.GetString("PayloadLabel", Culture); }
        }
    }
}
