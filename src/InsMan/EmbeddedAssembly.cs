/*
 * Loads a dependency that the runtime cannot find from a DLL embedded in the running program's
 * manifest resources. The entry points of the installer, the update checker and the patch tool hook
 * it to AssemblyResolve.
 */
using System;
using System.Linq;
using System.Reflection;

namespace InsMan
{
    public static class EmbeddedAssembly
    {
        public static Assembly OnResolveAssembly(object sender, ResolveEventArgs e)
        {
            Assembly thisAssembly = Assembly.GetExecutingAssembly();

            AssemblyName assemblyName = new AssemblyName(e.Name);

            var dllName = assemblyName.Name + ".dll";

            // Manifest resource names carry a namespace prefix, so the match is by suffix and the
            // first hit is used.
            var resources = thisAssembly.GetManifestResourceNames().Where(s => s.EndsWith(dllName));
            if (resources.Any())
            {
                var resourceName = resources.First();
                using (var stream = thisAssembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null) return null;
                    var block = new byte[stream.Length];

                    try
                    {
                        stream.Read(block, 0, block.Length);
                        return Assembly.Load(block);
                    }
                    catch (System.IO.IOException)
                    {
                        // Returning null lets the runtime report its usual load failure.
                        return null;
                    }
                    catch (BadImageFormatException)
                    {
                        return null;
                    }
                }
            }
            return null;
        }
    }
}
