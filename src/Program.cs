/*
 * Reports whether 32-bit or 64-bit Office and Access are installed by reading the local machine
 * registry twice, once through each registry view, and probing executables on disk. DetectOffice
 * gathers one OfficeInfo per view from several sources: the Click-to-Run configuration, the
 * per-version InstallRoot keys, the uninstall lists and file product versions. Main merges the two
 * records into a summary, then prints each view in detail. All console output goes through
 * TeeTextWriter, which also copies it to a text file on the desktop. The process then blocks until
 * it is killed from outside.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.IO;
using System.Threading;

/// <summary>
/// Everything is static and shares no mutable state; each detection helper opens its own registry
/// base key for the view it is given.
/// </summary>
internal static class Program
{
    // ===========================
    // OFFICE PRESENCE + VERSION + BITNESS (32/64)
    // ===========================

    // ===========================
    // ENTRY + HELPERS
    // ===========================

    [SuppressMessage("ReSharper", "UnusedParameter.Local")]
    private static void Main()
    {
        // Both views are probed before output is redirected, so detection writes nothing to the
        // console or the file.
        var info64 = DetectOffice(RegistryView.Registry64);
        var info32 = DetectOffice(RegistryView.Registry32);

        // DoNotVerify gives the desktop's path even when that folder is missing; the default check
        // would give "" instead, which CreateDirectory below rejects.
        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory,
            Environment.SpecialFolderOption.DoNotVerify);

        var userName = Environment.UserName;
        
        // Clean filename
        var invalid = Path.GetInvalidFileNameChars();
        // Each character that is invalid in a file name becomes an underscore; for example "x/y"
        // gives "x_y", and the file becomes "MSOBitVersion-x_y.txt".
        var safeUser = new string(userName.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        // An empty or whitespace-only user name would leave a bare "MSOBitVersion-.txt", so a
        // fixed placeholder takes its place.
        if (string.IsNullOrWhiteSpace(safeUser)) safeUser = "User";
        var saveName = $"MSOBitVersion-{safeUser}.txt";
        var autoSavePath = Path.Combine(desktop, saveName);

        // Creating the desktop folder first lets the StreamWriter below open its file even when
        // DoNotVerify returned a folder that does not exist yet.
        Directory.CreateDirectory(Path.GetDirectoryName(autoSavePath)!);

        var original = Console.Out;
        // append: false overwrites any report left by an earlier run. AutoFlush keeps the file
        // current after every write, because the writer is never disposed and the process ends
        // only when it is terminated.
        var fileWriter = new StreamWriter(autoSavePath, append: false) { AutoFlush = true };
        // From here on every Console.WriteLine reaches both the original console and the file; the
        // original writer is kept so the console still shows the text.
        Console.SetOut(new TeeTextWriter(original, fileWriter));
        
        Console.WriteLine("=== Microsoft Office Installation Check ===\n");
        Console.WriteLine("(Saving a copy to: " + autoSavePath + ")\n");

        Console.WriteLine("\n=== Summary ===");

        // A bitness counts as present if either view's Office record reports it.
        var has64 =
            (info64.Installed && info64.Bitness == Bitness.x64) ||
            (info32.Installed && info32.Bitness == Bitness.x64);

        var has32 =
            (info64.Installed && info64.Bitness == Bitness.x86) ||
            (info32.Installed && info32.Bitness == Bitness.x86);

        // Fallback: if Access exists, try to get bitness even if bit was unknown.
        var accessIs64 =
            (info64.AccessInstalled && info64.AccessBitness == Bitness.x64 && !string.IsNullOrWhiteSpace(info64.AccessPath)) ||
            (info32.AccessInstalled && info32.AccessBitness == Bitness.x64 && !string.IsNullOrWhiteSpace(info32.AccessPath));

        var accessIs32 =
            (info64.AccessInstalled && info64.AccessBitness == Bitness.x86 && !string.IsNullOrWhiteSpace(info64.AccessPath)) ||
            (info32.AccessInstalled && info32.AccessBitness == Bitness.x86 && !string.IsNullOrWhiteSpace(info32.AccessPath));

        has64 = has64 || accessIs64;
        has32 = has32 || accessIs32;

        Console.WriteLine($"64-bit Office installed: {has64}");
        Console.WriteLine($"32-bit Office installed: {has32}");

        var anyDetected =
            info64.Installed || info32.Installed ||
            info64.AccessInstalled || info32.AccessInstalled;

        // Once Office is installed, InferBitnessFromPaths always leaves its bitness at x86 or x64,
        // so this message can only appear when the only evidence in both views is Access with no
        // usable bitness.
        if (anyDetected && !has64 && !has32)
            Console.WriteLine("(Office/Access detected, but bitness could not be determined.)");
        else if (!anyDetected)
            Console.WriteLine("\nNo Office/Access installation detected.");

        Console.WriteLine("\n=== === ===\n");

        PrintOffice("Office (64-bit registry view)", info64);
        PrintOffice("Office (32-bit registry view)", info32);

        // Ctrl+C is read as input instead of ending the process, and the event is never set, so
        // WaitOne blocks forever and keeps the window and its output visible until the process is
        // closed from outside.
        Console.TreatControlCAsInput = true;
        using var keepOpen = new ManualResetEvent(false);
        keepOpen.WaitOne();
    }

    /// <summary>
    /// Prints one view's record. Access details are nested under Installed, so a view where only
    /// Access evidence was found shows just "Installed: False" here and appears only in the
    /// summary.
    /// </summary>
    private static void PrintOffice(string title, OfficeInfo info)
    {
        Console.WriteLine("-- " + title + " --");
        Console.WriteLine($"Installed: {info.Installed}");

        if (info.Installed)
        {
            Console.WriteLine("  Version:       " + (info.VersionFound ?? "(unknown)"));
            Console.WriteLine("  Bitness:       " + ToText(info.Bitness));
            Console.WriteLine("  Install Path:  " + (info.InstallPath ?? "(unknown)"));

            Console.WriteLine($"  Access Installed: {info.AccessInstalled}");
            if (info.AccessInstalled)
            {
                Console.WriteLine("    Access Bitness: " + ToText(info.AccessBitness));
                Console.WriteLine("    Access Edition: " + EditionText(info.AccessEdition));
                Console.WriteLine("    Access Path:    " + (info.AccessPath ?? "(unknown)"));
            }

            if (!string.IsNullOrWhiteSpace(info.C2R_ProductReleaseIds))
                Console.WriteLine("  (C2R ProductReleaseIds: " + info.C2R_ProductReleaseIds + ")");
        }

        Console.WriteLine();
    }

    /// <summary>
    /// Any value other than x86 or x64, including Unknown, is shown as "Unknown".
    /// </summary>
    private static string ToText(Bitness b) =>
        b switch { Bitness.x86 => "32-bit (x86)", Bitness.x64 => "64-bit (x64)", _ => "Unknown" };

    private static string EditionText(AccessEdition e) =>
        e switch
        {
            AccessEdition.Full => "Full Access",
            AccessEdition.Runtime => "Access Runtime",
            AccessEdition.Both => "Both (Full + Runtime)",
            _ => "Unknown"
        };

    // ===========================
    // CORE DETECTION
    // ===========================

    private static readonly string[] OfficeVersions =
    {
        "16.0", // Office 2016/2019/2021/365 (version folder)
        "15.0", // Office 2013
        "14.0", // Office 2010
        "12.0"  // Office 2007
    };

    /// <summary>
    /// Returns current unchanged when it is already known; otherwise it always returns x86 or x64,
    /// never Unknown. The Program Files (x86) prefix is checked first because "C:\Program Files
    /// (x86)\..." also starts with "C:\Program Files"; if the order were reversed, that path would
    /// be taken as x64. A path that matches neither folder, or a missing path, falls back on the
    /// view: Registry32 gives x86 and Registry64 gives x64.
    /// </summary>
    private static Bitness InferBitnessFromPaths(Bitness current, string? installPath, RegistryView view)
    {
        if (current != Bitness.Unknown) return current;
        if (!string.IsNullOrWhiteSpace(installPath))
        {
            var pf86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            var pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            if (!string.IsNullOrEmpty(pf86) && installPath.StartsWith(pf86, StringComparison.OrdinalIgnoreCase))
                return Bitness.x86;

            if (!string.IsNullOrEmpty(pf) && installPath.StartsWith(pf, StringComparison.OrdinalIgnoreCase))
                return Bitness.x64;
        }

        // If we're enumerating the 32-bit hive on a 64-bit OS, it implies WOW6432 checks => likely x86.
        if (view != RegistryView.Registry64)
            return Bitness.x86;

        return Bitness.x64;
    }

    /// <summary>
    /// Uses the same prefix test as InferBitnessFromPaths, with the x86 folder checked first for
    /// the same reason. It does not fall back on a view, so a path outside both Program Files
    /// folders stays Unknown.
    /// </summary>
    private static Bitness InferAccessBitnessFromPath(string? accessExePath)
    {
        if (string.IsNullOrWhiteSpace(accessExePath)) return Bitness.Unknown;

        try
        {
            var pf86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            var pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            if (!string.IsNullOrEmpty(pf86) && accessExePath.StartsWith(pf86, StringComparison.OrdinalIgnoreCase))
                return Bitness.x86;

            if (!string.IsNullOrEmpty(pf) && accessExePath.StartsWith(pf, StringComparison.OrdinalIgnoreCase))
                return Bitness.x64;
        }
        catch { }

        return Bitness.Unknown;
    }

    // ===========================
    // VERSION HELPERS
    // ===========================

    private static string? TryGetFileProductVersion(string? path)
    {
        try
        {
            // File.Exists returns false for null or empty paths, so those give null without
            // reaching GetVersionInfo. Any exception, such as a denied read, also ends in null.
            if (File.Exists(path))
            {
                return FileVersionInfo.GetVersionInfo(path).ProductVersion;
            }
        }
        catch { }
        return null;
    }

    private static string? TryGetOfficeVersionFromFiles(string? installPath, string? accessPath)
    {
        // Candidates are tried in list order: the Access executable first, then the files in the
        // Office install folder.
        var candidates = new List<string>();

        if (!string.IsNullOrWhiteSpace(accessPath))
            candidates.Add(accessPath);

        if (!string.IsNullOrWhiteSpace(installPath))
        {
            candidates.Add(Path.Combine(installPath, "MSACCESS.EXE"));
            candidates.Add(Path.Combine(installPath, "WINWORD.EXE"));
            candidates.Add(Path.Combine(installPath, "EXCEL.EXE"));
            candidates.Add(Path.Combine(installPath, "MSO.DLL"));
            candidates.Add(Path.Combine(installPath, "OfficeClickToRun.exe"));
        }

        // Select is lazy, so files are read only until the first non-blank ProductVersion is
        // found. That version is returned, and the later candidates are never opened.
        foreach (var picked in candidates.Select(path => TryGetFileProductVersion(path)).Where(v => !string.IsNullOrWhiteSpace(v)))
        {
            return picked;
        }

        return null;
    }

    /// <summary>
    /// Returns the DisplayVersion of the first uninstall entry, in enumeration order, whose
    /// DisplayName names Office, Microsoft 365 or Access. Entries lacking either value are skipped.
    /// Any registry error ends the search with null.
    /// </summary>
    private static string? TryGetOfficeDisplayVersionFromUninstall(RegistryView view)
    {
        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
            string[] uninstallRoots =
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
            };

            foreach (var root in uninstallRoots)
            {
                using var uninstall = baseKey.OpenSubKey(root);
                if (uninstall == null) continue;

                foreach (var subName in uninstall.GetSubKeyNames())
                {
                    using var app = uninstall.OpenSubKey(subName);
                    var display = app?.GetValue("DisplayName") as string;
                    var ver = app?.GetValue("DisplayVersion") as string;
                    if (string.IsNullOrWhiteSpace(display) || string.IsNullOrWhiteSpace(ver)) continue;

                    // "Microsoft Access" must begin the name, while the other phrases may appear
                    // anywhere in it.
                    if (display.IndexOf("Microsoft Office", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        display.IndexOf("Microsoft 365", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        display.StartsWith("Microsoft Access", StringComparison.OrdinalIgnoreCase) ||
                        display.IndexOf("Access Runtime", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return ver;
                    }
                }
            }
        }
        catch { }

        return null;
    }

    // ===========================
    // OFFICE DETECTION
    // ===========================

    private static OfficeInfo DetectOffice(RegistryView view)
    {
        // The result is built up from several sources in turn. Later steps fill only what earlier
        // ones left empty, except that a recognised Outlook Bitness value replaces the bitness.
        var installed = false;
        string? versionFound = null;
        string? installPath = null;
        var bitness = Bitness.Unknown;

        // ---------- Click-to-Run ----------
        string? c2rProductReleaseIds = null;

        using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
        using (var cfg = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Office\ClickToRun\Configuration"))
        {
            if (cfg != null)
            {
                var platform = cfg.GetValue("Platform") as string;
                var clientVer = cfg.GetValue("ClientVersionToReport") as string
                                ?? cfg.GetValue("VersionToReport") as string;
                var cfgPath = cfg.GetValue("InstallPath") as string;
                c2rProductReleaseIds = cfg.GetValue("ProductReleaseIds") as string;

                // A non-blank Platform value is the only thing that marks a Click-to-Run install.
                // Without it, the version, path and bitness read above are discarded, though
                // ProductReleaseIds is kept.
                if (!string.IsNullOrWhiteSpace(platform))
                {
                    installed = true;
                    // Only "x64" and "x86" are recognised, ignoring case. Any other Platform value
                    // marks the install but leaves the bitness Unknown for the path inference
                    // below.
                    bitness = platform.Equals("x64", StringComparison.OrdinalIgnoreCase) ? Bitness.x64 :
                              platform.Equals("x86", StringComparison.OrdinalIgnoreCase) ? Bitness.x86 :
                              Bitness.Unknown;

                    versionFound = clientVer ?? versionFound;
                    installPath = cfgPath ?? installPath;
                }
            }
        }

        // ---------- Fallback: Office version roots ----------
        using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
        {
            // Versions are tried newest first, and the first one with a non-blank InstallRoot Path
            // ends the loop.
            foreach (var vkey in OfficeVersions)
            {
                using var root = baseKey.OpenSubKey($@"SOFTWARE\Microsoft\Office\{vkey}\Common\InstallRoot");
                var rootPath = root?.GetValue("Path") as string;

                if (!string.IsNullOrWhiteSpace(rootPath))
                {
                    installed = true;
                    // ??= keeps a Click-to-Run path and version when they are present. Otherwise
                    // the version becomes the key name, for example "16.0".
                    installPath ??= rootPath;
                    versionFound ??= vkey;

                    using var outlook = baseKey.OpenSubKey($@"SOFTWARE\Microsoft\Office\{vkey}\Outlook");
                    var bitStr = outlook?.GetValue("Bitness") as string;
                    if (!string.IsNullOrWhiteSpace(bitStr))
                    {
                        // A recognised Outlook Bitness overrides any bitness taken from
                        // Click-to-Run, while an unrecognised value keeps the current one.
                        bitness = bitStr.Equals("x64", StringComparison.OrdinalIgnoreCase) ? Bitness.x64 :
                                  bitStr.Equals("x86", StringComparison.OrdinalIgnoreCase) ? Bitness.x86 :
                                  bitness;
                    }

                    break; // one is enough
                }
            }
        }

        // Inference runs only for a detected install, so a view with no Office keeps
        // Bitness.Unknown.
        if (installed)
            bitness = InferBitnessFromPaths(bitness, installPath, view);

        // ---------- Access ----------
        (bool accessInstalled, Bitness accessBitness, string? accessPath) = DetectAccessBinary(view, installPath);

        (var c2rAccessRuntime, var c2rFullAccess, string? c2rRaw) = GetAccessPresence_C2R(view);
        // The same configuration value is read again here; a non-blank copy replaces the earlier
        // one.
        if (!string.IsNullOrWhiteSpace(c2rRaw))
            c2rProductReleaseIds = c2rRaw;

        (var msiRuntime, var msiFullGuess) = GetAccessPresence_MSI(view);

        // Either source can report each edition. For example, a Click-to-Run full Access together
        // with an MSI runtime entry gives Both.
        var hasRuntime = c2rAccessRuntime || msiRuntime;
        var hasFull = c2rFullAccess || msiFullGuess;

        var accessEdition =
            (hasRuntime && hasFull) ? AccessEdition.Both :
            hasFull ? AccessEdition.Full :
            hasRuntime ? AccessEdition.Runtime :
            AccessEdition.Unknown;

        // Access counts as present on any single piece of evidence, so AccessInstalled can be true
        // while AccessPath is null.
        var accessAnyEvidence = accessInstalled || hasRuntime || hasFull;

        // DetectAccessBinary always reports Unknown bitness, so every found executable has its
        // bitness inferred from its path here.
        if (accessInstalled && accessBitness == Bitness.Unknown)
            accessBitness = InferAccessBitnessFromPath(accessPath);

        // Version fallbacks run in order: Click-to-Run version, InstallRoot key name, uninstall
        // DisplayVersion, then a file ProductVersion. Each one runs only if all before it gave
        // nothing, and they run even when no Office install was found.
        if (string.IsNullOrWhiteSpace(versionFound))
            versionFound = TryGetOfficeDisplayVersionFromUninstall(view);

        if (string.IsNullOrWhiteSpace(versionFound))
            versionFound = TryGetOfficeVersionFromFiles(installPath, accessPath);

        // Evidence without a known edition can only come from a found executable, and that case is
        // reported as full Access.
        if (accessAnyEvidence && accessEdition == AccessEdition.Unknown)
            accessEdition = AccessEdition.Full;

        return new OfficeInfo(
            Installed: installed,
            Bitness: bitness,
            VersionFound: versionFound,
            InstallPath: installPath,

            AccessInstalled: accessAnyEvidence,
            AccessBitness: accessBitness,
            AccessPath: accessPath,
            AccessEdition: accessEdition,

            C2R_ProductReleaseIds: c2rProductReleaseIds
        );
    }

    [SuppressMessage("ReSharper", "ParameterOnlyUsedForPreconditionCheck.Local")]
    private static (bool accessInstalled, Bitness bitness, string? path) DetectAccessBinary(
        RegistryView view,
        string? officeInstallPath)
    {
        // Sources are tried in order until one yields an executable that exists on disk: the App
        // Paths entry, each version's Access InstallRoot, the Office install folder, then that
        // folder's parent. It reports only presence and path, and the bitness is always Unknown.
        string? accessExePath = null;

        using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
        {
            // Classic "App Paths" for MSACCESS.EXE
            using (var k = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\MSACCESS.EXE"))
            {
                // GetValue(null) reads the key's default value, which holds the executable's full
                // path.
                var p = k?.GetValue(null) as string;
                if (!string.IsNullOrWhiteSpace(p) && File.Exists(p))
                    accessExePath = p;
            }

            // Office-version-specific Access InstallRoot (MSI-era / some C2R versions)
            if (accessExePath == null)
            {
                foreach (var vkey in OfficeVersions)
                {
                    using var k = hklm.OpenSubKey($@"SOFTWARE\Microsoft\Office\{vkey}\Access\InstallRoot");
                    var p = k?.GetValue("Path") as string;
                    if (string.IsNullOrWhiteSpace(p)) continue;

                    var exe = Path.Combine(p, "MSACCESS.EXE");
                    if (File.Exists(exe))
                    {
                        accessExePath = exe;
                        break;
                    }
                }
            }
        }

        // Fallback: derive likely Office install dir from Office InstallPath.
        if (accessExePath == null && !string.IsNullOrWhiteSpace(officeInstallPath))
        {
            var exe = Path.Combine(officeInstallPath, "MSACCESS.EXE");
            if (File.Exists(exe)) accessExePath = exe;

            if (accessExePath == null)
            {
                // The parent folder is the last place tried. For example, an install path of
                // "...\root\Office16" leads to "...\root\MSACCESS.EXE".
                var parent = Directory.GetParent(officeInstallPath)?.FullName;
                if (!string.IsNullOrWhiteSpace(parent))
                {
                    exe = Path.Combine(parent, "MSACCESS.EXE");
                    if (File.Exists(exe)) accessExePath = exe;
                }
            }
        }

        if (accessExePath == null)
            return (false, Bitness.Unknown, null);

        return (true, Bitness.Unknown, accessExePath);
    }

    /// <summary>
    /// Returns the raw ProductReleaseIds string, or null when it is missing or blank. For example,
    /// "O365ProPlusRetail,AccessRuntimeRetail" gives runtime true and full false, because the first
    /// id does not contain "Access".
    /// </summary>
    private static (bool runtimeDetected, bool fullAccessDetected, string? raw) GetAccessPresence_C2R(RegistryView view)
    {
        using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
        using var cfg = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Office\ClickToRun\Configuration");
        var raw = cfg?.GetValue("ProductReleaseIds") as string;

        if (string.IsNullOrWhiteSpace(raw))
            return (false, false, null);

        // Commas and semicolons both separate ids. Empty pieces are dropped, so "AccessRetail;;"
        // yields one id.
        var ids = raw.Split(new[] { ',', ';' }, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                     .Select(s => s.Trim())
                     .ToArray();

        // Treat AccessRuntimeRetail as runtime; treat Access* (non-runtime) as full.
        var hasRuntime = ids.Any(s => s.Equals("AccessRuntimeRetail", StringComparison.OrdinalIgnoreCase));

        // The runtime id is rejected by IsFullAccessProductId, so it counts only toward the
        // runtime flag, never toward full Access.
        var hasFull = ids.Any(IsFullAccessProductId);

        return (hasRuntime, hasFull, raw);
    }

    /// <summary>
    /// An id must contain "Access", ignoring case, and must not be exactly AccessRuntimeRetail.
    /// </summary>
    private static bool IsFullAccessProductId(string id)
    {
        if (id.Equals("AccessRuntimeRetail", StringComparison.OrdinalIgnoreCase))
            return false;

        // Must be Access-related.
        if (id.IndexOf("Access", StringComparison.OrdinalIgnoreCase) < 0)
            return false;

        // Common true-Access IDs
        if (id.Equals("AccessRetail", StringComparison.OrdinalIgnoreCase)) return true;
        // The year prefixes match whatever the suffix is. For example, "Access2021Volume" is
        // accepted here before the suffix rules are reached.
        if (id.StartsWith("Access201", StringComparison.OrdinalIgnoreCase)) return true; // Access2019Retail/Access2021Retail etc.
        if (id.StartsWith("Access202", StringComparison.OrdinalIgnoreCase)) return true;

        // Generic suffix rules (C2R)
        if (id.EndsWith("Retail", StringComparison.OrdinalIgnoreCase)) return true;
        // Any other Access id ending in Retail or Volume counts as full; an Access id with neither
        // suffix nor year prefix returns false.
        if (id.EndsWith("Volume", StringComparison.OrdinalIgnoreCase)) return true;

        return false;
    }

    /// <summary>
    /// Every entry in both uninstall roots is scanned without stopping early, so both flags reflect
    /// the whole list. Unlike the Click-to-Run check, this returns no raw text.
    /// </summary>
    private static (bool runtimeDetected, bool fullAccessGuess) GetAccessPresence_MSI(RegistryView view)
    {
        var runtime = false;
        var full = false;

        // MSI-ish Access detection via Uninstall display names
        using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
        string[] uninstallRoots =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        foreach (var root in uninstallRoots)
        {
            using var uninstall = hklm.OpenSubKey(root);
            if (uninstall == null) continue;

            foreach (var subName in uninstall.GetSubKeyNames())
            {
                using var app = uninstall.OpenSubKey(subName);
                var displayName = app?.GetValue("DisplayName") as string;
                if (string.IsNullOrWhiteSpace(displayName)) continue;

                // Any display name containing "Access Runtime" sets the flag, whoever publishes
                // it.
                if (displayName.IndexOf("Access Runtime", StringComparison.OrdinalIgnoreCase) >= 0)
                    runtime = true;

                // Both conditions are checked for every entry, so one uninstall list can report
                // both editions. Only the Access application sets full: a name that merely holds
                // "Access" (an accessibility tool) or the Access database engine is no Access.
                if ((displayName.StartsWith("Microsoft Access ", StringComparison.OrdinalIgnoreCase) ||
                     displayName.StartsWith("Microsoft Office Access ", StringComparison.OrdinalIgnoreCase)) &&
                    displayName.IndexOf("Runtime", StringComparison.OrdinalIgnoreCase) < 0 &&
                    displayName.IndexOf("database engine", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    full = true; // e.g., "Microsoft Access 2016"
                }
            }
        }

        return (runtime, full);
    }

    // ===========================
    // RECORD
    // ===========================

    private sealed record OfficeInfo(
        bool Installed,
        Bitness Bitness,
        string? VersionFound,
        string? InstallPath,

        bool AccessInstalled,
        Bitness AccessBitness,
        string? AccessPath,
        AccessEdition AccessEdition,

        string? C2R_ProductReleaseIds);

    // ===========================
    // TEE WRITER
    // ===========================

    private sealed class TeeTextWriter : TextWriter
    {
        /// <summary>
        /// The first target: it supplies the encoding and receives each write before the second.
        /// </summary>
        private readonly TextWriter _a;
        private readonly TextWriter _b;

        public TeeTextWriter(TextWriter a, TextWriter b)
        {
            _a = a;
            _b = b;
        }

        /// <summary>
        /// Only the first target's encoding is reported; the file writer keeps its own encoding for
        /// the bytes it writes.
        /// </summary>
        public override System.Text.Encoding Encoding => _a.Encoding;

        public override void Flush()
        {
            _a.Flush();
            _b.Flush();
        }

        /// <summary>
        /// Each override passes the same call to both writers in the same order. Overloads not
        /// overridden here use TextWriter's base versions, which end in these methods, so both
        /// targets still see the same text.
        /// </summary>
        public override void Write(char value)
        {
            _a.Write(value);
            _b.Write(value);
        }

        public override void Write(char[] buffer, int index, int count)
        {
            _a.Write(buffer, index, count);
            _b.Write(buffer, index, count);
        }

        public override void Write(string? value)
        {
            _a.Write(value);
            _b.Write(value);
        }

        public override void WriteLine()
        {
            _a.WriteLine();
            _b.WriteLine();
        }

        public override void WriteLine(string? value)
        {
            _a.WriteLine(value);
            _b.WriteLine(value);
        }
    }

    /// <summary>
    /// Unknown is listed first so that it is each enum's default value, 0.
    /// </summary>
    private enum Bitness { Unknown, x86, x64 }
    private enum AccessEdition { Unknown, Full, Runtime, Both }
}
