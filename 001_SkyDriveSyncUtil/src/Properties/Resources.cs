using System.Drawing;
using System.IO;

namespace SkyDriveSyncUtil.Properties
{
    /// <summary>
    /// The sign-in window's icons, read from the .ico files embedded in this assembly.
    /// </summary>
    internal class Resources
    {
        internal static Icon NewWordList
        {
            get { return LoadIcon("NewWordList.ico"); }
        }

        internal static Icon FlashCards
        {
            get { return LoadIcon("FlashCards.ico"); }
        }

        private static Icon LoadIcon(string name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("SkyDriveSyncUtil.Resources." + name))
            {
                return new Icon(stream);
            }
        }
    }
}
