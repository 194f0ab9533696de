using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CaldeLor.Lib.Interfaces;

namespace CaldeLor.Lib.Base;

/// <summary>
/// Manage the preference by his name.
/// </summary>
public class PreferenceManager
{
    private ILibIO ILibIO { get; }
    /// <summary>
    /// Gets the full qualified name of the preference file.
    /// </summary>
    public string PreferenceFilename { get; private set; }
    private SortedSet<Preference> Preferences { get; set; }
    /// <summary>
    /// Determine if the preference was changed.
    /// </summary>
    public bool HasChanged { get; private set; }
    /// <summary>
    /// Gets the last datetime of a readein or save of the preference file.
    /// </summary>
    public DateTime PreferenceDateTime { get; private set; }
    /// <summary>
    /// Determines the preference file and creates an empty set of preferences.
    /// </summary>
    /// <param name="libIO">Used to show messages.</param>
    /// <param name="programName">Name for the preference file as "programName.PreferenceExtension".</param>
    /// <param name="ext">extesnion for the preference file as "programName.PreferenceExtension".</param>
    /// <param name="defaultDir">Directory for the preference file, if no environment variable names one.</param>
    public PreferenceManager(ILibIO libIO, string programName, string ext, string? defaultDir = null)
    {
        ILibIO = libIO;
        var nameExt = programName + '.' + ext;
        try
        {
            // An environment variable named "program.ext" can override the file path, provided its
            // directory exists.
            string? filename = Environment.GetEnvironmentVariable(nameExt);
            if (string.IsNullOrEmpty(filename) || !Directory.Exists(Path.GetDirectoryName(filename)))
            {
                // If defaultDir is empty, filename becomes empty here and falls through to the
                // next location.
                filename = string.IsNullOrEmpty(defaultDir) ? defaultDir : Path.Combine(defaultDir, nameExt);
                if (string.IsNullOrEmpty(filename) || !Directory.Exists(Path.GetDirectoryName(filename)))
                {
                    // Uses only the first namespace segment as the subfolder under
                    // CommonApplicationData.
                    String subPath = GetType().Namespace ?? string.Empty; // program specific subpath
                    int i = subPath.IndexOf('.');
                    if (i > 0) subPath = subPath[..i];
                    filename = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    filename = Path.Combine(filename, subPath);
                    filename = Path.Combine(filename, nameExt);
                    if (!Directory.Exists(Path.GetDirectoryName(filename)))
                    {
                        // Last resort: a folder named after the program at the root of the drive
                        // holding this assembly. The path is set even if that folder does not
                        // exist.
                        filename = Path.GetDirectoryName(
                            Assembly.GetExecutingAssembly().Location) ?? string.Empty;
                        filename = Path.Combine(Path.GetPathRoot(filename) ??
                            Path.DirectorySeparatorChar.ToString(), programName, nameExt);
                    }
                }
            }
            PreferenceFilename = filename;
        }
        catch
        {
            PreferenceFilename = Path.Combine(Path.DirectorySeparatorChar.ToString(),
                programName, nameExt);
        }

        // Preferences are unique by name only, through PreferenceComparer, and are kept sorted by
        // name.
        Preferences = new SortedSet<Preference>(new PreferenceComparer());
        HasChanged = false;
    }
    /// <summary>
    /// Saves the preference to the hard disk.
    /// </summary>
    public void Save()
    {
        try
        {
            var commentBuffer = new StringBuilder();
            if (File.Exists(PreferenceFilename))
            {
                // This only warns if the file was changed externally; the save still overwrites
                // it.
                IsExternChanged();
                foreach (var line in File.ReadLines(PreferenceFilename, Encoding.UTF8))
                {
                    // Only the leading block of '#' lines before the first blank line is kept as
                    // the header comment.
                    if (string.IsNullOrEmpty(line))
                    {
                        break;
                    }
                    // The old timestamp is left out, as a fresh one is written below.
                    if (line.StartsWith("# Gespeichert am "))
                    {
                        continue;
                    }
                    if (line.StartsWith('#'))
                    {
                        commentBuffer.AppendLine(line);
                    }
                    else
                    {
                        // If no blank line ends the header, the collected comment is dropped.
                        commentBuffer.Clear();
                        break;
                    }
                }
                var bakname = Path.Combine(Path.GetDirectoryName(PreferenceFilename) ?? string.Empty,
                    Path.GetFileName(PreferenceFilename) + ".bak");
                if (File.Exists(bakname))
                {
                    File.Delete(bakname);
                }
                // The previous file is kept as a single .bak, which replaces any older backup.
                File.Move(PreferenceFilename, bakname);
            }
            using (StreamWriter sw = File.CreateText(PreferenceFilename))
            {
                // A fresh timestamp line is written on every save and replaces the old one.
                sw.WriteLine($"# Gespeichert am {DateTime.Now}");
                if (commentBuffer.Length > 0)
                {
                    sw.Write(commentBuffer.ToString());
                }
                foreach (var pref in Preferences)
                {
                    // Each entry is separated by a blank line, so its comment is not taken as part
                    // of the file header on the next save.
                    sw.WriteLine();
                    // Each comment line gets "# " so that Load strips it back to the original
                    // text.
                    foreach (var commentLine in pref.Comment.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                    {
                        sw.WriteLine("# " + commentLine);
                    }
                    // Values are always written in plain text, even when they were loaded
                    // scrambled.
                    sw.WriteLine($"{pref.Name} = {pref.Value}");
                }
                sw.Close();
            }
            // Records the file's time right after writing, so IsExternChanged does not report this
            // save as an external change.
            this.PreferenceDateTime = Directory.GetLastWriteTime(PreferenceFilename);
            HasChanged = false;
        }
        catch (Exception ex)
        {
            ILibIO.ShowMessage("Fehler beim Speichern der Datei " + PreferenceFilename, ex);
        }
    }
    /// <summary>
    /// Gets a value indicating that the preferencefile have changed.
    /// </summary>
    /// <param name="msg">Show a message box <see cref="ILibIO.ShowMessage(string)"/> if the preferencefile have changed and <paramref name="msg"/> is <see langword="true"/></param>
    /// <returns><see langword="true"/> if the file was changed after the last read or save.</returns>
    public bool IsExternChanged(bool msg = true)
    {
        if (File.Exists(PreferenceFilename))
        {
            var extDt = Directory.GetLastWriteTime(PreferenceFilename);

            // The file counts as changed only if its time is later than the last Load or Save.
            if (PreferenceDateTime.CompareTo(extDt) < 0) //PreferenceDatetime < extDT
            {
                if (msg)
                {
                    ILibIO.ShowMessage(PreferenceFilename + " wurde extern geändert.");
                }
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Read the preference from hard disk.
    /// </summary>
    /// <param name="decrypt">The file is stored scrambled.</param>
    /// <returns>Success: <see langword="true"/></returns>
    public bool Load(bool decrypt = false)
    {
        IEnumerable<string> GetLines(bool decrypt)
        {
            if (decrypt)
            {
                return ReadDeCryptLines(PreferenceFilename, Encoding.UTF8);
            }
            else
            {
                return File.ReadLines(PreferenceFilename, Encoding.UTF8);
            }
        }
        var bSuccsess = false;
        if (File.Exists(PreferenceFilename))
        {
            var comment = string.Empty;
            char[] trimmer = [' ', '\t'];

            // The time is taken before reading, so a write made during the read will still be
            // reported as an external change.
            this.PreferenceDateTime = Directory.GetLastWriteTime(PreferenceFilename);
            foreach (var line in GetLines(decrypt))
            {
                int start;
                var newLine = line.TrimStart(trimmer);
                if (newLine.StartsWith('#'))
                {
                    // Removes the '#' and one following space or tab. For example "#  x" becomes "
                    // x", which is then end-trimmed.
                    start = newLine.Length >= 2 &&
                        (newLine[1] == ' ' || newLine[1] == '\t') ? 2 : 1;
                    newLine = newLine[start..].TrimEnd(trimmer);
                    if (string.IsNullOrEmpty(comment))
                    {
                        comment = newLine;
                    }
                    else
                    {
                        // Consecutive comment lines are joined with '\n', which Save splits back
                        // into lines.
                        comment += '\n' + newLine;
                    }
                }
                else if ((start = newLine.IndexOf('=')) > 0)
                {
                    var name = newLine[..start].Trim(trimmer);
                    // Values are always loaded as strings; the GetAs methods convert them on
                    // demand.
                    var val = newLine[(start + 1)..].Trim(trimmer);
                    var pref = new Preference(name, val, comment);
                    // On duplicate names the first occurrence wins.
                    if (!Preferences.Contains(pref))
                    {
                        Preferences.Add(pref);
                    }
                    comment = string.Empty;
                }
                else
                {
                    // Any other line, including a blank one, discards the pending comment.
                    comment = string.Empty;
                }
            }
            // Load merges into the existing set without clearing it, so entries that are already
            // present are kept.
            HasChanged = false;
            bSuccsess = true;
        }
        return bSuccsess;
    }
    /// <summary>
    /// Gets the <paramref name="preference"/> by is <paramref name="preferenceName"/> and returning <see langword="true"/>, if the preference is exist; otherwise <see langword="false"/>.
    /// </summary>
    /// <param name="preferenceName">Name of the <paramref name="preference"/>.</param>
    /// <param name="preference">The preference as reference.</param>
    /// <returns>Success: <see langword="true"/>, Failed: the preference is not exists and <paramref name="preference"/> an empty preference.</returns>
    public bool TryGetPreference(string preferenceName, out Preference preference)
    {
        // The lookup works through the name-only comparer; the empty probe doubles as the result
        // when no entry is found.
        Preference empty = new(preferenceName, "", "");
        bool bSuccsess = Preferences.TryGetValue(empty, out var pref);
        preference = pref ?? empty;

        return bSuccsess;
    }
    /// <summary>
    /// Sets the <paramref name="preference"/> after <see cref="TryGetPreference(string, out Preference)"/>, 
    /// inserts the preference if is <see cref="TryGetPreference(string, out Preference)"/> <see langword="false"/>
    /// or puts the preference, if the preferences with is name er exist and unlike the input values.
    /// </summary>
    public void SetPreference(Preference preference)
    {
        if (TryGetPreference(preference.Name, out var pref))
        {
            if (!preference.Equals(pref))
            {
                // The entry is removed and then added again, because SortedSet.Add ignores an
                // element whose name already exists.
                Preferences.Remove(pref);
                Preferences.Add(preference);
                HasChanged = true;
            }
        }
        else
        {
            Preferences.Add(preference);
            HasChanged = true;
        }
    }
    /// <summary>
    /// Removes the <paramref name="preferenceName"/>, 
    /// if the preference with name is exist.
    /// </summary>
    public void RemovePreference(string preferenceName)
    {
        if (TryGetPreference(preferenceName, out var pref))
        {
            Preferences.Remove(pref);
            HasChanged = true;
        }
    }
    /// <summary>
    /// Enumerate the preferences.
    /// </summary>
    public IEnumerable<Preference> EnumPreferences()
    {
        foreach (Preference pref in Preferences)
        {
            yield return pref;
        }
    }
    /// <summary>
    /// This instance of preferences, but not the file on hard disk.
    /// </summary>
    public void ClearPreferences()
    {
        // Clearing an empty set does not mark the preferences as changed.
        if (Preferences.Count > 0) HasChanged = true;
        Preferences.Clear();
    }

    /// <summary>
    /// Reads the bytes from filename and decryt them, 
    /// that gets spilting the lines.
    /// </summary>
    /// <param name="inputFilename">The file to read.</param>
    /// <param name="encoding">The encoding of the decrypted text.</param>
    /// <returns>The non-empty lines.</returns>
    public static IEnumerable<string> ReadDeCryptLines(string inputFilename, Encoding encoding)
    {
        var decrypted = DeCrypt(File.ReadAllBytes(inputFilename));
        var lines = encoding.GetString(decrypted.ToArray())
            .Split([Environment.NewLine, "\n", "\r"], StringSplitOptions.RemoveEmptyEntries);
        foreach (var item in lines)
        {
            yield return item;
        }
    }
    /// <summary>
    /// Decrypts the scrambled bytes of <paramref name="inBuf"/>.
    /// </summary>
    /// <param name="inBuf">The scrambled bytes.</param>
    /// <returns>The decrypted bytes.</returns>
    public static Span<byte> DeCrypt(Span<byte> inBuf)
    {
        int i, j;

        var outBuf = new Span<byte>(new byte[inBuf.Length]);
        i = -1;
        j = inBuf.Length;
        // Walks from both ends toward the middle, swapping the low nibbles of the mirrored bytes.
        // When the length is odd, the middle byte is paired with itself and left unchanged.
        while (++i <= --j)
        {
            outBuf[i] = (byte)((inBuf[i] & 0xF0) | (inBuf[j] & 0x0F));
            outBuf[j] = (byte)((inBuf[j] & 0xF0) | (inBuf[i] & 0x0F));
        }
        for (i = 0; i < outBuf.Length; i++)
        {
            // Swaps the high and low nibble of each byte; the int shift is truncated back to a
            // byte.
            outBuf[i] = (byte)((outBuf[i] >> 4) | (outBuf[i] << 4));
        }
        // The key is the ten characters after "3." in the text of Math.PI. It depends on the
        // current culture's number format.
        var pi10 = System.Text.Encoding.ASCII.GetBytes(Math.PI.ToString().Substring(2, 10));
        j = 0;
        for (i = 0; i < outBuf.Length; i++)
        {
            outBuf[i] = (byte)(outBuf[i] ^ pi10[j]);
            if (++j == 10) j = 0;
        }
        return outBuf;
    }
}
class PreferenceComparer : IComparer<Preference>
{
    public int Compare(Preference? p1, Preference? p2)
    {
        // A null preference or name sorts first. string.Compare is culture-sensitive and
        // case-sensitive, so "A" and "a" are different names.
        return string.Compare(p1?.Name, p2?.Name);
    }
}
