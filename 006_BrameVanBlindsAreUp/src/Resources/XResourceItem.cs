namespace BrameVan.BlindsAreUp.Resources
{
	public enum XResourceItemType
	{
		Unknown,
		Asset,
		ExternalFile
	}

	public class XResourceItem
	{
		private XResourceItemType _ItemType;

		public XResourceItemType ItemType
		{
			set
			{
				_ItemType = value;
			}
		}

		/// <summary>
		/// Folder may also be a path relative to app storage, in which case Filename may be a
		/// relative path too.
		/// </summary>
		public string Folder { get; set; } // sounds or images, can also be a relative path relative appstoragepath (filename may also be relative path in this case)

		public string Filename { get; set; }

		public string Category { get; set; }

		public string Description { get; set; }
	}
}
