/*
 * Builds the plain-text benefit lists and titles shown on the upgrade cards, one string per
 * subscription level, with entry and player limits read from AppConfig for the given level. Each
 * bullet starts with "+ " and lines are joined with "\n". The base upgrade views place these
 * strings into their title and description text views.
 */
using System.Text;
using XLib;

namespace BrameVan.BlindsAreUp.Views.Pages.Upgrades
{
	public static class UpgradeBenefits
	{
		public static string NoAds_Benefits(AppSubscriptionLevel subsLevel)
		{
			int maxEntries = AppConfig.GetMaxEntries(subsLevel);
			int maxDbPlayers = AppConfig.GetMaxDatabasePlayers(subsLevel);

            var sb = new System.Text.StringBuilder();
			sb.Append("+ No adverts\n");
			sb.Append($"+ Tournaments support up to {maxEntries} Entries\n");
			sb.Append($"+ Database supports up to {maxDbPlayers} Players\n");
			sb.Append("+ Select Background Images from your media library\n");
			sb.Append("+ Early Warning Blinds Alarm\n");
			sb.Append("+ Import/Export Tournament Settings via CSV files\n");
			sb.Append("+ Import/Export Players & Poker League via CSV files\n");
			sb.Append("+ Automatically select number of Prizes\n");
			// The last fixed bullet has no trailing newline, so the optional platform bullet
			// supplies its own leading "\n" and the string never ends in a blank line.
			sb.Append("+ Support for Early Bird bonus chips");
			if (XLib.XPlatform.IsAndroid || XLog.IsDebug)
				sb.Append("\n+ Blinds Notification on Lock Screen");
			return sb.ToString();
		}
		
		public static string Pro_Title(AppSubscriptionLevel subsLevel)
		{
			int maxEntries = AppConfig.GetMaxEntries(subsLevel);
			// For example, a level whose entry limit is 150 gives "Pro Tournament 150".
			return "Pro Tournament " + maxEntries;
		}

        public static string Pro_BenefitsCommon
        {
            get
            {
                var sb = new System.Text.StringBuilder();
                sb.Append("+ All the benefits of No Ads Plus");
                sb.Append("\n+ Tournaments support more Entries (see below)");
                sb.Append($"\n+ Database supports up to {200} Players");
				if (XLib.XPlatform.IsAndroid || XLog.IsDebug)
					sb.Append("\n+ Hide Android System Bars in Full Screen mode");
				sb.Append("\n+ Cast only the Blinds Display to remote displays");
                return sb.ToString();
            }
		}

        public static string Pro_BenefitsSubsLevel(AppSubscriptionLevel subsLevel)
        {
			int maxEntries = AppConfig.GetMaxEntries(subsLevel);
			return $"+ Tournaments support up to {maxEntries} Entries";
        }
	}
}
