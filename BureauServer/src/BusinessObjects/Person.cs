using System;
using System.Collections.Generic;
using System.Linq;

using Util.DataTypes;
using Util.DataTypeExtension;
using Util.Object;

namespace BureauServer.BusinessObjects
{
	/// <summary>
	/// Contact business object: names, primary and alternative addresses with countries, phones,
	/// e-mails, income-tax flag, ten user-field strings and a typed user-field list, validated
	/// before save and delete.
	/// </summary>
	public class Person : BusinessObject, ICloneable
	{
		#region Private members

		private List<UserField> userFields;

		private string userField0;
		private string userField1;
		private string userField2;
		private string userField3;
		private string userField4;
		private string userField5;
		private string userField6;
		private string userField7;
		private string userField8;
		private string userField9;

		#endregion

		#region Public members

		private Guid? _countryId = null;
		private Country _country = null;
		/// <summary>
		/// Landskod för Lilla Region..
		/// </summary>		
		public Guid? CountryId
		{
			get { return _countryId; }
			set
			{
				_countryId = value;
				// Clears the cached Country so the next read resolves it again from the new id;
				// without this a stale country would stay after the id changes.
				_country = null;

				OnPropertyChanged("CountryId");
			}
		}

		/// <summary>
		/// Landskod för Lilla Region.
		/// </summary>		
		public Country Country
		{
			get
			{
				if (_country == null)
				{
					if (CountryId.HasValue)
					{
						// A failed lookup leaves _country null, so an unknown id is retried on
						// every read rather than cached.
						ServerBLL.CountryFromCountryIdDictionary.TryGetValue(CountryId.Value, out _country);
					}
				}
				return _country;
			}
		}

		/// <summary>
		/// Displaynamn på land.
		/// </summary>
		public string DisplayCountryName
		{
			get
			{
				// Returns "?" when the id is set but unknown, an empty string when no id is set,
				// otherwise the country's native name.
				Country country = null;
				///
				/// Först försök lösa upp med hjälp av objekt som redan har lösts upp..
				///
				if (this.Country != null)
				{
					country = this.Country;
				}
				else
				{
					if (CountryId.HasValue)
					{
						if (!ServerBLL.CountryFromCountryIdDictionary.TryGetValue(CountryId.Value, out country))
						{
							///
							/// Id:t finns inte.
							///
							return "?";
						}
					}
				}
				if (country != null)
				{
					return country.CountryNative;
				}

				return string.Empty;
			}
		}

		private Guid? _alternativeCountryId = null;
		private Country _alternativeCountry = null;
		/// <summary>
		/// Landskod för Lilla Region..
		/// </summary>		
		public Guid? AlternativeCountryId
		{
			get { return _alternativeCountryId; }
			set
			{
				_alternativeCountryId = value;
				// Clears the cached alternative country for the same reason as CountryId.
				_alternativeCountry = null;

				OnPropertyChanged("AlternativeCountryId");
			}
		}

		/// <summary>
		/// Landskod för Lilla Region.
		/// </summary>		
		public Country AlternativeCountry
		{
			get
			{
				if (_alternativeCountry == null)
				{
					if (AlternativeCountryId.HasValue)
					{
						// Lookup failure leaves the cache null, so the lookup is repeated on each
						// read.
						ServerBLL.CountryFromCountryIdDictionary.TryGetValue(AlternativeCountryId.Value, out _alternativeCountry);
					}
				}
				return _alternativeCountry;
			}
		}

		/// <summary>
		/// Displaynamn på land.
		/// </summary>
		public string DisplayAlternativeCountryName
		{
			get
			{
				// Same rules as DisplayCountryName: "?" for an unknown id, empty for no id.
				Country country = null;
				///
				/// Först försök lösa upp med hjälp av objekt som redan har lösts upp..
				///
				if (AlternativeCountry != null)
				{
					country = AlternativeCountry;
				}
				else
				{
					if (AlternativeCountryId.HasValue)
					{
						if (!ServerBLL.CountryFromCountryIdDictionary.TryGetValue(AlternativeCountryId.Value, out country))
						{
							///
							/// Id:t finns inte.
							///
							return "?";
						}
					}
				}
				if (country != null)
				{
					return country.CountryNative;
				}

				return string.Empty;
			}
		}
		
		private string _customerNo = null;
		public string CustomerNo
		{
			get
			{
				///
				/// Kundnumret lagras inte direkt i databasen.
				/// Det lagras i redovisningskontot för kontaktmedarbetarens kund.
				///
				if (_customerNo.IsEmpty())
				{
					if (CustomerTaxId.HasValue)
					{
						// If the lookup returns empty, the next read tries again.
						_customerNo = ServerBLL.ServerObject.Customers.GetCustomerNo(CustomerTaxId.Value);
					}
				}
				return _customerNo;
			}
			set
			{
				_customerNo = value;

				OnPropertyChanged("CustomerNo");
			}
		}
	
		/// <summary>
		/// Shared by IsMultiCustomerContact and IsCustomerContact so the customer relations are
		/// fetched at most once per object.
		/// </summary>
		private bool CustomerContactInfoRead { get; set; }
		
		public bool IsMultiCustomerContact
		{
			get
			{
				// After the first read, CustomerPersons is not refetched, so relations added later
				// are not seen by this object.
				if (!CustomerContactInfoRead)
				{
					CustomerPersons = ServerBLL.ServerObject.CustomerPersons.GetCustomerPersonsFromPersonId(PersonId);
					
					CustomerContactInfoRead = true;
				}
	    		// True only with two or more related customers.
	    		return CustomerPersons != null && CustomerPersons.Count() > 1;
			}
		}

		public bool IsCustomerContact
		{
			get
			{
				if (!CustomerContactInfoRead)
				{
					CustomerPersons = ServerBLL.ServerObject.CustomerPersons.GetCustomerPersonsFromPersonId(PersonId);

					CustomerContactInfoRead = true;
				}
				// True with one or more related customers.
				return CustomerPersons != null && CustomerPersons.Count() > 0;
			}
		}

	  	public string DisplayPersonalNo
		{
			get
			{
				// Only an exact empty string is skipped; a null PersonalNo goes on to the
				// formatter.
				if (PersonalNo == string.Empty)
				{
					return string.Empty;
				}
				return OrgNo.GetOrgNoForDisplay(PersonalNo);
			}
		}
		public string DisplayName
		{
			get
			{
				// When LastName is empty the result is FirstName alone, with no trailing space.
				string s = FirstName;
				if (!LastName.IsEmpty())
				{
					s += " " + LastName;
				}
				return s;
			}
		}

		public string DisplayIncomeTax
		{
			get
			{
				if (!IncomeTax)
				{
					return string.Empty;
				}
				return "Ja";
			}
		}
		public bool HasPhone
		{
			get { return Phone != null && Phone.Length > 0; }
		}
		public bool HasPhoneMobile
		{
			get { return PhoneMobile != null && PhoneMobile.Length > 0; }
		}
		public bool HasEmail
		{
			get { return Email != null && Email.Length > 0; }
		}

		#endregion

		#region Public methods
		/// <summary>
		/// Clonar objektet med all data.
		/// </summary>
		public object Clone()
		{
			// Reflection copies the fields first; the lists below are then replaced by deep copies
			// so the clone does not share CustomerPerson or UserField items with this object.
			Person clonedPerson = new Person();
			
			ObjectHelper.AssignViaReflection(clonedPerson, this);

			if (CustomerPersons != null)
			{
				foreach (CustomerPerson customerPerson in CustomerPersons)
				{
					// The clone's list is created only if there is at least one item; an empty
					// source list leaves whatever reflection assigned.
					if (clonedPerson.CustomerPersons == null)
					{
						clonedPerson.CustomerPersons = new List<CustomerPerson>();
					}
					clonedPerson.CustomerPersons.Add((CustomerPerson)customerPerson.Clone());
				}
			}
			
			///
			/// Clona egna fält.
			///
			if (UserFields != null)
			{
				clonedPerson.UserFields = BusinessObject.CloneList(UserFields);
			}

			return clonedPerson;
		}

		/// <summary>
		/// Initierar propertierna med standardvärden.
		/// Metoden anropas per automatik från metoderna som skapar 
		/// nya objekt i affärsklasserna.
		/// </summary>
		public override void SetDefaultValues()
		{
			base.SetDefaultValues();
		}

		#endregion

		#region QtBLL interface
		/// <summary>
		/// Förbered objektet för uppdatering.
		/// Metoden kan anropas flera gånger,
		/// originaldata clonas endast 1 gång.
		/// </summary>
		/// <returns>objekt som kommer att sparas</returns>
		public virtual BusinessObject PrepareForUpdate()
		{
			///
			/// Har objektet redan sparats?
			///
			if (OriginalBusinessObject != null)
			{
				///
				/// Redan sparat.
				/// 
				return OriginalBusinessObject;
			}

			///
			/// Clona originaldata så kan det sparas undan och jämföras senare..
			///
			OriginalBusinessObject = (Person)Clone();
			
			return OriginalBusinessObject;
		}

		/// <summary>
		/// Metod för att ändra e-postadresserna.
		/// </summary>
		/// <param name="serverBLL"></param>
        public override void AdjustBeforeSave(ServerBLL serverBLL)
		{
			///
			/// Ta bort ev inledande och avslutande blanktecken..
			/// 
			if ((Email != null && !Email.StrEq(Email.Trim())) || (Email2 != null && !Email2.StrEq(Email2.Trim())))
			{
				///
				/// Clona originaldata så kan det sparas undan och jämföras senare..
				///
				PrepareForUpdate();
				{
					Email = Email == null ? null : Email.Trim();
					Email2 = Email2 == null ? null : Email2.Trim();
				}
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
			// Clears earlier messages so each call reports only the current state.
			ResetValidation();

			if (FirstName.IsEmpty())
            {
				AddErrorDescription("FirstName", "Förnamn måste anges.");
			}
			if (LastName.IsEmpty())
			{
				AddErrorDescription("LastName", "Efternamn måste anges.");
			}
			if (!IncomeTax && !PersonalNo.IsEmpty() && !PersonalNo.IsPersonalNo())
			{
				AddWarningDescription("PersonalNo", "Varning: Ej svenskt person- eller samordningsnummer.");
			}
			if (IncomeTax)
			{
				if (PersonalNo.IsEmpty() || !PersonalNo.IsPersonalNo())
				{
					AddWarningDescription("PersonalNo", "Varning: Du har markerat privatdeklaration men har inte angett ett svenskt person- eller samordningsnummer.");
				}
			}

			// Uniqueness is checked only when the number also matches the organisation number
			// format; the own PersonId is passed so the contact does not collide with itself.
			if (!PersonalNo.IsEmpty() && PersonalNo.IsOrgNo() &&
                serverBLL.Persons.PersonalNoExists(PersonId, PersonalNo))
			{
				AddErrorDescription("PersonalNo", "Personnumret används redan");
			}

			if (!Email.IsEmpty())
			{
				// Invalid e-mail is not reported while the database is being converted, so
				// converted data is not blocked.
				if (!Email.IsValidEmail() && !serverBLL.SessionData.IsDuringConvertDatabase)
				{
					AddWarningDescription(
						"Email",
						string.Format("Varning: E-postadressen {0} är ofullständig eller inte giltig.", Email));
				}
			}
			///
			/// Kontrollera egna fält..
			///
			if (UserFields != null)
			{
				UserField.ValidateListOfUserFields(UserFields, ServerBLL.ServerObject.SessionData.PersonUserFieldDefinitionHandler, this);
				///
				/// Kontrollerna i metoden ValidateListOfUserFields ovan räcker inte.
				/// Det kan vara så att användaren inte har ett giltigt värde valt i de egna fälten.
				///
				foreach (UserField userField in userFields)
				{
					if (
						(userField.ValueAmount == null) &&
						(userField.ValueDate == null) &&
						(userField.ValueNumeric == null) &&
						(userField.ValueText == null))
					{
						AddErrorDescription(
							"userFields",
							"Det går inte att spara egna fält eftersom det valda värdet inte hör till de giltiga värdena.");
					}
				}
			}
			// The result reflects HasWarning; errors added above are recorded through
			// AddErrorDescription.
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
			/// Objektet ska inte raderas om kontakten används som kontaktmedarbetare för en eller flera kunder.
			///
			if (!serverBLL.Persons.IsOkToDelete(PersonId))
			{
				errorMessage = "Det går inte att ta bort kontakten eftersom den är upplagd som kontaktperson på en eller flera kunder.\r\nDu måste ta bort kontakten på kunden innan du kan ta bort den i kontaktregistret.";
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
			return PersonId;
		}
		/// <summary>
		/// Ställ objektets unika id-kolumn.
		/// </summary>
		/// <param name="id"></param>
		public override void SetUniqueId(Guid id)
		{
			PersonId = id;
		}
		#endregion
		#region Trivial accessors

		public List<UserField> UserFields
		{
			get { return userFields; }
			set { userFields = value; }
		}

		public string UserField0
		{
			// Getters return the display form from UserFieldDataManager, setters store the raw
			// value, so a read after a write can differ from what was written.
			get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField0); }
			set { userField0 = value; }
		}

		public string UserField1
		{
			get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField1); }
			set { userField1 = value; }
		}

		public string UserField2
		{
			get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField2); }
			set { userField2 = value; }
		}

		public string UserField3
		{
			get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField3); }
			set { userField3 = value; }
		}

		public string UserField4
		{
			get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField4); }
			set { userField4 = value; }
		}

		public string UserField5
		{
			get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField5); }
			set { userField5 = value; }
		}

		public string UserField6
		{
			get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField6); }
			set { userField6 = value; }
		}

		public string UserField7
		{
			get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField7); }
			set { userField7 = value; }
		}

		public string UserField8
		{
			get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField8); }
			set { userField8 = value; }
		}
		
		public string UserField9
		{
			get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField9); }
			set { userField9 = value; }
		}

		private Guid _bureauId;
		private Guid _personId;
		private string _personalNo;
		private string _firstName;
		private string _lastName;
		private string _address;
		private string _address2;
		private string _zipCode;
		private string _city;
		private string _alternativeAddress;
		private string _alternativeAddress2;
		private string _alternativeZipCode;
		private string _alternativeCity;
		private string _fax;
		private string _phone;
		private string _phone2;
		private string _phoneMobile;
		private string _email;
		private string _email2;
		private bool _incomeTax;
		private Guid? _customerTaxId;
		private string _comment;
		/// <summary>
		/// Lista med relationskunder.
		/// </summary>
		public List<CustomerPerson> CustomerPersons;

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
		public Guid PersonId
		{
			get { return _personId; }
			set { _personId = value; OnPropertyChanged("PersonId"); }
		}
		/// <summary>
		/// Min/max = 1/20.
		/// </summary>
		public string PersonalNo
		{
			get { return _personalNo; }
			set { _personalNo = value; OnPropertyChanged("PersonalNo"); }
		}
		/// <summary>
		/// Min/max = 1/20.
		/// </summary>
		public string FirstName
		{
			get { return _firstName; }
			set { _firstName = value; OnPropertyChanged("FirstName"); }
		}
		/// <summary>
		/// Min/max = 1/20.
		/// </summary>
		public string LastName
		{
			get { return _lastName; }
			set { _lastName = value; OnPropertyChanged("LastName"); }
		}
		/// <summary>
		/// Min/max = 1/50.
		/// </summary>
		public string Address
		{
			get { return _address; }
			set { _address = value; OnPropertyChanged("Address"); }
		}
		/// <summary>
		/// Min/max = 1/50.
		/// </summary>
		public string Address2
		{
			get { return _address2; }
			set { _address2 = value; OnPropertyChanged("Address2"); }
		}
		/// <summary>
		/// Min/max = 1/50.
		/// </summary>
		public string ZipCode
		{
			get { return _zipCode; }
			set { _zipCode = value; OnPropertyChanged("ZipCode"); }
		}
		/// <summary>
		/// Min/max = 1/50.
		/// </summary>
		public string City
		{
			get { return _city; }
			set { _city = value; OnPropertyChanged("City"); }
		}

		/// <summary>
		/// Min/max = 1/50.
		/// </summary>
		public string AlternativeAddress
		{
			get { return _alternativeAddress; }
			set { _alternativeAddress = value; OnPropertyChanged("AlternativeAddress"); }
		}
		/// <summary>
		/// Min/max = 1/50.
		/// </summary>
		public string AlternativeAddress2
		{
			get { return _alternativeAddress2; }
			set { _alternativeAddress2 = value; OnPropertyChanged("AlternativeAddress2"); }
		}
		/// <summary>
		/// Min/max = 1/50.
		/// </summary>
		public string AlternativeZipCode
		{
			get { return _alternativeZipCode; }
			set { _alternativeZipCode = value; OnPropertyChanged("AlternativeZipCode"); }
		}
		/// <summary>
		/// Min/max = 1/50.
		/// </summary>
		public string AlternativeCity
		{
			get { return _alternativeCity; }
			set { _alternativeCity = value; OnPropertyChanged("AlternativeCity"); }
		}
		/// <summary>
		/// Min/max = 1/25.		
		/// </summary>
		public string Fax
		{
			get { return _fax; }
			set { _fax = value; OnPropertyChanged("Fax"); }
		}
		/// <summary>
		/// Min/max = 1/30.
		/// </summary>
		public string Phone
		{
			get { return _phone; }
			set
			{
				_phone = value; 
				
				// HasPhone is raised too because it is computed from Phone.
				OnPropertyChanged("Phone"); 

				OnPropertyChanged("HasPhone");
			}
		}
		/// <summary>
		/// Min/max = 1/30.
		/// </summary>
		public string Phone2
		{
			get { return _phone2; }
			set { _phone2 = value; OnPropertyChanged("Phone2"); }
		}
		/// <summary>
		/// Min/max = 1/30.
		/// </summary>
		public string PhoneMobile
		{
			get { return _phoneMobile; }
			set
			{
				_phoneMobile = value;
				OnPropertyChanged("PhoneMobile");
				// HasPhoneMobile depends on PhoneMobile and is refreshed with it.
				OnPropertyChanged("HasPhoneMobile");
			}
		}
		/// <summary>
		/// Min/max = 1/50.
		/// </summary>
		public string Email
		{
			get { return _email; }
			set 
			{
				_email = value; 
				
				OnPropertyChanged("Email");

				// HasEmail depends on Email and is refreshed with it.
				OnPropertyChanged("HasEmail");
			}
		}
		/// <summary>
		/// Min/max = 1/50.
		/// </summary>
		public string Email2
		{
			get { return _email2; }
			set { _email2 = value; OnPropertyChanged("Email2"); }
		}
		public bool IncomeTax
		{
			get { return _incomeTax; }
			set { _incomeTax = value; OnPropertyChanged("IncomeTax"); }
		}
		/// <summary>
		/// Referens till kunden (i databasen) som "äger"
		/// denna kontakt.
		/// </summary>
		public Guid? CustomerTaxId
		{
			get { return _customerTaxId; }
			set { _customerTaxId = value; OnPropertyChanged("CustomerTaxId"); }
		}
		/// <summary>
		/// Kommentarstext.
		/// </summary>
		public string Comment
		{
			get { return _comment; }
			set { _comment = value; OnPropertyChanged("Comment"); }
		}
		#endregion
	}
}
