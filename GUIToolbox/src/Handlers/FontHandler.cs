/*
 * Maps a fixed set of font file base names to display names in both directions. At construction it
 * also loads the bytes of those fonts that exist as .ttf files in the system fonts folder. The
 * constructor fills the forward map, derives the inverted map from it, then hands the file base
 * names to GetTTFDataDict. As a result, FontDataDict is keyed by file base name and holds only
 * fonts that were found and read. The static GetTTFDataFromList needs no instance and returns the
 * bytes of the first listed font that is present.
 */
using System.Collections.Frozen;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GUIToolbox.Handlers;

public class FontHandler
{
    /// <summary>
    /// Keyed by the file base names from the constructor, such as "arial", not by display names;
    /// fonts that are missing or unreadable are simply absent.
    /// </summary>
    public Dictionary<string, ReadOnlyMemory<byte>> FontDataDict { get; private set; }

    /// <summary>
    /// Display name to file base name, e.g. "Lucida Sans" gives "LSANS". The lookup is
    /// case-sensitive, and an unknown name yields an empty string.
    /// </summary>
    public string GetFontNameTTF(string guiName)
    {
        if (_fontNameDictInverted.ContainsKey(guiName)) return _fontNameDictInverted[guiName];
        return string.Empty;
    }

    public string GetFontNameGUI(string ttfName)
    {
        if (_fontNameDict.ContainsKey(ttfName)) return _fontNameDict[ttfName];
        return string.Empty;
    }

    /// <summary>
    /// Display names must be unique, because building the inverted map with Add would otherwise
    /// throw in the constructor.
    /// </summary>
    private Dictionary<string, string> _fontNameDict = new();
    private Dictionary<string, string> _fontNameDictInverted = new();
        
    public FontHandler()
    {
        _fontNameDict.Add("arial", "Arial");
        _fontNameDict.Add("calibri", "Calibri");
        _fontNameDict.Add("verdana", "Verdana");
        _fontNameDict.Add("tahoma", "Tahoma");
        _fontNameDict.Add("LSANS", "Lucida Sans");
        _fontNameDict.Add("LUCON", "Lucida Console (Mono)");
        _fontNameDict.Add("consola", "Consolas (Mono)");
        _fontNameDict.Add("times", "Times New Roman");
        _fontNameDict.Add("georgia", "Georgia");
        _fontNameDict.Add("GARA", "Garamond");
            
        // Must run after every forward entry is added, or the inverted map would miss names.
        foreach(var kvp in _fontNameDict)
            _fontNameDictInverted.Add(kvp.Value, kvp.Key);
            
        FontDataDict = GetTTFDataDict(_fontNameDict.Keys.ToList());
    }
    
    private Dictionary<string, ReadOnlyMemory<byte>> GetTTFDataDict(List<string> ttfFileNamesWithoutExtension)
    {
        var result = new Dictionary<string, ReadOnlyMemory<byte>>();

        // A null or empty list, or a missing fonts folder below, yields an empty dictionary rather
        // than an exception.
        if (ttfFileNamesWithoutExtension == null || !ttfFileNamesWithoutExtension.Any())
            return result;

        string fontFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);

        if (!Directory.Exists(fontFolderPath))
            return result;

        string foundFilePath = null;
        // The case-insensitive set lets an upper-case name such as "GARA" match a differently
        // cased file. Only top-level *.ttf files are considered.
        var availableFonts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            
        foreach (var filePath in Directory.EnumerateFiles(fontFolderPath, "*.ttf", SearchOption.TopDirectoryOnly))
            availableFonts.Add(Path.GetFileNameWithoutExtension(filePath));
            
        foreach (string fileName in ttfFileNamesWithoutExtension)
        {

            if (string.IsNullOrWhiteSpace(fileName)) continue;

            if (availableFonts.Contains(fileName))
            {
                foundFilePath = Path.Combine(fontFolderPath, fileName + ".ttf");
                // A failed read skips only this font, and the remaining names are still tried.
                try
                {
                    byte[] data = File.ReadAllBytes(foundFilePath);
                    // TryAdd keeps the first data if the same name appears twice in the input.
                    result.TryAdd(fileName, new ReadOnlyMemory<byte>(data));
                }
                catch { /* File locked or inaccessible */ }
            }
        }

        return result;
    }

    /// <summary>
    /// List order is priority: the first name present in the fonts folder is chosen and only that
    /// file is read. foundFileName is set, including its extension, only when the read succeeds. A
    /// read failure returns Empty without trying later names.
    /// </summary>
    public static ReadOnlyMemory<byte> GetTTFDataFromList(List<string> ttfFileNamesWithoutExtension, out string foundFileName)
    {
        foundFileName = null;

        if (ttfFileNamesWithoutExtension == null || !ttfFileNamesWithoutExtension.Any())
            return ReadOnlyMemory<byte>.Empty;

        string fontFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);

        if (!Directory.Exists(fontFolderPath))
            return ReadOnlyMemory<byte>.Empty;
            
        string foundFilePath = null;
        var availableFonts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            
        foreach (var filePath in Directory.EnumerateFiles(fontFolderPath, "*.ttf", SearchOption.TopDirectoryOnly))
            availableFonts.Add(Path.GetFileNameWithoutExtension(filePath));

        foreach (string fileName in ttfFileNamesWithoutExtension)
        {
            if (string.IsNullOrWhiteSpace(fileName)) continue;
                
            if (availableFonts.Contains(fileName))
            {
                foundFilePath = Path.Combine(fontFolderPath, fileName + ".ttf");
                break;
            }
        }

        if (foundFilePath != null)
        {
            try
            {
                byte[] data = File.ReadAllBytes(foundFilePath);
                foundFileName = Path.GetFileName(foundFilePath);
                return new ReadOnlyMemory<byte>(data);
            }
            catch (Exception)
            {
                return ReadOnlyMemory<byte>.Empty;
            }
        }
        else return ReadOnlyMemory<byte>.Empty;
    }
}
