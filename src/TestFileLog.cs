/*
 * Tests both FileLog styles: static LogToFileAppend calls that name the file each time, and a
 * FileLog instance made in Init and then written to. The Initialize button runs EnableFileLog,
 * Init and then both logging routines. Init must run before FrequentLogging, because log is null
 * until then.
 */
using System;
using UnityEngine;

/// <summary>
/// Test the file logging utility.
/// </summary>
public class TestFileLog : UniverseBehaviour
{
    private FileLog log;

    void Awake()
    {
        EnableFileLog();
    }

    [Button]
    void Initialize()
    {
        EnableFileLog();
        Init();
        RareLogging();
        FrequentLogging();
    }

    void RareLogging()
    {
        FileLog.LogToFileAppend("TestFileLog-my_rarely_used_log_file.txt", "Output to a log file 'my_log_file.txt' in project dir root");
        FileLog.LogToFileAppend("TestFileLog-my_rarely_used_log_file.txt", $"String interpolation example: x = {97.2f}");
    }

    void Init()
    {
        log = new FileLog("TestFileLog-my_log_file.txt");
    }

    void FrequentLogging()
    {
        log.Log("Output to a log file 'TestFileLog-my_log_file.txt' in project dir root");
        log.Log($"LogFormat example: x = {97.2f}");
    }
}
