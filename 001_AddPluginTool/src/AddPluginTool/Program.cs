/*
 * Command-line entry point that installs a plugin by passing the arguments and this executable's
 * own folder to QgisAddPlugin.ClassUtils.InstallApp, returning 0 on success and 1 when no
 * arguments are given or installation throws.
 */
using System;
using System.IO;
using System.Reflection;

namespace AddPluginTool
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Brug: AddPluginTool <plugin> <bit> [QGIS folder]");
                return 1;
            }
            try
            {
                // The optional third argument is passed first and the plugin name third; missing
                // optional arguments become empty strings.
                QgisAddPlugin.ClassUtils.InstallApp(
                    args.Length > 2 ? args[2] : ""
                    , Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
                    , args[0]
                    , args.Length > 1 ? args[1] : ""
                    );
            }
            catch (Exception error)
            {
                Console.WriteLine(error.Message);
                return 1;
            }
            return 0;
        }
    }
}
