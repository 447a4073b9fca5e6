/*
 * The entry point hooks AssemblyResolve before starting the WPF app. When the runtime cannot find
 * a dependency, the handler loads it from a DLL embedded in this executable's manifest resources.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace InsMan
{
    public class StartUp
    {
        [STAThread]
        public static void Main()
        {
            // This must run before App.Main, because a type that needs an embedded assembly would
            // otherwise fail to load.
            AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;
            App.Main();
        }
        static Assembly OnResolveAssembly(object sender, ResolveEventArgs e)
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
