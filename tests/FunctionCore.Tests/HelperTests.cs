/*
 * Checks the static Helper utilities: byte sizes formatted and parsed back, durations formatted
 * with cut-offs, recursive folder walks, and registry probes. The constructor switches the thread
 * to en-US so that expected texts such as "1.5 KB" use a dot as the decimal separator. The folder
 * test builds a tree of files with 5, 3 and 1 bytes at three depths under a fresh Temp folder. The
 * registry test creates its keys and removes them again in finally.
 */
using System;
using System.IO;
using System.Linq;
using FunctionCore;
using Microsoft.Win32;
using Xunit;

public class HelperTests
{
    public HelperTests()
    {
        Temp.English();
    }

    [Fact]
    public void SizesReadAndConvertBack()
    {
        Assert.Equal("0 B", Helper.GetReadableFileSize(0));
        Assert.Equal("10 B", Helper.GetReadableFileSize(10));
        // 1536 / 1024 = 1.5, so one decimal is shown. Whole values such as 2 GB show none.
        Assert.Equal("1.5 KB", Helper.GetReadableFileSize(1536));
        Assert.Equal("2 GB", Helper.GetReadableFileSize(2L * 1024 * 1024 * 1024));
        // 3 * 512 GiB = 1536 GiB, which is 1.5 TB.
        Assert.Equal("1.5 TB", Helper.GetReadableFileSize(3L * 512 * 1024 * 1024 * 1024));
        // The formatted text must parse back to the exact byte count it came from.
        Assert.Equal(1536, Helper.ConvertToBytes(Helper.GetReadableFileSize(1536)));
        Assert.Equal(5L * 1024 * 1024, Helper.ConvertToBytes(Helper.GetReadableFileSize(5L * 1024 * 1024)));
        Assert.Equal(10, Helper.ConvertToBytes("10 B"));
        // An unknown unit yields 0 rather than an exception.
        Assert.Equal(0, Helper.ConvertToBytes("10 parsecs"));
    }

    [Fact]
    public void TimesAreCutAtTheirLimits()
    {
        // One day plus one hour is 25 h, and anything from there up collapses to ">= 25 h".
        Assert.Equal(">= 25 h", Helper.GetFormatedTimeString(new TimeSpan(1, 1, 2, 3)));
        Assert.Equal("23 h 5 min", Helper.GetFormatedTimeString(new TimeSpan(23, 5, 9)));
        // 1:01:59 gives "1 h 1 min", so above an hour the seconds are dropped, not rounded.
        Assert.Equal("1 h 1 min", Helper.GetFormatedTimeString(new TimeSpan(1, 1, 59)));
        // 5 min 30 s drops its seconds while 4 min 30 s keeps them, so in these cases seconds show
        // only below five minutes.
        Assert.Equal("5 min", Helper.GetFormatedTimeString(new TimeSpan(0, 5, 30)));
        Assert.Equal("4 min 30 s", Helper.GetFormatedTimeString(new TimeSpan(0, 4, 30)));
        Assert.Equal("1 min 1 s", Helper.GetFormatedTimeString(new TimeSpan(0, 1, 1)));
        Assert.Equal("59 s", Helper.GetFormatedTimeString(new TimeSpan(0, 0, 59)));
        // Zero gives an empty string, while a negative span gives the "calculating" placeholder.
        Assert.Equal("", Helper.GetFormatedTimeString(TimeSpan.Zero));
        Assert.Equal("...calculating remaining time...", Helper.GetFormatedTimeString(TimeSpan.FromSeconds(-1)));
    }

    [Fact]
    public void FoldersAreWalkedContentFirst()
    {
        string root = Temp.Folder();
        string a = Temp.File(root, "a.txt", "12345");
        string b = Temp.File(root, "sub/b.txt", "123");
        string c = Temp.File(root, "sub/deeper/c.txt", "1");
        string sub = Path.Combine(root, "sub"), deeper = Path.Combine(sub, "deeper");

        // 5 + 3 + 1 = 9 bytes over all levels. The same tree gives 0 when the second argument is
        // true, and a missing folder also gives 0.
        Assert.Equal(9, Helper.GetDirectorySize(root, false));
        Assert.Equal(0, Helper.GetDirectorySize(root, true));
        Assert.Equal(0, Helper.GetDirectorySize(Path.Combine(root, "missing"), false));

        var files = Helper.GetFilesOfFoldersRecursive(root, true, false).Select(o => o.ObjectPath).ToList();
        // The walk goes deepest first, with each folder's files listed before the folder itself.
        // Root comes last because the second argument asks for it.
        Assert.Equal(new[] { c, deeper, b, sub, a, root }, files);
        var withoutRoot = Helper.GetFilesOfFoldersRecursive(root, false, false);
        Assert.DoesNotContain(withoutRoot, o => o.ObjectPath == root);
        // A file entry's Size is its length, 5 bytes for a.txt.
        Assert.Equal(5, withoutRoot.Single(o => o.ObjectPath == a).Size);

        var folders = Helper.GetFoldersOfFoldersRecursive(root);
        // Only the subfolders come back, not root. Sorting by path length makes the check
        // independent of the returned order.
        Assert.Equal(new[] { deeper, sub }, folders.Select(o => o.ObjectPath).OrderByDescending(p => p.Length));
        // A folder's size includes nested files: 3 bytes for b.txt plus 1 byte for c.txt in
        // deeper.
        Assert.Equal(4, folders.Single(o => o.ObjectPath == sub).Size);
        Assert.All(folders, o => Assert.Equal(XmlFileSystemObjectType.Folder, o.ObjectType));
    }

    [Fact]
    public void RegistryChecksReadTheirKeys()
    {
        // A fresh GUID keeps the key unique, so leftovers from earlier runs cannot break the first
        // assertion.
        string name = "Software\\FunctionCoreTests\\" + Guid.NewGuid().ToString("N");
        Assert.False(Helper.CheckIfRegKeyExists("HKEY_CURRENT_USER\\" + name));
        Registry.CurrentUser.CreateSubKey(name);
        Registry.LocalMachine.CreateSubKey(name);
        Assert.True(Helper.CheckIfRegKeyExists("HKEY_CURRENT_USER\\" + name));
        Assert.True(Helper.CheckIfRegKeyExists("HKEY_LOCAL_MACHINE\\" + name));
        // The key exists under HKCU and HKLM but not under HKEY_USERS. A null path returns false.
        Assert.False(Helper.CheckIfRegKeyExists("HKEY_USERS\\" + name));
        Assert.False(Helper.CheckIfRegKeyExists(null));

        RegistryKey system = Registry.LocalMachine.CreateSubKey("SYSTEM");
        RegistryKey hives = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\hivelist");
        try
        {
            // hivelist maps the SYSTEM hive to a Ramdisk device path. With AmIBlueCon "No", AmIPE
            // is true; with "Yes", AmIBlueCon is true and AmIPE turns false.
            hives.SetValue("\\REGISTRY\\MACHINE\\SYSTEM", "\\Device\\Ramdisk\\Windows\\System32\\config\\SYSTEM");
            system.SetValue("AmIBlueCon", "No");
            Assert.False(Helper.AmIBlueCon());
            Assert.True(Helper.AmIPE());
            system.SetValue("AmIBlueCon", "Yes");
            Assert.True(Helper.AmIBlueCon());
            Assert.False(Helper.AmIPE());
        }
        finally
        {
            system.DeleteValue("AmIBlueCon");
            Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet");
        }
        // With the CurrentControlSet tree deleted the hivelist is gone, and AmIPE reports false.
        Assert.False(Helper.AmIPE());
    }
}
