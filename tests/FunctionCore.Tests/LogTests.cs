/*
 * Checks that ServiceInterface switches engine logging on by writing values under the versioned
 * product key in HKLM and removes them again on de-init. It also checks that the GUI log lands in
 * a dated file. The folder passed to SetLogging is the base for every log path the tests expect.
 */
using System;
using System.IO;
using FunctionCore;
using Microsoft.Win32;
using Xunit;

public class LogTests
{
    [Fact]
    public void EngineLogValuesAppearAndAreRemoved()
    {
        string folder = Temp.Folder();
        ServiceInterface.SetLogging(false, folder);
        string key = "SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion;

        Assert.True(ServiceInterface.InitOOSEEngineLog());
        RegistryKey values = Registry.LocalMachine.OpenSubKey(key);
        // The engine log name carries today's date as yyyy-MM-dd, and the level is stored as 15.
        Assert.Equal(Path.Combine(folder, $"Engine_{DateTime.Today:yyyy-MM-dd}.log"), values.GetValue("__LogFile__"));
        Assert.Equal(15, values.GetValue("__LogLevel__"));
        Assert.True(ServiceInterface.DeInitOOSEEngineLog());
        Assert.Null(Registry.LocalMachine.OpenSubKey(key).GetValue("__LogFile__"));
        Assert.Null(Registry.LocalMachine.OpenSubKey(key).GetValue("__OpenConsole__"));

        Assert.True(ServiceInterface.InitDiskImageBaseLog());
        // The disk image log has a fixed name without a date and is stored in the value LogFile,
        // not __LogFile__.
        Assert.Equal(Path.Combine(folder, "DI_Engine.log"), Registry.LocalMachine.OpenSubKey(key).GetValue("LogFile"));
        Assert.True(ServiceInterface.DeInitDiskImageBaseLog());
        Assert.Null(Registry.LocalMachine.OpenSubKey(key).GetValue("LogFile"));
    }

    [Fact]
    public void GuiLogIsWrittenToTheDatedFile()
    {
        string folder = Temp.Folder();
        Assert.True(ServiceInterface.SetLogging(true, folder));
        Assert.True(ServiceInterface.WriteToLog("entry of the gui log test"));

        string log = Path.Combine(folder, $"ALRITRA SafeErase_GUI_{DateTime.Today:yyyy-MM-dd}.log");
        // FileShare.ReadWrite lets the file be read even if the logger still has it open for
        // writing.
        using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        {
            Assert.Contains("entry of the gui log test", reader.ReadToEnd());
        }
    }
}
