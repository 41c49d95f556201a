/*
 * Gathers diagnostic text from a fixed, static set of troubleshooters into one report, returned
 * either as a string or written to a file in a temp folder. Both report methods walk All in list
 * order and skip entries whose HasData is false. For each remaining entry they write its one-line
 * title in brackets, then its awaited text.
 */
using System.Text;
using XLib;

namespace BrameVan.BlindsAreUp.Models.TroubleShooting;

public abstract class TroubleShooter : XObject {
    /// <summary>
    /// Six shared instances built once per process. Report order follows this list, and the three
    /// error-log entries differ only by their constructor argument.
    /// </summary>
    public static readonly List<TroubleShooter> All = new() {
        new TroubleShooterAppInfo(),
        new TroubleShooterAppState(),
        new TroubleShooterBilling(),
        new TroubleShooterErrorLog(-1),
        new TroubleShooterErrorLog(0),
        new TroubleShooterErrorLog(1),
        };

    public static async Task<string> GetAllText() {
        StringBuilder allText = new();
        foreach( TroubleShooter ats in All ) {
            if( ats.HasData ) {
                allText.AppendLine($"[{ats.SingleLineTitle}]");
                allText.AppendLine(await ats.GetText());
                }
            }
        return allText.ToString();
        }

    public static bool HasErrorLogData {
        get {
            // True only for an error log that has data and is not the current one; the other
            // troubleshooters never count.
            foreach( TroubleShooter ats in All )
                if( ats is TroubleShooterErrorLog errorLog && !errorLog.IsCurrentErrorLog && errorLog.HasData )
                    return true;
            return false;
            }
        }

    public static async Task<string> SaveAllTextToTempFolder() {
        string tempErrorReportsPath = Path.Combine(XPlatform.FileSystem.PrivateAppStoragePath, "Temp");
        if( !Directory.Exists(tempErrorReportsPath) )
            Directory.CreateDirectory(tempErrorReportsPath);
        string tempErrorReportFile = Path.Combine(tempErrorReportsPath, "ErrorReport.txt");

        // File.CreateText overwrites any earlier ErrorReport.txt, so each call leaves a file
        // holding only this run's report.
        using( var writer = File.CreateText(tempErrorReportFile) ) {
            foreach( TroubleShooter ats in All ) {
                if( ats.HasData ) {
                    writer.WriteLine($"[{ats.SingleLineTitle}]");
                    writer.WriteLine(await ats.GetText());
                    }
                }
            }

        return tempErrorReportFile;
        }

    public TroubleShooter(string title) {
        Title = title;
        HasData = true;
        }

    public string Title { get => GetString("", "Title"); set => Set(value, "Title"); }
    public bool HasData { get => GetBool(false, "HasData"); set => Set(value, "HasData"); }

    public abstract Task<string> GetText();
    public virtual Task Refresh() => Task.CompletedTask;
    /// <summary>
    /// For example, a title "App\nState" becomes "App - State" in the bracketed report header.
    /// </summary>
    public string SingleLineTitle => Title.Replace("\n", " - ");
    }
