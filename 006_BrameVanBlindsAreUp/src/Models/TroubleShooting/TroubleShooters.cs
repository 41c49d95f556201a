using System.Text;
using XLib;
using XLib.Extras.InAppBilling;

namespace BrameVan.BlindsAreUp.Models.TroubleShooting;

/// <summary>
/// App name, version and the device it runs on.
/// </summary>
public class TroubleShooterAppInfo : TroubleShooter {
    public TroubleShooterAppInfo() : base("App Info") { }

    public override Task<string> GetText() {
        var sb = new StringBuilder();
        sb.AppendLine($"App={XPlatform.AppShortName}");
        sb.AppendLine($"Version={XPlatform.AppVersionString}");
        sb.AppendLine($"Device={XPlatform.DeviceModel}");
        sb.AppendLine($"OS={Environment.OSVersion}");
        sb.AppendLine($"Subscription={AppConfig.SubscriptionLevel?.Value}");
        return Task.FromResult(sb.ToString());
        }
    }

/// <summary>
/// The app and game state that error reports also carry.
/// </summary>
public class TroubleShooterAppState : TroubleShooter {
    public TroubleShooterAppState() : base("App State") { }

    public override Task<string> GetText() => Task.FromResult(RalleDexApp.GetAppStateText());
    }

/// <summary>
/// Billing status and purchases as the billing service reported them.
/// </summary>
public class TroubleShooterBilling : TroubleShooter {
    public TroubleShooterBilling() : base("Billing") { }

    public override Task<string> GetText() {
        var sb = new StringBuilder();
        sb.AppendLine($"IabStatus={XInAppBilling.IabStatus}");
        if (!string.IsNullOrEmpty(XInAppBilling.IabError))
            sb.AppendLine($"IabError={XInAppBilling.IabError}");
        sb.AppendLine($"PurchasedItemsStatus={XInAppBilling.PurchasedItemsStatus}");
        sb.AppendLine($"AvailableItemsStatus={XInAppBilling.AvailableItemsStatus}");
        foreach (var purchase in XInAppBilling.PurchasedItems)
            sb.AppendLine($"Purchased={purchase.ProductId};Pending={purchase.IsPending};AutoRenewing={purchase.IsAutoRenewing}");
        return Task.FromResult(sb.ToString());
        }
    }

/// <summary>
/// One dated log file: index -1 is the current (newest) log, 0 and up count back through the
/// older ones.
/// </summary>
public class TroubleShooterErrorLog : TroubleShooter {
    private readonly int _index;

    public TroubleShooterErrorLog(int index) : base(index < 0 ? "Error Log\nCurrent" : $"Error Log\nPrevious {index + 1}") {
        _index = index;
        }

    public bool IsCurrentErrorLog => _index < 0;

    private async Task<string> GetLogFile() {
        List<string> files;
        try {
            files = await AppLog.GetDatedLogFiles();
            }
        catch (Exception ex) {
            XLog.Error(ex);
            return null;
            }
        // Sorted oldest first, so the current log is the last one.
        int position = files.Count - 1 - (_index + 1);
        return position >= 0 && position < files.Count ? files[position] : null;
        }

    public override async Task Refresh() {
        var file = await GetLogFile();
        HasData = file != null && new FileInfo(file).Length > 0;
        if (file != null && !IsCurrentErrorLog)
            Title = "Error Log\n" + AppLog.GetDateFromLogFile(file).ToShortDateString();
        }

    public override async Task<string> GetText() {
        var file = await GetLogFile();
        if (file == null)
            return "";
        using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var reader = new StreamReader(stream)) {
            return await reader.ReadToEndAsync();
            }
        }
    }
