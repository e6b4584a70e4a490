/*
 * Drives the erase engine through ServiceInterface against plain folders configured as disks and
 * regions. The constructor writes drives.txt, points ERASE_ENGINE_DRIVES at it and initialises the
 * engine. Every test therefore sees disk 0 with regions C:\ and /, and disk 1 with region D:\,
 * backed by the folders c, slash and d under a fresh root. Tests run list, trash, move, region,
 * disk, free-space and unerase operations and check both the callback records and what is left on
 * disk. Callbacks return 1 to go on and 0 to stop, and a stopped call returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using FunctionCore;
using FunctionNative;
using Xunit;

public class EngineTests
{
    /// <summary>
    /// Only this SID's recycle-bin folders may be erased; S-1-5-21-2000 is a second user whose bin
    /// must survive.
    /// </summary>
    private const string Sid = "S-1-5-21-1000";

    private readonly string root = Temp.Folder();
    private readonly string systemFolder, dataFolder, ssdFolder;

    /// <summary>
    /// Creates a hard link, so a second name keeps the file's data readable after the engine
    /// removes the first name.
    /// </summary>
    [DllImport("libc", SetLastError = true)]
    private static extern int link(string oldPath, string newPath);

    /// <summary>
    /// Disk 0 (HDD) holds C:\ and the region mounted at /, disk 1 (SSD) holds D:\.
    /// </summary>
    public EngineTests()
    {
        systemFolder = Directory.CreateDirectory(Path.Combine(root, "c")).FullName;
        dataFolder = Directory.CreateDirectory(Path.Combine(root, "slash")).FullName;
        ssdFolder = Directory.CreateDirectory(Path.Combine(root, "d")).FullName;
        // Each disk line is followed by its own region lines, each giving mnemonic, backing
        // folder, file system and size in bytes.
        string drives = Temp.File(root, "drives.txt",
            $"disk|SER-HDD|Vendor A|hdd\nregion|C:\\|{systemFolder}|NTFS|1048576\nregion|/|{dataFolder}|ext4|2097152\n" +
            $"disk|SER-SSD|Vendor B|ssd\nregion|D:\\|{ssdFolder}|NTFS|4194304\n");
        Environment.SetEnvironmentVariable("ERASE_ENGINE_DRIVES", drives);
        // xUnit builds a new instance for each test, so the variable and the engine are set up
        // again for each test's fresh folders.
        ServiceInterface.InitEal();
        ServiceInterface.SetUpdateInterval(0);
    }

    [Fact]
    public void DrivesAndRegionsAreListed()
    {
        // Disks come before their own regions, in the order of the drive file.
        var all = ManagedMethods.GetDrivesAndRegions(true, true, false, false);
        Assert.Equal(new[] { XmlFileSystemObjectType.Disk, XmlFileSystemObjectType.Region, XmlFileSystemObjectType.Region, XmlFileSystemObjectType.Disk, XmlFileSystemObjectType.Region }, all.Select(o => o.ObjectType).ToArray());
        Assert.Equal(new[] { "SER-HDD", "SER-HDD", "SER-HDD", "SER-SSD", "SER-SSD" }, all.Select(o => o.SerialNumber));
        Assert.Equal(new[] { 0, 0, 0, 1, 1 }, all.Select(o => o.DiskId));
        Assert.Equal("Vendor A", all[0].ObjectName);
        // A disk's size is the sum of its regions: 1048576 + 2097152 = 3145728.
        Assert.Equal(3145728, all[0].Size);
        Assert.Equal(XmlDiskType.SSD, all[4].DiskType);
        // The second region of disk 0 starts at cluster 256, right after the first region's
        // 1048576 bytes, which is 4096 bytes a cluster.
        Assert.Equal(256, all[2].StartCluster);
        Assert.Equal(new[] { "C:\\", "/" }, ManagedMethods.GetRegionsOfDisk(0).Select(r => r.ObjectMnemonicName));
        Assert.Empty(ManagedMethods.GetRegionsOfDisk(5));
        Assert.Equal(2, ServiceInterface.GetMaxActionsPossible());

        // Lower-case letters match as well, so 'd' finds the D:\ region.
        XmlFileSystemObject d = XmlFileSystemObject.GetRegionByDriveLetter('d');
        Assert.Equal(all[4], d);
        Assert.Null(XmlFileSystemObject.GetRegionByDriveLetter('x'));
        var file = new XmlFileSystemObject(Temp.File(dataFolder, "a.txt"), XmlFileSystemObjectType.File);
        // A file in the slash folder belongs to region /.
        Assert.Equal(all[2], file.GetRegionOfObject());
        Assert.True(all[0].Contains(all[2]));
        Assert.False(all[3].Contains(all[2]));
        Assert.True(all[0].Contains(file));
        Assert.True(all[2].Contains(file));
        Assert.False(all[4].Contains(file));
        Assert.True(all[3].ObjectExists);
        Assert.True(d.ObjectExists);
        // Serial and DiskId must both match; SER-HDD is disk 0, so disk 1 with that serial does
        // not exist.
        Assert.False(new XmlFileSystemObject { ObjectType = XmlFileSystemObjectType.Disk, SerialNumber = "SER-HDD", DiskId = 1 }.ObjectExists);
        // Two regions on the same disk stay distinct objects.
        Assert.NotEqual(all[1], all[2]);
    }

    [Fact]
    public void EngineListCarriesTheMarks()
    {
        var objects = new List<XmlFileSystemObject>
        {
            new XmlFileSystemObject("HKEY_CURRENT_USER\\Software\\Test", XmlFileSystemObjectType.RegistryKey),
            new XmlFileSystemObject("/data/link", XmlFileSystemObjectType.Folder) { IsReparsePoint = true },
            new XmlFileSystemObject("/data/folder", XmlFileSystemObjectType.Folder),
            new XmlFileSystemObject("D:\\file.txt", XmlFileSystemObjectType.File),
            new XmlFileSystemObject("C:\\file.txt", XmlFileSystemObjectType.File),
        };
        var types = new[] { XmlFileSystemObjectType.File, XmlFileSystemObjectType.Folder, XmlFileSystemObjectType.RegistryKey };

        // The registry key gets '@', the reparse-point folder gets '"', folders get a trailing
        // backslash, and the file on the SSD drive D:\ gets '^'. All are joined by '|' in input
        // order.
        Assert.Equal("@HKEY_CURRENT_USER\\Software\\Test|\"/data/link\\|/data/folder\\|^D:\\file.txt|C:\\file.txt",
            XmlFileSystemObject.CreateListForSafeEraseEngine(objects, types, false));
        // Objects whose type is not in the filter are left out of the list.
        Assert.Equal("^D:\\file.txt|C:\\file.txt", XmlFileSystemObject.CreateListForSafeEraseEngine(objects, new[] { XmlFileSystemObjectType.File }, false));
    }

    [Fact]
    public void ListsAreShredded()
    {
        string secret = Temp.File(dataFolder, "folder/secret.txt", "secret");
        string other = Temp.File(dataFolder, "folder/other.txt", "other");
        string witness = Path.Combine(root, "witness");
        // The witness link lets the test read secret's bytes after the engine has removed that
        // name.
        Assert.Equal(0, link(secret, witness));
        var task = new BaseTask();
        task.PredefinedFileSystemObjects.Add(new XmlFileSystemObject(Path.GetDirectoryName(secret), XmlFileSystemObjectType.Folder));
        task.PredefinedFileSystemObjects.Add(new XmlFileSystemObject("HKEY_CURRENT_USER\\Software", XmlFileSystemObjectType.RegistryKey));
        string list = XmlFileSystemObject.CreateListForSafeEraseEngine(task.ResolveTargetObjects(),
            new[] { XmlFileSystemObjectType.File, XmlFileSystemObjectType.Folder, XmlFileSystemObjectType.RegistryKey }, false);

        var analyzed = new List<ServiceInterface.ListEventArgs>();
        // Analysing only leaves both files in place and reports secret's 6 bytes.
        Assert.True(ServiceInterface.RunList(list, NativeMethods.ESafeEraseMethode.OverwriteWithZeros, true, false, e => { analyzed.Add(e); return 1; }));
        Assert.True(File.Exists(secret) && File.Exists(other));
        Assert.Equal(6, analyzed.Single(e => e.isItemDone && e.itemName == secret).itemDoneSize);

        var stopped = new List<ServiceInterface.ListEventArgs>();
        // Returning 0 from the first callback ends the run at once: one record, a false result and
        // both files kept.
        Assert.False(ServiceInterface.RunList(list, NativeMethods.ESafeEraseMethode.LowSecurity, false, false, e => { stopped.Add(e); return 0; }));
        Assert.Single(stopped);
        Assert.True(File.Exists(secret) && File.Exists(other));

        var events = new List<ServiceInterface.ListEventArgs>();
        Assert.True(ServiceInterface.RunList(list, NativeMethods.ESafeEraseMethode.OverwriteWithZeros, false, false, e => { events.Add(e); return 1; }));
        // The folder itself is removed together with its files.
        Assert.False(File.Exists(secret) || File.Exists(other) || Directory.Exists(Path.GetDirectoryName(secret)));
        // Six zero bytes read through the link show the data was overwritten before the name was
        // removed.
        Assert.Equal(new byte[6], File.ReadAllBytes(witness));
        var done = events.Where(e => e.isItemDone).ToList();
        // Four items finish, and only the last one carries an error.
        Assert.Equal(4, done.Count);
        Assert.All(done.Take(3), e => Assert.False(e.isErrorOccured));
        Assert.True(done[3].isErrorOccured);
        Assert.Contains(events, e => e.itemName == secret && e.passCurrent == 1 && e.passTotal == 1 && e.progress == 100 && !e.isItemDone);
        Assert.Equal(new[] { 1, 2, 3, 4 }, done.Select(e => e.itemCurrent));
    }

    [Fact]
    public void RecycleBinIsListedAndEmptied()
    {
        // Recycle-bin files live under $Recycle.Bin/<SID> on each region.
        string bin = Path.Combine(systemFolder, "$Recycle.Bin", Sid);
        string first = Temp.File(bin, "$RABC.txt");
        string second = Temp.File(ssdFolder, $"$Recycle.Bin/{Sid}/$RDEF.txt");
        Temp.File(systemFolder, "$Recycle.Bin/S-1-5-21-2000/$RXYZ.txt");

        // Files come back in drive order, C:\ before D:\.
        Assert.Equal(new[] { first, second }, ServiceInterface.ListTrashFiles(Sid, false));
        Assert.Equal(new[] { bin, Path.GetDirectoryName(second) }, ServiceInterface.ListTrashFiles(Sid, true));
        var items = new List<string>();
        Assert.True(ServiceInterface.ProcessTrash(Sid, NativeMethods.ESafeEraseMethode.LowestSecurity, false, false, e => { if (e.isItemDone) items.Add(e.itemName); return 1; }));
        Assert.Equal(new[] { first, second }, items);
        Assert.Empty(ServiceInterface.ListTrashFiles(Sid, false));
        Assert.Single(ServiceInterface.ListTrashFiles("S-1-5-21-2000", false));
    }

    [Fact]
    public void FilesAreMoved()
    {
        string a = Temp.File(dataFolder, "a.txt", "first");
        string b = Temp.File(dataFolder, "b.txt", "second");
        string target = Path.Combine(root, "moved");
        var records = new List<NativeMethods._LISTMOVE_CALLBACK>();

        // The target folder does not exist beforehand; the move creates it.
        Assert.True(ServiceInterface.MoveFiles(a + "|" + b, target, NativeMethods.ESafeEraseMethode.LowSecurity, false, r => { records.Add(r); return 1; }));
        Assert.Equal("first", File.ReadAllText(Path.Combine(target, "a.txt")));
        Assert.Equal("second", File.ReadAllText(Path.Combine(target, "b.txt")));
        Assert.False(File.Exists(a) || File.Exists(b));
        // LowSecurity runs three passes, so a finished item reports pass 3.
        Assert.Contains(records, r => r.szItemName == a && r.iPassCurr == 3 && r.iProgress == 100);
        Assert.Contains(records, r => r.szItemName == b && r.iProgress == 100 && r.dwWin32Error == 0);
    }

    [Fact]
    public void RegionsAndDisksAreErased()
    {
        Temp.File(systemFolder, "windows/system.dat", "system");
        Temp.File(dataFolder, "data.txt", "data");
        Temp.File(ssdFolder, "ssd/one.txt", "one");
        string report = Path.Combine(root, "report.txt");
        var records = new List<NativeMethods._DISKEARSE_CALLBACK>();

        // Disk 1, region 0 is D:\, so only the d folder is emptied.
        Assert.True(ServiceInterface.EraseRegion(1, 0, NativeMethods.ESafeEraseMethode.LowSecurity, false, report, false, r => { records.Add(r); return 1; }));
        Assert.Empty(Directory.GetFileSystemEntries(ssdFolder));
        Assert.Contains("Region D:\\ of disk SER-SSD", File.ReadAllText(report));
        Assert.Equal(100, records.Last().iProgress);
        Assert.All(records, r => Assert.Equal(1, r.iDiskId));
        Assert.Contains(records, r => r.iPassCurr == 3);

        // A callback that stops at once makes EraseDisk return false. The second call then empties
        // both regions of disk 0.
        Assert.False(ServiceInterface.EraseDisk(0, NativeMethods.ESafeEraseMethode.LowestSecurity, false, false, r => 0));
        Assert.True(ServiceInterface.EraseDisk(0, NativeMethods.ESafeEraseMethode.LowestSecurity, false, false, r => 1));
        Assert.Empty(Directory.GetFileSystemEntries(systemFolder));
        Assert.Empty(Directory.GetFileSystemEntries(dataFolder));
        // Unknown disk 5 fails, and no report path is given for it.
        Assert.False(ServiceInterface.EraseRegion(5, 0, NativeMethods.ESafeEraseMethode.LowestSecurity, false, null, false, r => 1));
    }

    [Fact]
    public void FreeSpaceIsOverwritten()
    {
        Temp.File(systemFolder, "kept.txt", new string('x', 4096));
        var events = new List<ServiceInterface.FreespaceWipingEventArgs>();
        Assert.True(ServiceInterface.EraseFreespace(0, 0, true, true, true, true, NativeMethods.ESafeEraseMethode.LowSecurity, false, e => { events.Add(e); return 1; }));
        Assert.All(events, e => Assert.Equal(0, e.totalBytesE));
        // The 1048576-byte region minus the 4096-byte file leaves 1044480 free bytes.
        Assert.Equal(1048576 - 4096, events.Last().totalBytesA);

        events.Clear();
        var files = new List<string>();
        Assert.True(ServiceInterface.EraseFreespace(0, 0, false, true, true, true, NativeMethods.ESafeEraseMethode.LowSecurity, false, e =>
        {
            events.Add(e);
            // Extra files seen during the run show the engine filling the region with its own
            // files, which are gone afterwards.
            files.AddRange(Directory.GetFiles(systemFolder));
            return 1;
        }));
        Assert.Equal(new[] { 1, 2, 3 }, events.Where(e => e.isStepChange).Select(e => e.eProcessStep));
        Assert.Contains(events, e => e.clusterTipFileName == Path.Combine(systemFolder, "kept.txt") && e.clusterTipFileTotal == 1);
        // Three LowSecurity passes over 1044480 free bytes give 3133440.
        Assert.Equal(3 * (1048576L - 4096), events.Last().totalBytesE);
        Assert.Equal(3, events.Last().passCurrent);
        Assert.True(files.Count > 1);
        Assert.Equal(new[] { Path.Combine(systemFolder, "kept.txt") }, Directory.GetFiles(systemFolder));
        // Stopping from the callback makes the call return false.
        Assert.False(ServiceInterface.EraseFreespace(0, 0, false, false, false, true, NativeMethods.ESafeEraseMethode.LowSecurity, false, e => 0));
    }

    [Fact]
    public void UneraseScanReportsTheRegionsFiles()
    {
        string a = Temp.File(ssdFolder, "a.txt");
        string b = Temp.File(ssdFolder, "sub/b.txt");
        var found = new List<(string name, ulong count)>();

        Assert.True(ServiceInterface.UneraseAnalyze(1, 0, (name, progress, count) => { found.Add((name, count)); return 1; }));
        // The order of reports is not fixed, so names are sorted before comparing.
        Assert.Equal(new[] { a, b }, found.Select(f => f.name).OrderBy(n => n));
        Assert.Equal(2UL, found.Last().count);
    }

    [Fact]
    public void PausedEngineReportsNothingUntilContinued()
    {
        string file = Temp.File(dataFolder, "paused.txt");
        int events = 0;
        // The pause is set before the run starts, so the run is held from its first step.
        ServiceInterface.PauseEngine();
        try
        {
            bool result = false;
            var run = new Thread(() => result = ServiceInterface.RunList(file, NativeMethods.ESafeEraseMethode.LowestSecurity, false, false, e => { Interlocked.Increment(ref events); return 1; }));
            run.Start();
            // 1200 ms with no records and the file still present show that the run is waiting.
            Thread.Sleep(1200);
            Assert.Equal(0, events);
            Assert.True(File.Exists(file));
            ServiceInterface.ContinueEngine();
            Assert.True(run.Join(10000));
            Assert.True(result);
            Assert.True(events > 0);
            Assert.False(File.Exists(file));
        }
        finally
        {
            // Resumes even when an assertion fails, so a failed test does not leave the engine
            // paused for later tests.
            ServiceInterface.ContinueEngine();
        }
    }

    [Fact]
    public void LockingProcessIsNamed()
    {
        string file = Temp.File(root, "locked.txt");
        // On Linux /proc/self/comm holds this process's name, which WhoIsLocking should report.
        string self = File.ReadAllText("/proc/self/comm").Trim();
        using (new FileStream(file, FileMode.Open))
        {
            Assert.Equal(new[] { self }, ServiceInterface.WhoIsLocking(file));
        }
        // Once the stream is disposed, no process is named.
        Assert.Empty(ServiceInterface.WhoIsLocking(file));
    }
}
