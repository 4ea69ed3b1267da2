using System;
using System.Diagnostics;
using System.IO;
using Intercom.SuperPrint;

/// <summary>
/// The machine state every test starts from: the event log kept in a folder, and the base folder
/// holding AgentSetting.ini as an install leaves it.
/// </summary>
static class TestEnv
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "printexpert-tests");
    public static readonly string EventLogFolder = Path.Combine(Root, "eventlog");
    public static readonly string Repo = FindRepo();
    public static readonly string IsdkIni = Path.Combine(Root, "isdk.ini");
    public static string AgentIni { get { return Path.Combine(PrPath.BaseFolder, "AgentSetting.ini"); } }

    static TestEnv()
    {
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLogFolder);
        Environment.SetEnvironmentVariable("ISDK_SETTINGS", IsdkIni);
    }

    static string FindRepo()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "PrintExpert.sln")))
        {
            dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        }
        return dir;
    }

    /// <summary>Base folder with the shipped AgentSetting.ini, InstalledFolder filled as /i does.</summary>
    public static void Installed()
    {
        Directory.CreateDirectory(PrPath.BaseFolder);
        File.Copy(Path.Combine(Repo, "SuperPrint", "AgentSetting.ini"), AgentIni, true);
        PrAPI.WritePrivateProfileString("SystemSetting", "InstalledFolder", AppDomain.CurrentDomain.BaseDirectory, AgentIni);
    }

    public static string Ini(string key, string file)
    {
        return Ini("SystemSetting", key, file);
    }

    public static string Ini(string section, string key, string file)
    {
        var sb = new System.Text.StringBuilder(1024);
        PrAPI.GetPrivateProfileString(section, key, "", sb, (uint)sb.Capacity, file);
        return sb.ToString();
    }

    /// <summary>A minimal EMF page (header and end record) whose bounds are left, top, right, bottom.</summary>
    public static string Emf(string path, int left, int top, int right, int bottom)
    {
        using (var w = new BinaryWriter(File.Create(path)))
        {
            foreach (int v in new[] { 1, 88, left, top, right, bottom, 0, 0, (right - left) * 26, (bottom - top) * 26, 0x464D4520, 0x10000, 108, 2, 1, 0, 0, 0, 1024, 768, 271, 203, 14, 20, 0, 16, 20 })
            {
                w.Write(v);
            }
        }
        return path;
    }

    public static string NewFolder(string name)
    {
        string dir = Path.Combine(Root, name);
        if (Directory.Exists(dir))
        {
            Directory.Delete(dir, true);
        }
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Runs a program of the build under Mono, as the setup program or the driver would.</summary>
    public static int Run(string exe, string args)
    {
        var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args) { UseShellExecute = false };
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        psi.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + EventLogFolder;
        psi.EnvironmentVariables["SystemRoot"] = Path.Combine(Repo, "stubs", "windows");
        using (Process p = Process.Start(psi))
        {
            p.WaitForExit();
            return p.ExitCode;
        }
    }
}
