/*
 * Runs the built installer under Mono with /i, /u and an unknown switch against a fresh copy of
 * its folder. It then checks AgentSetting.ini, the machine Run value, the event log and the
 * folders left behind. The constructor restores the shipped ini and clears the Run value first, so
 * each test sees no startup entry until the installer writes one.
 */
using System;
using System.Diagnostics;
using System.IO;
using Intercom.SuperPrint;
using Microsoft.Win32;
using Xunit;

/// <summary>PrInstallerSource.exe /i and /u, run as the setup program runs them.</summary>
public class InstallerTests
{
    const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

    /// <summary>
    /// Besides the installer, its config and the stub, an empty MPEViewer.exe is placed so the Run
    /// value has a viewer to name; the folder then holds four files.
    /// </summary>
    static string InstallFolder()
    {
        string dir = TestEnv.NewFolder("install");
        foreach (string f in new[] { "PrInstallerSource.exe", "PrInstallerSource.exe.config", "libprstub.so" })
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f), Path.Combine(dir, f));
        }
        File.WriteAllText(Path.Combine(dir, "MPEViewer.exe"), "");
        return dir;
    }

    static object RunValue()
    {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RunKey))
        {
            return key.GetValue("Print Expert");
        }
    }

    public InstallerTests()
    {
        TestEnv.Installed();
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RunKey))
        {
            // Passing false lets the delete pass quietly when no value is there.
            key.DeleteValue("Print Expert", false);
        }
    }

    [Fact]
    public void InstallWritesIniRegistersStartupAndKeepsEventSource()
    {
        // The source exists before /i runs, so the test checks that install keeps it under the
        // MNPExp log.
        if (!EventLog.SourceExists("PrintExpertLog"))
        {
            EventLog.CreateEventSource("PrintExpertLog", "MNPExp");
        }
        string dir = InstallFolder();
        // An old value shows that /i overwrites InstalledFolder with its own folder.
        PrAPI.WritePrivateProfileString("SystemSetting", "InstalledFolder", "old", TestEnv.AgentIni);

        Assert.Equal(0, TestEnv.Run(Path.Combine(dir, "PrInstallerSource.exe"), "/i"));

        Assert.Equal(dir, TestEnv.Ini("InstalledFolder", TestEnv.AgentIni));
        Assert.Equal(Path.Combine(PrPath.BaseFolder, "EMF"), TestEnv.Ini("EmfFolder", TestEnv.AgentIni));
        // The Run value quotes the viewer path and appends /M=Startup.
        Assert.Equal("\"" + Path.Combine(dir, "MPEViewer.exe") + "\" /M=Startup", RunValue());
        Assert.Equal("MNPExp", EventLog.LogNameFromSourceName("PrintExpertLog", "."));
        Assert.Equal(dir, new PrAgentSettings().InstalledFolder);
    }

    [Fact]
    public void UninstallRemovesLogFoldersStartupAndFiles()
    {
        if (!EventLog.SourceExists("PrintExpertLog"))
        {
            EventLog.CreateEventSource("PrintExpertLog", "MNPExp");
        }
        string dir = InstallFolder();
        // An EmfFolder inside the base folder, with a file in it, is expected to be removed by /u.
        string shared = Path.Combine(PrPath.BaseFolder, "Shared");
        Directory.CreateDirectory(shared);
        File.WriteAllText(Path.Combine(shared, "000001.emf"), "");
        PrAPI.WritePrivateProfileString("SystemSetting", "EmfFolder", shared, TestEnv.AgentIni);
        foreach (string sub in new[] { "EMF", "Temporary", Path.Combine("Users", "someone") })
        {
            Directory.CreateDirectory(Path.Combine(PrPath.BaseFolder, sub));
            File.WriteAllText(Path.Combine(PrPath.BaseFolder, sub, "x.settings"), "");
        }
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RunKey, true))
        {
            // A startup entry written beforehand must be gone after uninstall.
            key.SetValue("Print Expert", "viewer");
        }

        Assert.Equal(0, TestEnv.Run(Path.Combine(dir, "PrInstallerSource.exe"), "/u"));

        Assert.False(EventLog.Exists("MNPExp"));
        Assert.False(Directory.Exists(shared));
        foreach (string sub in new[] { "EMF", "Temporary", "Users" })
        {
            Assert.False(Directory.Exists(Path.Combine(PrPath.BaseFolder, sub)), sub);
        }
        Assert.Null(RunValue());
        // Only the installer itself survives; its config, the stub and the viewer are deleted.
        Assert.Equal(new[] { "PrInstallerSource.exe" }, Array.ConvertAll(Directory.GetFiles(dir), Path.GetFileName));

        // Any user can change the ini, so EMF files outside the base folder are left alone.
        string outside = TestEnv.NewFolder("outsideemf");
        File.WriteAllText(Path.Combine(outside, "000001.emf"), "");
        PrAPI.WritePrivateProfileString("SystemSetting", "EmfFolder", outside, TestEnv.AgentIni);
        // A fresh install folder is needed because the first uninstall emptied the previous one.
        Assert.Equal(0, TestEnv.Run(Path.Combine(InstallFolder(), "PrInstallerSource.exe"), "/u"));
        Assert.True(File.Exists(Path.Combine(outside, "000001.emf")));
    }

    [Fact]
    public void OtherArgumentsDoNothing()
    {
        string dir = InstallFolder();
        string before = File.ReadAllText(TestEnv.AgentIni);

        Assert.Equal(0, TestEnv.Run(Path.Combine(dir, "PrInstallerSource.exe"), "/x"));

        Assert.Equal(before, File.ReadAllText(TestEnv.AgentIni));
        Assert.Null(RunValue());
        // The four files InstallFolder created are all still there.
        Assert.Equal(4, Directory.GetFiles(dir).Length);
    }
}
