/*
 * Sets the UI culture and logging from SettingsClass and starts the engine. It then prints each
 * disk with its regions, shreds the paths given as arguments with the low-security method while
 * printing every progress report, and lists the Browser tasks of the catalogue.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using FunctionCore;
using FunctionNative;

/// <summary>
/// Lists the drives and regions, shreds the files and folders named on the command line, and
/// prints the tasks of the supported-programs catalogue.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        Thread.CurrentThread.CurrentUICulture = new CultureInfo(SettingsClass.Language);
        ServiceInterface.SetLogging(SettingsClass.LogGui, SettingsClass.LogDirectory);
        ServiceInterface.InitEal();

        Console.WriteLine("Drives and regions:");
        // The first true makes the engine read its drive list anew, and the other flags leave the
        // list unchanged. Each disk arrives followed by its own regions, so the formats below
        // indent the regions under it.
        foreach (XmlFileSystemObject drive in ManagedMethods.GetDrivesAndRegions(true, true, false, false))
        {
            Console.WriteLine(drive.ObjectType == XmlFileSystemObjectType.Disk
                ? $"  disk {drive.DiskId} {drive.ObjectName} {drive.SerialNumber} {drive.DiskType} {Helper.GetReadableFileSize(drive.Size)}"
                : $"    region {drive.RegionNumber} {drive.ObjectMnemonicName} {Helper.GetReadableFileSize(drive.Size)}");
        }

        // A folder expands to whatever GetFilesOfFoldersRecursive returns, and every other
        // argument, existing or not, becomes one File object.
        var objects = args.SelectMany<string, XmlFileSystemObject>(path => Directory.Exists(path)
            ? Helper.GetFilesOfFoldersRecursive(path, true, false)
            : new[] { new XmlFileSystemObject(path, XmlFileSystemObjectType.File, Helper.GetFileSize(path)) }).ToList();
        Console.WriteLine($"Shredding {objects.Count} items, {Helper.GetReadableFileSize(objects.Sum(o => o.Size))}:");
        string list = XmlFileSystemObject.CreateListForSafeEraseEngine(objects, new[] { XmlFileSystemObjectType.File, XmlFileSystemObjectType.Folder }, false);
        bool shredded = ServiceInterface.RunList(list, NativeMethods.ESafeEraseMethode.LowSecurity, false, false, progress =>
        {
            // The ,3 width right-aligns the percentage, so 7 prints as "  7%".
            Console.WriteLine($"  item {progress.itemCurrent}/{progress.itemTotal} pass {progress.passCurrent}/{progress.passTotal} {progress.progress,3}% {(progress.isItemDone ? "done" : "")} {progress.itemName}");
            return 1;
        });
        Console.WriteLine(shredded ? "Shredded." : "Stopped.");

        Console.WriteLine("Tasks of the catalogue:");
        foreach (BaseTask task in XmlPrograms.ToTaskList(XmlProgramType.Browser))
        {
            Console.WriteLine($"  {task.ProgramName} {task.DisplayProgramVersion}: {task.Name} ({(task.Enabled ? "enabled" : "disabled")})");
        }
        // The exit code is 0 only when the shredding run reports success; the catalogue listing
        // has no bearing on it.
        return shredded ? 0 : 1;
    }
}
