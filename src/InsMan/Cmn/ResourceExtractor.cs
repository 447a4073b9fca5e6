/*
 * Copies an embedded resource of this assembly to a file. The write is skipped when the file
 * already exists, so an existing copy is never overwritten.
 */
using System.IO;

namespace InsMan.Cmn
{
    public static class ResourceExtractor
    {
        public static void ExtractResourceToFile(string resourceName, string filename)
        {
            if (!System.IO.File.Exists(filename))
                using (Stream s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                using (BinaryReader r = new BinaryReader(s))
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                using (BinaryWriter w = new BinaryWriter(fs))
                    w.Write(r.ReadBytes((int)s.Length));
        }
    }
}
