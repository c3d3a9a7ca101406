using System.Drawing;
using System.IO;
using System.Reflection;

// The default files that a new configuration starts with, embedded in the library from src/Properties/
namespace SOLNONEX.COT.Shared.Properties
{
    internal class Resources
    {
        // text of the default changeover preparation procedure (RTF)
        internal static string Checklist_4_Changeover_preparation
        {
            get
            {
                using (StreamReader reader = new StreamReader(open("Checklist_4_Changeover_preparation.rtf")))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        // empty bracket photos
        internal static Bitmap Location_254 { get { return new Bitmap(open("Location_254.png")); } }
        internal static Bitmap Location_255 { get { return new Bitmap(open("Location_255.png")); } }
        internal static Bitmap Location_X_Empty { get { return new Bitmap(open("Location_X_Empty.png")); } }

        private static Stream open(string name)
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(Resources).Namespace + "." + name);
        }
    }
}
