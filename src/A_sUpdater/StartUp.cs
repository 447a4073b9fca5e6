/*
 * The entry point hooks AssemblyResolve before starting the WPF app. When the runtime cannot find
 * a dependency, the handler loads it from a DLL embedded in this executable's manifest resources.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using A_sUpdater.Properties;

namespace A_sUpdater
{
    public class StartUp
    {
        [STAThread]
        public static void Main()
        {
            // This must run before App.Main, because a type that needs an embedded assembly would
            // otherwise fail to load.
            AppDomain.CurrentDomain.AssemblyResolve += InsMan.EmbeddedAssembly.OnResolveAssembly;
            App.Main();
        }
    }
}
