/*
 * Checks how the browser catalogue becomes tasks and how installed programs are found in the
 * registry. The constructor points XDG_CONFIG_HOME and XDG_DATA_HOME into a fresh folder, so
 * %APPDATA% paths such as Firefox's profiles.ini resolve under root/config. Registry entries a
 * test writes are deleted in finally blocks, because Registry.LocalMachine outlives each test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using FunctionCore;
using FunctionCore.StringResources;
using Microsoft.Win32;
using Xunit;

public class CatalogueTests
{
    private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

    private readonly string root = Temp.Folder();

    public CatalogueTests()
    {
        Temp.English();
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
    }

    /// <summary>
    /// Creates an Uninstall subkey with the four values the lookups read; the caller must delete
    /// it.
    /// </summary>
    private static RegistryKey UninstallEntry(string key, string displayName, string publisher, string version, string icon)
    {
        RegistryKey entry = Registry.LocalMachine.CreateSubKey(Uninstall + key);
        entry.SetValue("DisplayName", displayName);
        entry.SetValue("Publisher", publisher);
        entry.SetValue("DisplayVersion", version);
        entry.SetValue("DisplayIcon", icon);
        return entry;
    }

    [Fact]
    public void CatalogueBecomesTasks()
    {
        // One profile is relative and resolves against the folder of profiles.ini, and one is
        // absolute and lies outside it, so both path kinds reach the cookie list.
        Temp.File(root, "config/Mozilla/Firefox/profiles.ini",
            "[General]\nStartWithLastProfile=1\n\n[Profile0]\nName=default\nIsRelative=1\nPath=Profiles/one.default\n\n" +
            $"[Profile1]\nName=work\nIsRelative=0\nPath={root}/elsewhere/two.work\n");
        string firefox = Temp.File(root, "Mozilla Firefox/firefox.exe");
        // Under German the History task is named Verlauf, while Cookies and Cache keep their
        // names.
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("de");

        List<BaseTask> firefoxTasks = XmlPrograms.ToTaskList(XmlProgramType.Browser).Where(t => t.ProgramName == "Mozilla Firefox").ToList();
        Assert.Equal(new[] { "Cookies", "Cache", "Verlauf" }, firefoxTasks.Select(t => t.Name));
        // Without an Uninstall entry the program counts as not supported, so its tasks stay
        // disabled with that reason.
        Assert.All(firefoxTasks, t => Assert.False(t.Enabled));
        Assert.Equal(Strings.ProgramIsNotSupported, firefoxTasks[0].ReasonForNotAvailible);

        UninstallEntry("Mozilla Firefox 120.0 (x64 de)", "Mozilla Firefox (x64 de)", "Mozilla", "120.0.1", firefox + ",0");
        try
        {
            // The key is deleted right after the tasks are built; the later checks read only the
            // built tasks.
            firefoxTasks = XmlPrograms.ToTaskList(XmlProgramType.Browser).Where(t => t.ProgramName == "Mozilla Firefox").ToList();
        }
        finally
        {
            Registry.LocalMachine.DeleteSubKeyTree(Uninstall + "Mozilla Firefox 120.0 (x64 de)");
        }
        Assert.All(firefoxTasks, t => Assert.True(t.Enabled && t.ProgramIsInstalled));
        // DisplayVersion 120.0.1 is shown as its major number, 120.
        Assert.Equal("120", firefoxTasks[0].DisplayProgramVersion);
        // Built tasks are registered in BaseTask.AllTasks under their Id as the very same
        // instance.
        Assert.Same(firefoxTasks[2], BaseTask.AllTasks[firefoxTasks[2].Id]);
        // Backslashes become slashes so that the paths compare regardless of separator.
        var cookies = firefoxTasks[0].PredefinedFileSystemObjects.Select(o => o.ObjectPath.Replace('\\', '/'));
        Assert.Equal(new[] { $"{root}/config/Mozilla/Firefox/Profiles/one.default/cookies.sqlite", $"{root}/elsewhere/two.work/cookies.sqlite" }, cookies);

        Thread.CurrentThread.CurrentUICulture = new CultureInfo("es");
        // A culture without its own task names gets the English ones.
        Assert.Equal(new[] { "Cookies", "Cache", "History" }, XmlPrograms.ToTaskList(XmlProgramType.Browser).Where(t => t.ProgramName == "Mozilla Firefox").Select(t => t.Name));
    }

    [Fact]
    public void UninstallAndAppPathsEntriesAreRead()
    {
        UninstallEntry("Example Browser", "Example Browser 7", "Example Inc", "7.2", "\"" + root + "/Example/example.exe\",0");
        Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\EXAMPLE.EXE").SetValue(null, Path.GetFullPath("ntdll.dll"));
        try
        {
            // The quotes and trailing ",0" are stripped from DisplayIcon to give the location. 7.2
            // gives major version 7, which is not in {5, 6}, so supported is false.
            RegistryHelper.RetrieveProductInstallPathFromRegistry("Example Browser", new List<int> { 5, 6 }, "Example Inc", out string location, out int? version, out bool supported);
            Assert.Equal((root + "/Example/example.exe", 7, false), (location, version, supported));
            // A publisher that does not match yields an empty location, no version and not
            // supported.
            RegistryHelper.RetrieveProductInstallPathFromRegistry("Example Browser", new List<int> { 7 }, "Other Inc", out location, out version, out supported);
            Assert.Equal(("", null, false), (location, version, supported));

            // The App Paths default value gives the location, and the version found, 10, is in the
            // list, so supported is true.
            RegistryHelper.RetrieveAppInfosViaExecutableName("EXAMPLE.EXE", new List<int> { 10 }, out location, out version, out supported);
            Assert.Equal((Path.GetFullPath("ntdll.dll"), 10, true), (location, version, supported));
        }
        finally
        {
            Registry.LocalMachine.DeleteSubKeyTree(Uninstall + "Example Browser");
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\EXAMPLE.EXE");
        }
    }

    [Fact]
    public void ProfilePathsNeedTheirIni()
    {
        // Without an ini path, the input path comes back unchanged as the only entry.
        Assert.Equal(new[] { "/some/path" }, ProgramSpecific.ReplaceFirefoxProfilePath(null, "/some/path"));
        // A missing ini and an ini with no profile sections both give no paths.
        Assert.Empty(ProgramSpecific.ReplaceFirefoxProfilePath("%APPDATA%/Mozilla/Firefox/profiles.ini", "%FIREFOXPROFILE%/places.sqlite"));
        Temp.File(root, "config/Mozilla/Firefox/profiles.ini", "[General]\nVersion=2\n");
        Assert.Empty(ProgramSpecific.ReplaceFirefoxProfilePath("%APPDATA%/Mozilla/Firefox/profiles.ini", "%FIREFOXPROFILE%/places.sqlite"));
    }
}
