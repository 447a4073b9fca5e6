/*
 * Writes an embedded resource of this executable to a file, creating the target folder first and
 * replacing any existing file.
 */
using System.IO;
using System.Reflection;
using System;

namespace A_sUpdater
{
    public static class ResourceExtractor
    {
        public static void ExtractResourceToFile(string resourceName, string filename)
        {
            var lastWriteTime = File.GetLastWriteTime(resourceName);
            var strDir = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(strDir) && !Directory.Exists(strDir))
                Directory.CreateDirectory(strDir);

            // resourceName must be the full manifest name. FileMode.Create truncates any file
            // already at filename, so a missing resource fails before the file is opened.
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (s == null)
                    throw new FileNotFoundException($"{resourceName}が見つかりません", resourceName);
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    Byte[] b = new Byte[s.Length];
                    s.Read(b, 0, b.Length);
                    fs.Write(b, 0, b.Length);
                }
            }
        }
    }
}
