/*
 * Runs the FunctionCore file helpers against scratch files from Temp: removing tables from a
 * database file, clearing Internet Explorer cookies through a spawned RunDll32, running processes
 * for their exit code, and copying a temp file over a target. The database here is a text file
 * with one table name per line, so what remains is read back with File.ReadAllLines. The cookie
 * test puts a shell script named RunDll32 first on PATH. Its finally block restores PATH and
 * deletes the registry key so later tests see the environment unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using FunctionCore;
using Microsoft.Win32;
using Xunit;

public class FileTests
{
    [Fact]
    public void MatchingTablesAreDeletedFromTheDatabase()
    {
        // The filter "Cookie" has to match both CookieEntryEx tables and leave History and
        // Containers in their order.
        string database = Temp.File(Temp.Folder(), "WebCacheV01.dat", "CookieEntryEx_1\nHistory\nCookieEntryEx_2\nContainers\n");
        var log = new List<string>();
        ServiceInterface._LogFunc logFunc = entry => { log.Add(entry); return true; };

        Assert.Equal(0, ESENTHelper.DeleteTablesFromDB(database, "Cookie", logFunc));
        Assert.Equal(new[] { "History", "Containers" }, File.ReadAllLines(database));
        Assert.Contains("Delete Table CookieEntryEx_2", log);

        // FileShare.None holds an exclusive lock, so the call inside returns 1. Once the using
        // block releases the lock, the same call returns 0 and removes History.
        using (new FileStream(database, FileMode.Open, FileAccess.Read, FileShare.None))
        {
            Assert.Equal(1, ESENTHelper.DeleteTablesFromDB(database, "History", logFunc));
        }
        Assert.Equal(0, ESENTHelper.DeleteTablesFromDB(database, "History", logFunc));
        Assert.Equal(new[] { "Containers" }, File.ReadAllLines(database));

        // A missing file still returns 0, but it reports "File does not exist <path>" through the
        // log callback.
        Assert.Equal(0, ESENTHelper.DeleteTablesFromDB(database + ".missing", "Cookie", logFunc));
        Assert.Contains("File does not exist " + database + ".missing", log);
    }

    [Fact]
    public void InternetExplorerCookiesAreClearedThroughInetCpl()
    {
        string folder = Temp.Folder();
        string arguments = Path.Combine(folder, "arguments");
        // The script writes every argument it receives to a file, so the test can read the command
        // line that CleanUpIECookies built.
        string runDll32 = Temp.File(folder, "RunDll32", $"#!/bin/sh\necho \"$@\" > {arguments}\n");
        Process.Start("chmod", "+x " + runDll32).WaitForExit();
        string path = Environment.GetEnvironmentVariable("PATH");
        // Gives the run an Internet Explorer key with a version value. The finally block deletes
        // the whole key tree afterwards.
        Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer").SetValue("svcVersion", "11.0.19041.1");
        try
        {
            // ":" is the Unix PATH separator, and prepending the folder makes the script win over
            // any other RunDll32.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            IEHelper.CleanUpIECookies();
            // The child may finish after CleanUpIECookies returns, so the test polls for up to
            // 5000 ms until the arguments file exists and is not empty.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(arguments) && new FileInfo(arguments).Length > 0, 5000));
            Assert.Equal("InetCpl.cpl,ClearMyTracksByProcess 276824066", File.ReadAllText(arguments).Trim());
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Internet Explorer");
        }
    }

    [Fact]
    public void ProcessesHandBackTheirExitCode()
    {
        // ExecuteProcess hands back the child's exit code, here 3 from "exit 3".
        Assert.Equal(3, AgentFunctions.ExecuteProcess("sh", "-c \"exit 3\"", null, null));
        // The third argument reaches the child as WinPERoot, and the shell test exits 0 only when
        // it equals "/pe".
        Assert.Equal(0, AgentFunctions.ExecuteProcess("sh", "-c \"test \\\"$WinPERoot\\\" = /pe\"", "/pe", null));
        // A program that cannot be started yields -2 instead of an exception.
        Assert.Equal(-2, AgentFunctions.ExecuteProcess("no-such-program-here", "", null, null));
    }

    [Fact]
    public void TempfileReplacesTheTarget()
    {
        string folder = Temp.Folder();
        string temp = Temp.File(folder, "temp.txt", "new");
        string target = Temp.File(folder, "target.txt", "old content");

        // The target holds exactly "new" afterwards, with nothing left over from the longer old
        // text.
        Assert.True(ServiceInterface.CopyTempfileToTarget(temp, target));
        Assert.Equal("new", File.ReadAllText(target));
        Assert.False(ServiceInterface.CopyTempfileToTarget(Path.Combine(folder, "missing.txt"), target));
    }
}
