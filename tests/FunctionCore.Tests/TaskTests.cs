/*
 * Tests how BaseTask resolves targets and picks its reason for being unavailable, how
 * ConflictedBaseTask records conflicts, and how XmlPrograms expands placeholders and wildcards.
 * FolderTask only sets DoNotResolveTargetObjects from a constructor argument. The expansion test
 * points XDG_CONFIG_HOME and XDG_DATA_HOME into a temp folder, so %APPDATA% and %ALLAPPDATA%
 * resolve into files it created. The trial-flag test changes static RegistrationData and restores
 * it in finally.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FunctionCore;
using FunctionCore.StringResources;
using Xunit;

public class TaskTests
{
    /// <summary>
    /// The one thing this subclass adds is the choice between keeping folders whole and expanding
    /// them into their contents.
    /// </summary>
    private class FolderTask : BaseTask
    {
        public FolderTask(bool keepFoldersWhole)
        {
            DoNotResolveTargetObjects = keepFoldersWhole;
        }
    }

    public TaskTests()
    {
        Temp.English();
    }

    [Fact]
    public void TargetObjectsAreResolved()
    {
        string root = Temp.Folder();
        string file = Temp.File(root, "file.txt");
        string inner = Temp.File(root, "folder/inner.txt");
        string folder = Path.GetDirectoryName(inner);
        var task = new FolderTask(false);
        task.PredefinedFileSystemObjects.Add(new XmlFileSystemObject(file, XmlFileSystemObjectType.File));
        task.PredefinedFileSystemObjects.Add(new XmlFileSystemObject(folder, XmlFileSystemObjectType.Folder));
        task.UserSelectedFileSystemObjects.Add(new XmlFileSystemObject(Path.Combine(root, "missing.txt"), XmlFileSystemObjectType.File));
        task.UserSelectedFileSystemObjects.Add(new XmlFileSystemObject(Path.Combine(root, "missing"), XmlFileSystemObjectType.Folder));

        // Files keep their added order, and a folder expands to its inner file followed by the
        // folder itself. Missing user-selected entries are dropped, so ResolvedUserSelectObjects
        // stays empty.
        Assert.Equal(new[] { file, inner, folder }, task.ResolveTargetObjects().Select(o => o.ObjectPath));
        Assert.Empty(task.ResolvedUserSelectObjects);

        var whole = new FolderTask(true);
        whole.PredefinedFileSystemObjects.Add(new XmlFileSystemObject(folder, XmlFileSystemObjectType.Folder));
        var resolved = whole.ResolveTargetObjects().Single();
        Assert.Equal(folder, resolved.ObjectPath);
        // With folders kept whole, the folder is a single entry whose Size is the sum of its
        // files, here the length of inner.txt.
        Assert.Equal(new FileInfo(inner).Length, resolved.Size);
    }

    [Fact]
    public void ReasonForNotAvailibleFollowsItsOrder()
    {
        var task = new BaseTask { IsNotAvailibleInTrialPhase = true, IsNotAvailibleInBlueCon = true };
        Assert.True(Constants.RegistrationData.pbIsTrial);
        // At the start the registration data is expected to be in trial state, and the trial
        // reason comes ahead of the BlueCon one.
        Assert.Equal(Strings.FunctionNotAvailibleInTrialVersion, task.ReasonForNotAvailible);
        try
        {
            Constants.RegistrationData.pbIsTrial = false;
            // With trial off, the BlueCon flag gives TaskOnlyEnabledForLive.
            Assert.Equal(Strings.TaskOnlyEnabledForLive, task.ReasonForNotAvailible);
        }
        finally
        {
            // RegistrationData is static and shared, so it must be restored for other tests.
            Constants.RegistrationData.pbIsTrial = true;
        }
        // A task with neither flag set reports TaskOnlyEnabledForAdmins in this test run.
        Assert.Equal(Strings.TaskOnlyEnabledForAdmins, new BaseTask().ReasonForNotAvailible);
    }

    [Fact]
    public void ConflictsAddEachObjectOnce()
    {
        var conflict = new ConflictedBaseTask();
        Assert.False(conflict.HasConflicts);
        var first = new BaseTask();
        var second = new BaseTask();
        var a = new XmlFileSystemObject("/a", XmlFileSystemObjectType.File);
        var b = new XmlFileSystemObject("/b", XmlFileSystemObjectType.File);

        conflict.AddSourceConflictedSystemObject(a);
        // This is another instance with the same path "/a", and it is not added. The source list
        // keeps a single entry.
        conflict.AddSourceConflictedSystemObject(new XmlFileSystemObject("/a", XmlFileSystemObjectType.File));
        conflict.AddTargetofConflict(first, a);
        // Duplicates by path are also ignored per task, while b may be listed under more than one
        // task.
        conflict.AddTargetofConflict(first, new XmlFileSystemObject("/a", XmlFileSystemObjectType.File));
        conflict.AddTargetofConflict(first, b);
        conflict.AddTargetofConflict(second, b);

        Assert.Single(conflict.SourceConflictedSystemObjects);
        Assert.True(conflict.HasConflicts);
        Assert.Equal(new[] { a, b }, conflict.TargetsOfConflict[first]);
        Assert.Equal(new[] { b }, conflict.TargetsOfConflict[second]);
    }

    [Fact]
    public void PlaceholdersAndWildcardsExpand()
    {
        string root = Temp.Folder();
        string config = Path.Combine(root, "config"), data = Path.Combine(root, "data");
        System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        string roaming = Temp.File(config, "Vendor/a.txt");
        string local = Temp.File(data, "Vendor/a.txt");

        Assert.Equal(new[] { roaming }, XmlPrograms.ReplaceKnownXMLTags("%APPDATA%/Vendor/a.txt", XmlFileSystemObjectType.File, null, null));
        var all = XmlPrograms.ReplaceKnownXMLTags("%ALLAPPDATA%/Vendor/a.txt", XmlFileSystemObjectType.File, null, null);
        // %ALLAPPDATA% expands to three bases: the config root, the data root, and a LocalLow
        // folder under root. The LocalLow path is listed even though no file was created there.
        Assert.Equal(new[] { roaming, local, Path.Combine(root, "LocalLow", "Vendor/a.txt") }, all);
        // ? and * in the rest of the pattern are matched against existing names, and only the data
        // root's hit is kept here.
        Assert.Equal(new[] { local }, XmlPrograms.ReplaceKnownXMLTags("%ALLAPPDATA%/V?ndor/*.txt", XmlFileSystemObjectType.File, null, null).Where(p => p.StartsWith(data)));
        // %PROGRAMINSTALLPATH% yields nothing without an executable path. Given one, it becomes
        // that executable's folder.
        Assert.Empty(XmlPrograms.ReplaceKnownXMLTags("%PROGRAMINSTALLPATH%/a.txt", XmlFileSystemObjectType.File, null, null));
        Assert.Equal(new[] { Path.Combine(root, "a.txt") }, XmlPrograms.ReplaceKnownXMLTags("%PROGRAMINSTALLPATH%/a.txt", XmlFileSystemObjectType.File, Path.Combine(root, "app.exe"), null));

        string p1 = Temp.File(root, "profiles/one.default/places.sqlite");
        string p2 = Temp.File(root, "profiles/two.default/places.sqlite");
        Temp.File(root, "profiles/two.default/cookies.sqlite");
        // * stands for one folder level. The results are sorted because the order of enumeration
        // is not fixed.
        Assert.Equal(new[] { p1, p2 }, XmlPrograms.GetFilePaths(Path.Combine(root, "profiles/*/places.sqlite")).OrderBy(p => p));
        // ? matches a single character. cookies.sqlite also matches *.sqlite, so the result is
        // filtered to places.sqlite.
        Assert.Equal(new[] { p2 }, XmlPrograms.GetFilePaths(Path.Combine(root, "profiles/tw?.default/*.sqlite")).Where(p => p.EndsWith("places.sqlite")));
        // A plain existing path comes back as itself, and a missing one gives an empty result.
        Assert.Equal(new[] { p1 }, XmlPrograms.GetFilePaths(p1));
        Assert.Empty(XmlPrograms.GetFilePaths(Path.Combine(root, "profiles/missing.sqlite")));
        // GetDirectoies applies the same wildcard matching to folder names.
        Assert.Equal(new[] { Path.GetDirectoryName(p1), Path.GetDirectoryName(p2) }, XmlPrograms.GetDirectoies(Path.Combine(root, "profiles/*.default")).OrderBy(p => p));
        Assert.Equal(new[] { Path.GetDirectoryName(p2) }, XmlPrograms.GetDirectoies(Path.Combine(root, "profiles/t?o.default")));
        Assert.Empty(XmlPrograms.GetDirectoies(Path.Combine(root, "profiles/none")));
    }
}
