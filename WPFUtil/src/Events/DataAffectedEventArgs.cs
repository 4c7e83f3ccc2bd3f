using System;

namespace WPFUtil.Events
{
	/// <summary>
	/// Tells listeners that data of AffectedDataType was changed, which record (AffectedDataId;
	/// null: several or unknown) and by whom (Sender: the view or object that changed it, or
	/// null).
	/// </summary>
	public class DataAffectedEventArgs : EventArgs
	{
		public DataAffectedEventArgs(object sender, Type affectedDataType)
			: this(sender, affectedDataType, null)
		{
		}

		public DataAffectedEventArgs(object sender, Type affectedDataType, Guid? affectedDataId)
		{
			Sender = sender;
			AffectedDataType = affectedDataType;
			AffectedDataId = affectedDataId;
		}

		public object Sender { get; set; }

		public Type AffectedDataType { get; set; }

		public Guid? AffectedDataId { get; set; }
	}
}
