using System;

namespace WPFUtil.MucSupport
{
	/// <summary>
	/// What a main user control shows when it is activated: the record to select (Id; Guid.Empty
	/// asks for a new record) and a free text naming a page or a start mode (ActivateInfo), for
	/// example a tab item name.
	/// </summary>
	public class ActivateMucInfo
	{
		public ActivateMucInfo(Guid? id)
			: this(id, null)
		{
		}

		public ActivateMucInfo(string activateInfo)
			: this(null, activateInfo)
		{
		}

		public ActivateMucInfo(Guid? id, string activateInfo)
		{
			Id = id;
			ActivateInfo = activateInfo;
		}

		public Guid? Id { get; set; }

		public string ActivateInfo { get; set; }
	}
}
