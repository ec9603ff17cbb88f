using UnityEngine;

/// <summary>
/// Project-wide component base. Adds a per-component file log: while enabled, the universe events
/// this component triggers (and anything passed to LogToFile) are appended, time-stamped, to its
/// own log file "&lt;Type&gt;-&lt;object name&gt;.log".
/// </summary>
public class UniverseBehaviour : MonoBehaviour
{
    private FileLog _fileLog;

    public bool IsFileLogEnabled => _fileLog != null;

    protected void EnableFileLog()
    {
        if (_fileLog == null)
        {
            _fileLog = new FileLog(GetType().Name + "-" + name + ".log");
            LogToFile("File log enabled");
        }
    }

    protected void DisableFileLog()
    {
        if (_fileLog != null)
        {
            LogToFile("File log disabled");
            _fileLog = null;
        }
    }

    /// <summary>
    /// Appends a line with the frame number and game time; does nothing while the log is off.
    /// </summary>
    public void LogToFile(string message)
    {
        if (_fileLog != null)
        {
            _fileLog.Log("[" + Time.frameCount + " " + Time.time.ToString("F3") + "] " + message);
        }
    }
}
