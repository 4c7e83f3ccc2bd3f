using System;
using System.Collections.Generic;

using Util.Object;
using Util.DataTypes;
using Util.DataTypeExtension;
using Util;

namespace BureauServer.BusinessObjects
{
	/// <summary>
	/// Affärsobjekt för att lagra befattning..
	/// </summary>
	public class Post : BusinessObject, ICloneable
	{
		#region Public constants
		/// <summary>
		/// Upper limit used in Validate and in its error message.
		/// </summary>
		public const int MaxPostNameLength = 50;
		#endregion

		#region Private members
		private bool _isEmptyNewItem;
		#endregion
		#region Public members

		public override void SetDefaultValues()
		{
			///
			/// Från början är den aktiv..
			///
			Active = true;

			base.SetDefaultValues();
		}

		/// <summary>
		/// En nyskapad post kan vara tom. Det kan tex vara så att data importeras från Excel.
		/// Då matar nästan alltid den första värderaden som oftast är rubrikraden.
		/// </summary>
		public override bool IsEmpty
		{
			get
			{
				// A row with no PostName counts as empty, for example an unfilled row from a
				// spreadsheet import.
				return PostName.IsEmpty();
			}
		}

		/// <summary>
		/// Validera data innan uppdatering sker.
		/// Fångar upp business-logikfel i data t ex ogiltigt
		/// värden i olika fält.
		/// </summary>
		/// <param name="serverBLL">serverBLL-objekt</param>
		/// <returns></returns>
		public override bool Validate(ServerBLL serverBLL)
		{
			ResetValidation();

			// Rejects a name that is empty after trimming trailing whitespace or longer than 50
			// characters; length is measured untrimmed.
			if (PostName.IsEmptyTrimEnd() || PostName.Length > MaxPostNameLength)
			{
				// Error is recorded under the key "Signature", so callers that map errors to
				// fields must use that key for PostName.
				AddErrorDescription("Signature", string.Format("Befattningsbeskrivning måste anges och ska vara mellan 1 och {0} tecken långt.", MaxPostNameLength));
			}

			return !HasWarning;
		}

		/// <summary>
		/// Validering innan raden raderas.
		/// </summary>
		/// <param name="serverBLL">ServerBLL-objekt</param>
		/// <param name="errorMessage">Felmeddelande</param>
		/// <returns></returns>
		public override bool ValidateBeforeDelete(ServerBLL serverBLL, out string errorMessage)
		{
			///
			/// Returnera felmeddelande i referensparametern om det inte är OK att radera.
			///
			errorMessage = string.Empty;

			///
			/// Objektet ska inte raderas om befattningen används på en eller flera medarbetare.
			///
			if (!serverBLL.Posts.IsOkToDelete(PostId))
			{
				errorMessage = "Det går inte att ta bort befattningen eftersom den är invald på en eller flera medarbetare.\r\nDu måste ta bort befattningen på medarbetaren innan du kan ta bort den i befattningsregistret.";
				return false;
			}
			return true;
		}

		/// <summary>
		/// Hämta objektets id-kolumn.
		/// </summary>
		/// <returns></returns>
		public override Guid GetUniqueId()
		{
			return PostId;
		}
		/// <summary>
		/// Ställ objektets unika id-kolumn.
		/// </summary>
		/// <param name="id"></param>
		public override void SetUniqueId(Guid id)
		{
			PostId = id;
		}

		/// <summary>
		/// Egenskap som talar om för listan att detta är det sista objektet
		/// i listan som används för att matas in tex i programmet..
		/// En nyskapad post kan vara tom. Det kan tex vara så att data importeras från Excel.
		/// Då matar nästan alltid den första värderaden som oftast är rubrikraden.
		/// Denna rad får i så fall markeras med true av anropande kod.
		/// </summary>
		public bool IsEmptyNewItem
		{
			get { return _isEmptyNewItem; }
			set { _isEmptyNewItem = value; }
		}

		/// <summary>
		/// Clonar objektet.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			Post clonedPost = new Post();
			// Reflection copy only; the ProgramUsers list reference is not deep-copied here.
			ObjectHelper.AssignViaReflection(clonedPost, this);
			return clonedPost;
		}
		#endregion

		#region Trivial accessors

		private Guid _bureauId;
		private Guid _postId;
		private string _postName;
		private bool _active;

		/// <summary>
		/// Public field; assignments raise no change notification.
		/// </summary>
		public List<ProgramUser> ProgramUsers;

		/// <summary>
		/// Organisationsnr.
		/// </summary>
		public Guid BureauId
		{
			get { return _bureauId; }
			set
			{
				_bureauId = value; OnPropertyChanged("BureauId");
			}
		}
		/// <summary>
		/// Unik nyckel för objektet.
		/// </summary>
		public Guid PostId
		{
			get { return _postId; }
			set { _postId = value; OnPropertyChanged("PostId"); }
		}

		/// <summary>
		/// Min/max = 1/50.
		/// </summary>
		public string PostName
		{
			get { return _postName; }
			set { _postName = value; OnPropertyChanged("PostName"); }
		}

		/// <summary>
		/// Aktiv eller ej..
		/// </summary>
		public bool Active
		{
			get { return _active; }
			set { _active = value; OnPropertyChanged("Active"); }
		}
		#endregion
	}
}
