/*
 * CheckPoint records one signing of an activity for a customer and period, with an optional note,
 * info text and info date. A point counts as checked once SignedDate has a value, but its
 * Signature is shown only when a ProgramUserId is set. PrepareForEdit snapshots an existing point
 * into OriginalBusinessObject. GetUniqueId and SetUniqueId expose CheckPointId to the base class.
 */
using System;
using Util.Object;

namespace BureauServer.BusinessObjects
{
	public class CheckPoint : BusinessObject, ICloneable
	{
		private string _signature;

		private Guid _checkPointId;
		private Guid? _activityId = null;
		private Guid? _customerId = null;
		private Guid? _programUserId = null;
		private Guid? _noteId = null;
		private int _period;
		private DateTime? _signedDate = null;
		private string _noteText = null;
		private string _infoText = null;
		private DateTime? _infoDate = null;
		private bool _active;

		#region Constructor & ICloneable members
		public CheckPoint()
		{
			// New points start Active. All other fields keep their null or zero defaults.
			Active = true;
		}

		public object Clone()
		{
			CheckPoint clone = new CheckPoint();
			ObjectHelper.AssignViaReflection(clone, this);

			return clone;
		}

		public void PrepareForEdit()
		{
			if (!IsNew)
				OriginalBusinessObject = Clone() as CheckPoint;
		}
		#endregion

		#region Inofrmation Methods

		/// <summary>
		/// The stored signature is hidden whenever ProgramUserId is null, even if a value was set.
		/// Unlike the other properties, its setter raises no OnPropertyChanged.
		/// </summary>
		public string Signature
        {
            get
            {
                // Examine if sign shoud be shown if nobody has signed:
                if (!ProgramUserId.HasValue)
                    return null;

                // It seems we shoud show signature.
                return _signature;
            }
            set { _signature = value; }
        }

		/// <summary>
		/// Lets the base class assign the id. It goes through the CheckPointId setter, so a change
		/// notification is raised.
		/// </summary>
		public override void SetUniqueId(Guid id)
		{
			CheckPointId = id;
		}

		/// <summary>
		/// Depends only on SignedDate, so a point can be checked while Signature still returns null
		/// because no ProgramUserId is set.
		/// </summary>
		public bool IsChecked
		{
			get { return SignedDate.HasValue; }
		}
		#endregion

		#region Properties

		public Guid CheckPointId
		{
			get { return _checkPointId; }
			set
			{
				_checkPointId = value;
				OnPropertyChanged("CheckPointId");
			}
		}

		public override Guid GetUniqueId()
		{
			return CheckPointId;
		}

		public Guid? ActivityId
		{
			get { return _activityId; }
			set
			{
				_activityId = value;
				OnPropertyChanged("ActivityId");
			}
		}

		public Guid? CustomerId
		{
			get { return _customerId; }
			set
			{
				_customerId = value;
				OnPropertyChanged("CustomerId");
			}
		}

		public Guid? ProgramUserId
		{
			get { return _programUserId; }
			set
			{
				_programUserId = value;
				OnPropertyChanged("ProgramUserId");
			}
		}

		public Guid? NoteId
		{
			get { return _noteId; }
			set
			{
				_noteId = value;
				OnPropertyChanged("NoteId");
			}
		}

		public int Period
		{
			get { return _period; }
			set
			{
				_period = value;
				OnPropertyChanged("Period");
			}
		}

		public DateTime? SignedDate
		{
			get { return _signedDate; }
			set
			{
				_signedDate = value;
				OnPropertyChanged("SignedDate");
			}
		}

		public string NoteText
		{
			get { return _noteText; }
			set
			{
				_noteText = value;
				OnPropertyChanged("NoteText");
			}
		}

		public string InfoText
		{
			get { return _infoText; }
			set
			{
				_infoText = value;
				OnPropertyChanged("InfoText");
			}
		}

		public DateTime? InfoDate
		{
			get { return _infoDate; }
			set
			{
				_infoDate = value;
				OnPropertyChanged("InfoDate");
			}
		}

		public bool Active
		{
			get { return _active; }
			set
			{
				_active = value;
				OnPropertyChanged("Active");
			}
		}
		#endregion
	}
}
