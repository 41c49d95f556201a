// --GENERATED CODE--

using System.Collections.Generic;

namespace BrameVan.BlindsAreUp.Resources
{
	/// <summary>
	/// The fixed list of bundled assets that XResources searches; every entry here is in the
	/// Backgrounds folder.
	/// </summary>
	public static class XResources_generated
	{
		/// <summary>
		/// XResources filters this list by Folder == "Backgrounds" and matches Filename exactly, so
		/// a new bundled image needs an entry with that folder and its exact asset file name.
		/// </summary>
		public static List<XResourceItem> Assets;

		/// <summary>
		/// The list is built fully in a local variable, and Assets is assigned only after all
		/// entries are added.
		/// </summary>
		static XResources_generated()
		{
			List<XResourceItem> items = new List<XResourceItem>();
			// Filename is the name passed to XPlatform.OpenAssetStream and also names the cached
			// thumbnail. Category and Description drive the ordering in
			// GetInternalBackgroundImageItemsSorted.
			items.Add(new XResourceItem() { ItemType = XResourceItemType.Asset, Folder = "Backgrounds", Filename = "clock01.jpg", Category = "Poker", Description = "Alarm clock on a poker table" });
			items.Add(new XResourceItem() { ItemType = XResourceItemType.Asset, Folder = "Backgrounds", Filename = "dogs_playing_poker.jpg", Category = "Poker", Description = "A Friend in Need, C.M. Coolidge, 1903" });
			items.Add(new XResourceItem() { ItemType = XResourceItemType.Asset, Folder = "Backgrounds", Filename = "poker02.jpg", Category = "Poker", Description = "Making a bet" });
			items.Add(new XResourceItem() { ItemType = XResourceItemType.Asset, Folder = "Backgrounds", Filename = "poker03.jpg", Category = "Poker", Description = "Cards and poker chips" });
			items.Add(new XResourceItem() { ItemType = XResourceItemType.Asset, Folder = "Backgrounds", Filename = "stars01.jpg", Category = "Stars", Description = "Star Field 1" });
			items.Add(new XResourceItem() { ItemType = XResourceItemType.Asset, Folder = "Backgrounds", Filename = "stars04.jpg", Category = "Stars", Description = "Galaxy" });
			items.Add(new XResourceItem() { ItemType = XResourceItemType.Asset, Folder = "Backgrounds", Filename = "vegas01.jpg", Category = "Las Vegas", Description = "Las Vegas at night 1" });
			items.Add(new XResourceItem() { ItemType = XResourceItemType.Asset, Folder = "Backgrounds", Filename = "vegas05.jpg", Category = "Las Vegas", Description = "Slot Machines, Las Vegas" });
			items.Add(new XResourceItem() { ItemType = XResourceItemType.Asset, Folder = "Backgrounds", Filename = "vegas06.jpg", Category = "Las Vegas", Description = "Viva Vegas sign" });
			items.Add(new XResourceItem() { ItemType = XResourceItemType.Asset, Folder = "Backgrounds", Filename = "vegas07.jpg", Category = "Las Vegas", Description = "Las Vegas at night 2" });
			items.Add(new XResourceItem() { ItemType = XResourceItemType.Asset, Folder = "Backgrounds", Filename = "vegas08.jpg", Category = "Las Vegas", Description = "Casino sign" });
			items.Add(new XResourceItem() { ItemType = XResourceItemType.Asset, Folder = "Backgrounds", Filename = "poker01.jpg", Category = "Poker", Description = "Poker background" });
			Assets = items;
		}
	}
}
