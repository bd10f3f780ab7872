/*
 * Tests AddPluginTool, which copies shipped Python and plugin files into a QGIS installation,
 * against fake installations built under a fresh random temp folder (root) for each test. The
 * constructor resets a shared tool folder that holds a copy of AddPluginTool.exe, and Ship puts
 * files under its files subfolder, where both the tool and ClassUtils.InstallApp find what to
 * install. Run executes the tool's entry point in the test domain and returns its exit code and
 * console output, while other tests call ClassUtils directly. Dispose removes root and leaves the
 * tool folder for the next constructor to reset.
 */
using System;
using System.IO;
using Microsoft.Win32;
using QgisAddPlugin;
using Xunit;

public class AddPluginTests : IDisposable
{
    // AddPluginTool runs from one folder, as it is loaded once into the test domain
    static readonly string tool = Path.Combine(Path.GetTempPath(), "AddPluginTool");
    readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public AddPluginTests()
    {
        // The processor Identifier value is written to LocalMachine before every test, so each run
        // finds the same processor description there.
        Registry.LocalMachine.CreateSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0").SetValue("Identifier", "Intel64 Family 6");
        Directory.CreateDirectory("c:"); // MONO_IOMAP puts the log c:\InstallQgis.log here
        // Wiping the tool folder each time keeps files shipped by an earlier test out of the next
        // one; MainReportsWhatIsMissing relies on MyPlugin not being shipped yet when it expects
        // "Filer ikke fundet".
        if (Directory.Exists(tool)) Directory.Delete(tool, true);
        Directory.CreateDirectory(tool);
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AddPluginTool.exe"), Path.Combine(tool, "AddPluginTool.exe"));
    }

    public void Dispose()
    {
        // Every test creates root through Dir, so this recursive delete finds the folder and
        // removes the whole fake installation.
        Directory.Delete(root, true);
    }

    /// <summary>
    /// Joins the parts under root and creates that folder and any missing parents; calling it again
    /// for an existing folder only returns the path, so tests can nest calls freely.
    /// </summary>
    string Dir(params string[] parts)
    {
        string d = Path.Combine(root, Path.Combine(parts));
        Directory.CreateDirectory(d);
        return d;
    }

    /// <summary>
    /// Each shipped file gets "# " plus its name as content, so it is never empty; the folder name
    /// picks what gets installed, such as Python39-win64 for 64-bit Python 3.9.
    /// </summary>
    static void Ship(string folder, string file)
    {
        Directory.CreateDirectory(Path.Combine(tool, "files", folder));
        File.WriteAllText(Path.Combine(tool, "files", folder, file), "# " + file);
    }

    /// <summary>
    /// Console.Out is swapped for a StringWriter so the tool's messages can be asserted on; the
    /// finally block puts the old writer back even when the tool throws, and ExecuteAssembly
    /// returns the tool's exit code.
    /// </summary>
    static int Run(out string output, params string[] args)
    {
        StringWriter sw = new StringWriter();
        TextWriter old = Console.Out;
        Console.SetOut(sw);
        try
        {
            return AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(tool, "AddPluginTool.exe"), args);
        }
        finally
        {
            Console.SetOut(old);
            output = sw.ToString();
        }
    }

    [Fact]
    public void MainInstallsPythonFilesAndPlugin()
    {
        string qgis = Dir("QGIS");
        Dir("QGIS", "apps", "qgis");
        Dir("QGIS", "apps", "Python39");
        Ship("Python39-win64", "site.py");
        Ship("MyPlugin", "__init__.py");
        string output;

        // With apps/qgis and apps/Python39 present and "64" given, the Python39-win64 files land
        // in apps/Python39 and MyPlugin lands under apps/qgis/python/plugins.
        Assert.Equal(0, Run(out output, "MyPlugin", "64", qgis));

        Assert.True(File.Exists(Path.Combine(qgis, "apps", "Python39", "site.py")));
        Assert.True(File.Exists(Path.Combine(qgis, "apps", "qgis", "python", "plugins", "MyPlugin", "__init__.py")));
        Assert.Contains("Installation slut", File.ReadAllText("c:/InstallQgis.log"));
    }

    [Fact]
    public void MainReportsWhatIsMissing()
    {
        string output;
        // With no arguments, the tool prints its usage line and exits with 1.
        Assert.Equal(1, Run(out output));
        Assert.Contains("AddPluginTool <plugin> <bit>", output);

        string qgis = Dir("QGIS");
        Dir("QGIS", "apps", "qgis");
        // apps/Python39 does not exist yet, so QGIS counts as not found.
        Assert.Equal(1, Run(out output, "MyPlugin", "64", qgis));
        Assert.Contains("Ikke fundet QGIS eller forkert python version", output);

        Dir("QGIS", "apps", "Python39");
        Assert.Equal(1, Run(out output, "MyPlugin", "", qgis));
        Assert.Contains("Mangler param: bit", output);

        // Every argument is valid now, but nothing has been shipped yet.
        Assert.Equal(1, Run(out output, "MyPlugin", "64", qgis));
        Assert.Contains("Filer ikke fundet", output);

        Ship("MyPlugin", "__init__.py");
        string installed = Path.Combine(Dir("QGIS", "apps", "qgis", "python", "plugins", "MyPlugin"), "__init__.py");
        File.WriteAllText(installed, "");
        // FileShare.None locks the installed file while the tool runs, so copying over it fails;
        // the tool then exits with 1 and names the file in its output.
        using (new FileStream(installed, FileMode.Open, FileAccess.Read, FileShare.None)) // QGIS holds it open
        {
            Assert.Equal(1, Run(out output, "MyPlugin", "64", qgis));
        }
        Assert.Contains("__init__.py", output);
    }

    [Fact]
    public void PluginWithPythonVersionGoesToQgisLtr()
    {
        string qgis = Dir("QGIS");
        Dir("QGIS", "apps", "qgis-ltr");
        Dir("QGIS", "apps", "Python37");
        Ship("MyPlugin37", "__init__.py");

        // A shipped folder named with the Python version (MyPlugin37) is installed without that
        // suffix, and it goes under qgis-ltr because that is the only qgis folder here.
        ClassUtils.InstallApp(qgis, tool, "MyPlugin", "64");

        Assert.True(File.Exists(Path.Combine(qgis, "apps", "qgis-ltr", "python", "plugins", "MyPlugin", "__init__.py")));
    }

    [Fact]
    public void GetQgisFldrFindsQgisByRegistryAndProgramFiles()
    {
        string qgis = Dir("QGIS 3.28");
        Dir("QGIS 3.28", "apps", "qgis");
        Dir("QGIS 3.28", "apps", "Python39");
        Dir("QGIS 3.28", "Apps");
        RegistryKey software = Registry.LocalMachine.CreateSubKey("SOFTWARE");
        software.CreateSubKey("QGIS 3.28").SetValue("InstallPath", qgis);
        // A key without InstallPath must not stop the search from finding the 3.28 entry.
        software.CreateSubKey("QGIS 3.22"); // uninstalled, without InstallPath
        try
        {
            Assert.Equal(qgis, ClassUtils.GetQgisFldr());
        }
        finally
        {
            software.DeleteSubKey("QGIS 3.28");
            software.DeleteSubKey("QGIS 3.22");
        }

        // Once the registry keys are gone, the folder is found by searching ProgramW6432, which
        // points at root, for a QGIS folder that holds OSGeo4W.ico.
        File.WriteAllText(Path.Combine(qgis, "OSGeo4W.ico"), "");
        string programFiles = Environment.GetEnvironmentVariable("ProgramW6432");
        Environment.SetEnvironmentVariable("ProgramW6432", root);
        try
        {
            Assert.Equal(qgis, ClassUtils.GetQgisFldr());
        }
        finally
        {
            Environment.SetEnvironmentVariable("ProgramW6432", programFiles);
        }
    }

    [Fact]
    public void CopyOrDeleteAndDeleteFilesWorkOnTrees()
    {
        string from = Dir("from", "sub");
        File.WriteAllText(Path.Combine(from, "a.py"), "");
        File.WriteAllText(Path.Combine(root, "from", "b.py"), "");
        string to = Path.Combine(root, "to");
        ClassUtils.CopyOrDelete(Path.Combine(root, "from"), to, 1);
        File.WriteAllText(Path.Combine(to, "own.txt"), "");

        // Mode 1 copied the tree, and mode 0 removes from the target only the files that exist in
        // the source, so own.txt, which is not in the source, survives.
        ClassUtils.CopyOrDelete(Path.Combine(root, "from"), to, 0);

        Assert.False(File.Exists(Path.Combine(to, "b.py")));
        Assert.False(File.Exists(Path.Combine(to, "sub", "a.py")));
        Assert.True(File.Exists(Path.Combine(to, "own.txt")));

        // 2 matches the two files under from, b.py and sub/a.py, and the folder itself is removed
        // as well.
        Assert.Equal(2, ClassUtils.DeleteFiles(Path.Combine(root, "from")));
        Assert.False(Directory.Exists(Path.Combine(root, "from")));
    }
}
