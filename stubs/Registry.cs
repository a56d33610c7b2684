// Stands in for the Windows registry off Windows, where Microsoft.Win32's registry throws
// PlatformNotSupportedException. It holds only what Program.cs calls, and reads a registry export
// in the Windows .reg text format from the file named by REGISTRY_FILE; unset, the registry is
// empty, as on a PC with no Office.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Win32;

public enum RegistryHive { LocalMachine }

public enum RegistryView { Registry64, Registry32 }

public sealed class RegistryKey : IDisposable
{
    // Each listed key's path below HKEY_LOCAL_MACHINE with its string values; key and value names
    // compare case-insensitively, as on Windows.
    private static readonly Dictionary<string, Dictionary<string, string>> Keys =
        Load(Environment.GetEnvironmentVariable("REGISTRY_FILE"));

    private readonly string _path;
    private readonly RegistryView _view;

    private RegistryKey(string path, RegistryView view)
    {
        _path = path;
        _view = view;
    }

    // LocalMachine is the only hive, so the base key is just the empty path in that view.
    public static RegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view) => new("", view);

    public RegistryKey? OpenSubKey(string name)
    {
        var path = _path.Length == 0 ? name : _path + @"\" + name;

        // A 32-bit program on 64-bit Windows sees SOFTWARE through WOW6432Node; a path already
        // there is left as it is.
        if (_view == RegistryView.Registry32 &&
            path.StartsWith(@"SOFTWARE\", StringComparison.OrdinalIgnoreCase) &&
            !(path + @"\").StartsWith(@"SOFTWARE\WOW6432Node\", StringComparison.OrdinalIgnoreCase))
            path = @"SOFTWARE\WOW6432Node\" + path.Substring(@"SOFTWARE\".Length);

        // A key that is not listed itself still exists when a listed key lies under it.
        var exists = Keys.ContainsKey(path) ||
                     Keys.Keys.Any(k => k.StartsWith(path + @"\", StringComparison.OrdinalIgnoreCase));
        return exists ? new RegistryKey(path, _view) : null;
    }

    // A null name reads the key's default value, which the .reg format writes as @.
    public object? GetValue(string? name) =>
        Keys.TryGetValue(_path, out var values) && values.TryGetValue(name ?? "", out var text) ? text : null;

    public string[] GetSubKeyNames()
    {
        var prefix = _path + @"\";
        return Keys.Keys
            .Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            .Select(k => k.Substring(prefix.Length).Split('\\')[0])
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    public void Dispose() { }

    private static Dictionary<string, Dictionary<string, string>> Load(string? file)
    {
        var keys = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrEmpty(file)) return keys;

        const string hklm = @"HKEY_LOCAL_MACHINE\";
        Dictionary<string, string>? values = null;
        foreach (var raw in File.ReadLines(file))
        {
            var line = raw.Trim();
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                var path = line[1..^1];
                // Values of other hives, or of a key being deleted ([-...]), have nowhere to go
                // and are skipped.
                values = null;
                if (!path.StartsWith(hklm, StringComparison.OrdinalIgnoreCase)) continue;
                path = path.Substring(hklm.Length);
                if (!keys.TryGetValue(path, out values))
                    keys[path] = values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
            else if (values != null && TryReadValue(line, out var name, out var text))
            {
                values[name] = text;
            }
        }

        return keys;
    }

    // Reads "Name"="text" or @="text". Other value types (dword:, hex:...) give false, since
    // Program.cs reads only strings.
    private static bool TryReadValue(string line, out string name, out string text)
    {
        name = text = "";
        var i = 0;
        if (line.StartsWith('@')) i = 1;
        else if (!TryReadString(line, ref i, out name)) return false;

        if (i >= line.Length || line[i] != '=') return false;
        i++;
        return TryReadString(line, ref i, out text);
    }

    // Reads the quoted string that starts at i, undoing the \\ and \" escapes, and leaves i just
    // after its closing quote.
    private static bool TryReadString(string line, ref int i, out string text)
    {
        text = "";
        if (i >= line.Length || line[i] != '"') return false;

        var sb = new StringBuilder();
        for (i++; i < line.Length; i++)
        {
            var c = line[i];
            if (c == '"')
            {
                i++;
                text = sb.ToString();
                return true;
            }

            if (c == '\\' && i + 1 < line.Length) c = line[++i];
            sb.Append(c);
        }

        return false;
    }
}
