/*
 * Stand-in for the maker's kit (stubs/FortuneKit): looks at the PC the program runs on — OS,
 * processor count, memory, free disk space and whether the program's data folder (under the local
 * application-data folder) can be written. Each reading that fails is reported as unknown; the
 * probe itself never throws, on Windows or Linux.
 */
using System.Runtime.InteropServices;

namespace FortuneKit.Diagnostics;

/// <summary>動作環境の測定結果。</summary>
/// <param name="OperatingSystem">OS の説明。</param>
/// <param name="ProcessorCount">論理プロセッサ数。</param>
/// <param name="TotalMemoryBytes">使えるメモリ（バイト。不明なら 0）。</param>
/// <param name="FreeDiskBytes">データフォルダのドライブの空き容量（バイト。不明なら -1）。</param>
/// <param name="DataFolder">データフォルダ。</param>
/// <param name="DataFolderWritable">データフォルダに書き込めるか。</param>
public sealed record EnvironmentSnapshot(
    string OperatingSystem,
    int ProcessorCount,
    long TotalMemoryBytes,
    long FreeDiskBytes,
    string DataFolder,
    bool DataFolderWritable);

/// <summary>動作環境を調べる。</summary>
public interface IEnvironmentProbe
{
    /// <summary>今の動作環境を調べる（例外を投げない）。</summary>
    EnvironmentSnapshot Probe();
}

/// <summary>この PC の動作環境を調べる。</summary>
public sealed class SystemEnvironmentProbe : IEnvironmentProbe
{
    private readonly string _dataFolder;

    /// <summary>アプリ名（データフォルダ名）を受け取る。</summary>
    public SystemEnvironmentProbe(string appName)
    {
        var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        _dataFolder = Path.Combine(string.IsNullOrEmpty(root) ? Path.GetTempPath() : root, appName);
    }

    /// <inheritdoc />
    public EnvironmentSnapshot Probe() => new(
        RuntimeInformation.OSDescription,
        Environment.ProcessorCount,
        TotalMemory(),
        FreeDisk(_dataFolder),
        _dataFolder,
        IsWritable(_dataFolder));

    private static long TotalMemory()
    {
        try
        {
            return Math.Max(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes, 0);
        }
        catch (Exception)
        {
            return 0;
        }
    }

    private static long FreeDisk(string folder)
    {
        try
        {
            var root = Path.GetPathRoot(Path.GetFullPath(folder));
            return string.IsNullOrEmpty(root) ? -1 : new DriveInfo(root).AvailableFreeSpace;
        }
        catch (Exception)
        {
            return -1;
        }
    }

    /// <summary>Creates the folder if needed and writes, then deletes, a small file in it.</summary>
    private static bool IsWritable(string folder)
    {
        try
        {
            Directory.CreateDirectory(folder);
            var probe = Path.Combine(folder, ".write-test-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(probe, "ok");
            File.Delete(probe);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
