using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

// Runs the program as its users do, one process per registry, and reads the report it prints.
public class ProgramTests
{
    private const string C2R = @"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\ClickToRun\Configuration]";
    /// <summary>
    /// The closing bracket is left off so each test can append a subkey name and "]" to form a full
    /// key header.
    /// </summary>
    private const string Uninstall = @"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

    // Starts the program with a fresh HOME that has no Desktop folder and the given .reg text
    // (null: no REGISTRY_FILE), reads until the 32-bit view's section is complete, and then
    // kills it, since it never exits by itself. whileOpen runs before the kill.
    private static (string Report, string Home) Run(string? reg, Action<Process>? whileOpen = null)
    {
        var home = Directory.CreateTempSubdirectory().FullName;
        var psi = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "OfficeCheck.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        // Only the child's environment changes. Dropping XDG_CONFIG_HOME lets user folders resolve
        // from the fresh HOME. Dropping REGISTRY_FILE keeps an inherited value from handing the
        // child a registry the test did not write.
        psi.Environment["HOME"] = home;
        psi.Environment.Remove("XDG_CONFIG_HOME");
        psi.Environment.Remove("REGISTRY_FILE");
        if (reg != null)
        {
            var file = Path.Combine(home, "test.reg");
            // The header line has no brackets and comes before any key, so Load passes over it.
            // Raw string literals drop their common indentation, and Load trims each line anyway.
            File.WriteAllText(file, "Windows Registry Editor Version 5.00\n\n" + reg);
            psi.Environment["REGISTRY_FILE"] = file;
        }

        using var process = Process.Start(psi)!;
        try
        {
            var lines = new List<string>();
            // Reading happens on a task so Wait can time out. The program stays open, so ReadLine
            // would block forever after the report instead of returning null.
            var reading = Task.Run(() =>
            {
                var in32 = false;
                while (process.StandardOutput.ReadLine() is { } line)
                {
                    lines.Add(line);
                    if (line == "-- Office (32-bit registry view) --") in32 = true;
                    else if (in32 && line == "") break;
                }
            });
            // A timeout fails here, and the finally block still kills the process.
            Assert.True(reading.Wait(TimeSpan.FromSeconds(30)), "no complete report");
            whileOpen?.Invoke(process);
            // The last collected line is the blank one. Joining and adding "\n" makes the text end
            // in "\n\n", which lets View find the end of the 32-bit section. It also gives the
            // exact text the Desktop test compares against the file.
            return (string.Join("\n", lines) + "\n", home);
        }
        finally
        {
            // Kill runs even when an assertion above throws, so no process outlives the test.
            process.Kill();
        }
    }

    // The lines from a view's heading up to the next blank line.
    private static string View(string report, string bits)
    {
        var start = report.IndexOf($"-- Office ({bits}-bit registry view) --", StringComparison.Ordinal);
        // A missing heading fails with the whole report as the message.
        Assert.True(start >= 0, report);
        return report.Substring(start, report.IndexOf("\n\n", start, StringComparison.Ordinal) - start);
    }

    [Fact]
    public void ClickToRunPlatformMarksAnInstall()
    {
        var (report, _) = Run($"""
            {C2R}
            "Platform"="x64"
            "ClientVersionToReport"="16.0.1000.1"
            "InstallPath"="C:\\Program Files\\Microsoft Office"
            "ProductReleaseIds"="O365ProPlusRetail"
            """);
        Assert.Contains("64-bit Office installed: True", report);
        Assert.Contains("32-bit Office installed: False", report);
        var view64 = View(report, "64");
        Assert.Contains("Version:       16.0.1000.1", view64);
        Assert.Contains("Bitness:       64-bit (x64)", view64);
        // The .reg text has doubled backslashes; TryReadString turns each pair into one, so the
        // report shows C:\Program Files.
        Assert.Contains(@"Install Path:  C:\Program Files\Microsoft Office", view64);
        Assert.Contains("(C2R ProductReleaseIds: O365ProPlusRetail)", view64);
        Assert.Contains("Installed: False", View(report, "32"));

        (report, _) = Run($"""
            {C2R}
            "Platform"=""
            "ClientVersionToReport"="16.0.1000.1"
            """);
        // An empty Platform value counts as no install, even though a version is present.
        Assert.Contains("No Office/Access installation detected.", report);
    }

    [Fact]
    public void InstallRootNewestFirstWithOutlookBitness()
    {
        // Every key sits under WOW6432Node. That is where the Registry32 view maps SOFTWARE, so
        // only the 32-bit view sees them.
        var (report, _) = Run("""
            [HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\Office\16.0\Common\InstallRoot]
            "Path"="C:\\Office16"
            [HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\Office\16.0\Outlook]
            "Bitness"="x86"
            [HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\Office\15.0\Common\InstallRoot]
            "Path"="C:\\Office15"
            [HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\Office\15.0\Outlook]
            "Bitness"="x64"
            """);
        var view32 = View(report, "32");
        Assert.Contains("Version:       16.0", view32);
        // Version 16.0 wins over 15.0, and the bitness comes from 16.0's own Outlook key (x86),
        // not from 15.0's x64.
        Assert.Contains("Bitness:       32-bit (x86)", view32);
        Assert.Contains(@"Install Path:  C:\Office16", view32);
        Assert.Contains("Installed: False", View(report, "64"));
        Assert.Contains("32-bit Office installed: True", report);
        Assert.Contains("64-bit Office installed: False", report);
    }

    [Fact]
    public void AccessBinaryAndEditions()
    {
        var exe = Path.Combine(Directory.CreateTempSubdirectory().FullName, "MSACCESS.EXE");
        // An empty file is enough, since only its presence at the App Paths default value matters
        // here.
        File.WriteAllText(exe, "");
        // The Click-to-Run key comes last, so ProductReleaseIds can be added to it.
        var appPath = $"""
            [HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\MSACCESS.EXE]
            @="{exe}"
            {C2R}
            "Platform"="x64"

            """;

        // AccessRuntimeRetail among the release ids yields the Runtime edition.
        var (report, _) = Run(appPath + "\"ProductReleaseIds\"=\"O365ProPlusRetail,AccessRuntimeRetail\"");
        var view64 = View(report, "64");
        Assert.Contains("Access Installed: True", view64);
        Assert.Contains("Access Edition: Access Runtime", view64);
        Assert.Contains("Access Path:    " + exe, view64);

        (report, _) = Run(appPath + $"""
            {Uninstall}\Access]
            "DisplayName"="Microsoft Access 2016"
            """);
        // With no release ids, an Uninstall entry named Microsoft Access yields Full Access.
        Assert.Contains("Access Edition: Full Access", View(report, "64"));

        (report, _) = Run(appPath + $"""
            "ProductReleaseIds"="AccessRuntimeRetail"
            {Uninstall}\Access]
            "DisplayName"="Microsoft Access 2019"
            """);
        // A runtime release id together with a full Access Uninstall entry yields both editions.
        Assert.Contains("Access Edition: Both (Full + Runtime)", View(report, "64"));

        // Names that merely hold "Access" belong to no Access application.
        (report, _) = Run($"""
            {C2R}
            "Platform"="x64"
            {Uninstall}\Engine]
            "DisplayName"="Microsoft Access database engine 2016 (English)"
            {Uninstall}\Tool]
            "DisplayName"="Accessibility Insights for Windows"
            """);
        Assert.Contains("Access Installed: False", View(report, "64"));
    }

    [Fact]
    public void VersionFallsBackToUninstallThenFiles()
    {
        var (report, _) = Run($"""
            {C2R}
            "Platform"="x64"
            {Uninstall}\Office]
            "DisplayName"="Microsoft Office Professional Plus 2016"
            "DisplayVersion"="16.0.4266.1001"
            """);
        // The Click-to-Run key has no version, so the Uninstall entry's DisplayVersion is
        // reported.
        Assert.Contains("Version:       16.0.4266.1001", View(report, "64"));

        // A .NET assembly carries a real ProductVersion, as MSACCESS.EXE does on Windows.
        var folder = Directory.CreateTempSubdirectory().FullName;
        var exe = Path.Combine(folder, "MSACCESS.EXE");
        File.Copy(typeof(FactAttribute).Assembly.Location, exe);
        var expected = FileVersionInfo.GetVersionInfo(exe).ProductVersion;
        Assert.False(string.IsNullOrWhiteSpace(expected));

        (report, _) = Run($"""
            {C2R}
            "Platform"="x64"
            "InstallPath"="{folder}"
            """);
        // The version here can only come from MSACCESS.EXE in InstallPath, read through its file
        // version info.
        Assert.Contains("Version:       " + expected, View(report, "64"));
    }

    [Fact]
    public void SummaryWithNothingOrAccessAlone()
    {
        var (report, _) = Run(null);
        Assert.Contains("No Office/Access installation detected.", report);
        Assert.Contains("Installed: False", View(report, "64"));

        (report, _) = Run($"""
            {Uninstall}\Runtime]
            "DisplayName"="Microsoft Access Runtime 2016"
            """);
        // An Access Runtime entry alone counts as detected, but no Platform or Outlook bitness
        // exists to place it in a view.
        Assert.Contains("(Office/Access detected, but bitness could not be determined.)", report);
        Assert.DoesNotContain("No Office/Access installation detected.", report);
    }

    [Fact]
    public void DesktopCopyHoldsTheReportAndItsFolderIsMade()
    {
        var (report, home) = Run(null);
        var copy = Path.Combine(home, "Desktop", $"MSOBitVersion-{Environment.UserName}.txt");
        // The copy must match the printed text exactly, up to the end of the 32-bit section. This
        // also shows the Desktop folder was created, since the fresh HOME lacked it.
        Assert.Equal(report, File.ReadAllText(copy));
    }

    [Fact]
    public void StaysOpenAfterTheReport()
    {
        // If the process is still running a second after the full report, it is waiting rather
        // than exiting; Run's finally block then ends it.
        Run(null, process => Assert.False(process.WaitForExit(1000)));
    }
}
