using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using XLib;
using XLib.IO;

namespace BrameVan.BlindsAreUp.Features.Language;

public class CustomLang : Lang
{
    static readonly List<string> HeaderStrings = ["Id", "String"]; // Header for CSV file

    public CustomLang(int id) : base(new(id))
    {
        Info.GetInstance = GetCustomInstance;
        LangStrings = new();
    }

    private Lang GetCustomInstance() => this;

    private volatile bool _inSaveLoad;
    private XDelayedTask? _delayedSaveCustomLang;

    public bool IsLoading { get; set; }

    public bool LangStringsLoaded { get; private set; }

    public async Task LoadLangStrings()
    {
        if (File.Exists(FullCsvFilename))
        {
            await ReadFromFile(XFileData.ForReading(FullCsvFilename));
        }
    }

    public void SetString(LangStringId id, string str)
    {
        LangStrings[id] = str;
    }

    public void SaveDelayed()
    {
        if (IsLoading) return;

        _delayedSaveCustomLang ??= new XDelayedTask(Save, 500);
        _delayedSaveCustomLang.Start();
    }
    private async void Save()
    {
        if (!Directory.Exists(LanguagePath))
        {
            Directory.CreateDirectory(LanguagePath);
        }
        await WriteToFile(XFileData.ForWriting(FullCsvFilename));
    }

    private string LanguagePath => Path.Combine(XLib.XPlatform.FileSystem.PrivateAppStoragePath, "Languages");

    private string FullCsvFilename => Path.Combine(LanguagePath, $"Custom{CustomLangId}.csv");

    // Return value is error message, or null if succeeded
    public async Task<string?> ReadFromFile(XFileData? fileData)
    {
        if (!XLog.Assert(!_inSaveLoad, "CustomLang.ReadFromFile: Read/write busy", "ReadFromFile"))
        {
            return "Internal error: CustomLang.ReadFromFile: Read/write busy";
        }
        _inSaveLoad = true;
        try
        {
            XCsvFile csv;
            using (var stm = fileData?.GetStream())
            using (var sr = new StreamReader(stm!))
            {
                csv = await XCsvFile.LoadAsync(sr);
            }

            // Find the relevant columns
            int idColumn = csv.GetHeadingIndex("Id"),
                textColumn = csv.GetHeadingIndex("String");

            if (idColumn == -1 || textColumn == -1)
            {
                string error = $"Invalid custom language file: {fileData?.FileName}";
                XLog.Error(error);
                return error;
            }

            LangStrings.Clear();

            int minLineCount = Math.Max(idColumn, textColumn) + 1;
            foreach (var line in csv.Lines)
            {
                if (line == null || line.Count < minLineCount)
                    continue;
                var idStr = line[idColumn];
                var textValue = line[textColumn];
#if DEBUG
                Debug.WriteLine($"{idStr,-24}: {textValue}");
#endif
                // This special string is now the name of the lang
                if (idStr == "Name")
                {
                    if (string.IsNullOrWhiteSpace(textValue))
                        textValue = "Custom";
                    Info.EnglishName = textValue;
                    continue;
                }
                // This special string is the lang this is based on
                if (idStr == "Base")
                {
                    Info.BaseLangName = textValue;
                    continue;
                }
                // Otherwise we expect a string ID and its string
                if (Enum.TryParse<LangStringId>(idStr, true, out var id))
                {
                    SetString(id, textValue);
                }
            }
            return null;
        }
        catch (Exception ex)
        {
            string error = $"Failed to read custom language file: {fileData?.FileName}";
            XLog.Error(ex, error);
            return error;
        }
        finally
        {
            LangStringsLoaded = true;
            _inSaveLoad = false;
        }
    }

    // Returns null if success, else error message
    public async Task<string?> WriteToFile(XFileData fileData)
    {
        if (!XLog.Assert(!_inSaveLoad, "CustomLang.WriteToFile: Read/write busy", "WriteToFile"))
        {
            return "Internal error: CustomLang.WriteToFile: Read/write busy";
        }
        _inSaveLoad = true;
        try
        {
            var lines = new List<List<string>>();

            lines.Add(["Name", EnglishName]);
            lines.Add(["Base", BaseLangName]);

            foreach (var id in AllLangStringIds)
            {
                if (TryGetString(id, out string? str))
                {
                    lines.Add([id.ToString(), str]);
                }
            }

            using var stm = fileData.GetStream();
            using var sw = new StreamWriter(stm, XFile.UTF8Unmarked);

            // Write header
            await XCsvFile.WriteCsvFileAsync(sw, HeaderStrings, lines);

            return null;
        }
        catch (Exception ex)
        {
            XLog.Error(ex);
            return ex.Message;
        }
        finally
        {
            _inSaveLoad = false;
        }
    }
}
