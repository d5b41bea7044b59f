using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ResticRunner;

/// <summary>
/// Implemented by <see cref="ResticProc"/>.
/// </summary>
public interface IResticProc;

/// <summary>
/// Keeps the started restic processes so that none outlives this process: those still running
/// when it exits are killed.
/// </summary>
internal static class ChildProcessTracker
{
    private static readonly List<Process> Processes = [];

    static ChildProcessTracker()
    {
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            lock (Processes)
            {
                foreach (Process process in Processes.Where(IsRunning))
                {
                    process.Kill(true);
                }
            }
        };
    }

    public static void AddProcess(Process process)
    {
        lock (Processes)
        {
            Processes.RemoveAll(p => !IsRunning(p));
            Processes.Add(process);
        }
    }

    // A disposed process no longer answers HasExited; it has been waited for.
    private static bool IsRunning(Process process)
    {
        try
        {
            return !process.HasExited;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }
}

internal static class InternalResticUtils
{
    // "-rw-r--r--     0     0      8 2026-12-13 16:06:43 /data/a.txt": mode, uid, gid, size,
    // local modification time, path (which may hold spaces).
    private static readonly Regex FindLine = new(@"^\S+\s+\d+\s+\d+\s+(?<size>\d+)\s+(?<time>\d{4}-\d\d-\d\d \d\d:\d\d:\d\d) (?<path>.+)$");

    public static (long, DateTimeOffset, string) ParseFindLine(string line)
    {
        Match match = FindLine.Match(line);
        if (!match.Success)
        {
            throw new FormatException($"Not a line of restic find -l: {line}");
        }

        return (long.Parse(match.Groups["size"].Value, CultureInfo.InvariantCulture),
            DateTimeOffset.ParseExact(match.Groups["time"].Value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal),
            match.Groups["path"].Value);
    }
}

internal static class DebugHandler
{
    /// <summary>
    /// Writes a failed condition to the debug output and goes on.
    /// </summary>
    public static void Assert(bool condition, string message)
    {
        if (!condition)
        {
            Debug.WriteLine($"Assertion failed: {message}");
        }
    }
}
