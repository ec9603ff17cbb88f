using System;
using System.IO;

/// <summary>
/// Appends text lines to a log file; a relative file name is taken from the working directory (the
/// project root in the editor).
/// </summary>
public class FileLog
{
    private readonly string path;

    public FileLog(string file)
    {
        path = Path.GetFullPath(file);
        // A new log starts empty; later lines are appended.
        File.WriteAllText(path, string.Empty);
    }

    public void Log(string text)
    {
        File.AppendAllText(path, text + Environment.NewLine);
    }

    public static void LogToFileAppend(string file, string text)
    {
        File.AppendAllText(Path.GetFullPath(file), text + Environment.NewLine);
    }
}
