using System;
using System.Globalization;
using System.IO;
using System.Threading;

/// <summary>
/// Temporary folders and files for the tests, and the culture the expected texts are written in.
/// </summary>
internal static class Temp
{
    public static string Folder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "FunctionCoreTests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static string File(string folder, string relativePath, string content = "content")
    {
        string path = Path.Combine(folder, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        System.IO.File.WriteAllText(path, content);
        return path;
    }

    public static void English()
    {
        Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
    }
}
