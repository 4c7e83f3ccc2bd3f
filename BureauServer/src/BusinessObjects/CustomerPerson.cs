/*
 * Extends Person with a customer person's link to a customer, a contact flag, a board or audit
 * post, share holdings and function flags. The Display properties turn these values into grid
 * text: an empty string for a false flag or a missing number, "Ja" for a true flag.
 * DisplayFunction joins every set function and the post name into one string. The nested PostEnum
 * and RolePost pair each post with a numeric code and a display name. PrepareForUpdate relies on
 * Clone to keep a snapshot in OriginalBusinessObject.
 */
using System;
using System.Collections.Generic;

using Util.DataTypeExtension;
using Util.Object;

namespace BureauServer.BusinessObjects
{
    public class CustomerPerson : Person, ICloneable
    {
        private Guid _customerPersonId;
        private Guid _customerId;
        private Boolean _contact;
	    /// <summary>
	    /// A new object starts with NoPost, since that member is the enum's zero value.
	    /// </summary>
	    private PostEnum _post;
        /// <summary>
        /// Holdings are nullable so an unknown amount can be told apart from zero; the Display
        /// properties show null as an empty string.
        /// </summary>
        private Nullable<Decimal> _stocksA;
        private Nullable<Decimal> _stocksB;
        private Nullable<Decimal> _votes;
        private Boolean _cEO;
        private Boolean _authorized2Sign;
        private Boolean _companyOwner;
        private Boolean _viceCEO;
        private Boolean _financeManager;

        public CustomerPerson()
        {
        }

        /// <summary>
        /// Runs Person's validation for its effect on the validation state and ignores its return
        /// value; the result is taken from HasWarning instead.
        /// </summary>
        public override Boolean Validate(ServerBLL serverBLL)
        {
            base.Validate(serverBLL);

            return (HasWarning == false);
        }

        public override Guid GetUniqueId()
        {
            return CustomerPersonId;
        }

        public override void SetUniqueId(Guid id)
        {
            CustomerPersonId = id;
        }     

        /// <summary>
        /// The snapshot is taken only on the first call. While OriginalBusinessObject is non-null,
        /// later calls return that same instance without cloning again, so changes made after the
        /// first call do not reach it.
        /// </summary>
        public override BusinessObject PrepareForUpdate()
        {
            if (OriginalBusinessObject != null)
                return OriginalBusinessObject;

            OriginalBusinessObject = (CustomerPerson) Clone();
            return OriginalBusinessObject;
        }

        /// <summary>
        /// Functions are appended in a fixed order: CEO, signatory, owner, vice CEO, finance
        /// manager, then the post. Each is added through AppendToResult with ", " as separator.
        /// </summary>
        public String DisplayFunction
        {
            get
            {
                String function = String.Empty;

                if (CEO)
                {
                    function = function.AppendToResult("VD", ", ");
                }

                if (Authorized2Sign)
                {
                    function = function.AppendToResult("Firmatecknare", ", ");
                }

                if (CompanyOwner)
                {
                    function = function.AppendToResult("Ägare/delägare", ", ");
                }

                if (ViceCEO)
                {
                    function = function.AppendToResult("Vice VD", ", ");
                }

                if (FinanceManager)
                {
                    function = function.AppendToResult("Ekonomiansvarig", ", ");
                }

                // NoPost is skipped, so its name "Ingen roll vald" never appears here. A post
                // value outside the enum gets an empty name from RolePost and is skipped as well.
                if (Post.Equals(PostEnum.NoPost) == false)
                {
                    String post = new RolePost(Post).Name;

                    if (post.IsEmpty() == false)
                    {
                        function = function.AppendToResult(post, ", ");
                    }
                }

                return function;
            }
        }

        /// <summary>
        /// Boolean flags display as "Ja" when set and as an empty cell otherwise; DisplayCEO,
        /// DisplayAuthorized2Sign and DisplayCompanyOwner follow the same pattern.
        /// </summary>
        public String DisplayContact
        {
            get
            {
                if (Contact == false)
                {
                    return String.Empty;
                }
                else
                {
                    return "Ja";
                }
            }
        }

        public String DisplayCEO
        {
            get
            {
                if (CEO == false)
                {
                    return String.Empty;
                }
                else
                {
                    return "Ja";
                }
            }
        }

        public String DisplayAuthorized2Sign
        {
            get
            {
                if (Authorized2Sign == false)
                {
                    return String.Empty;
                }
                else
                {
                    return "Ja";
                }
            }
        }

         public String DisplayCompanyOwner
        {
            get
            {
                if (CompanyOwner == false)
                {
                    return String.Empty;
                }
                else
                {
                    return "Ja";
                }
            }
        }

         /// <summary>
         /// A null holding shows as an empty string. A value is formatted by Decimal's ToString
         /// under the current culture, so 1500.5 shows as 1500,5 under a culture that uses a
         /// decimal comma.
         /// </summary>
         public String DisplayStocksA
         {
             get
             {
                 if (StocksA.HasValue == false)
                 {
                     return String.Empty;
                 }
                 else
                 {
                     return StocksA.ToString();
                 }
             }
         }

         public String DisplayStocksB
         {
             get
             {
                 if (StocksB.HasValue == false)
                 {
                     return String.Empty;
                 }
                 else
                 {
                     return StocksB.ToString();
                 }
             }
         }

         public String DisplayVotes
         {
             get
             {
                 if (Votes.HasValue == false)
                 {
                     return String.Empty;
                 }
                 else
                 {
                     return Votes.ToString();
                 }
             }
         }

        /// <summary>
        /// Builds a new list on each call, with one RolePost per PostEnum value including NoPost.
        /// The order is the one Enum.GetValues returns, by numeric value: NoPost (0) first and
        /// AccountAuditor (80) last.
        /// </summary>
        public static List<RolePost> AllPosts
        {
            get
            {
                List<RolePost> posts = new List<RolePost>();

                foreach (PostEnum post in Enum.GetValues(typeof(PostEnum)))
                {
                    posts.Add(new RolePost(post));
                }

                return posts;
            }
        }

        /// <summary>
        /// The reflection copy is followed by two explicit assignments. CustomerPersons is given
        /// the same value as this object's. UserFields, when not null, is replaced by a list made
        /// with CloneList.
        /// </summary>
        public object Clone()
        {
            CustomerPerson customerPerson = new CustomerPerson();

            ObjectHelper.AssignViaReflection(customerPerson, this);

            customerPerson.CustomerPersons = CustomerPersons;

            if (UserFields != null)
                customerPerson.UserFields = CloneList<UserField>(UserFields);

            return customerPerson;
        }

        public Guid CustomerPersonId
        {
            get { return _customerPersonId; }
            set { _customerPersonId = value; OnPropertyChanged("CustomerPersonId"); }
        }

        public Guid CustomerId
        {
            get { return _customerId; }
            set { _customerId = value; OnPropertyChanged("CustomerId"); }
        }

        public Boolean Contact
        {
            get { return _contact; }
            set { _contact = value; OnPropertyChanged("Contact");}
        }

        /// <summary>
        /// Stored as a PostEnum; RolePost turns it into a display name and a numeric id.
        /// </summary>
        public PostEnum Post
        {
            get { return _post; }
            set { _post = value; OnPropertyChanged("Post"); }
        }

        /// <summary>
        /// 
        /// Aktie A
        /// </summary>
        public Nullable<Decimal> StocksA
        {
            get { return _stocksA; }
            set { _stocksA = value; OnPropertyChanged("StocksA");}
        }

        /// <summary>
        ///  
        /// Aktier B
        /// </summary>
        public Nullable<Decimal> StocksB
        {
            get { return _stocksB; }
            set { _stocksB = value; OnPropertyChanged("StocksB"); }
        }

        /// <summary>
        /// 
        /// Andelar / Röster
        /// </summary>
        public Nullable<Decimal> Votes
        {
            get { return _votes; }
            set { _votes = value; OnPropertyChanged("Votes"); }
        }

        public Boolean CEO
        {
            get { return _cEO; }
            set { _cEO = value; OnPropertyChanged("CEO"); }
        }

        public Boolean Authorized2Sign
        {
            get { return _authorized2Sign; }
            set { _authorized2Sign = value; OnPropertyChanged("Authorized2Sign"); }
        }

        public Boolean CompanyOwner
        {
            get { return _companyOwner; }
            set { _companyOwner = value; OnPropertyChanged("CompanyOwner"); }
        }

        public Boolean ViceCEO
        {
            get { return _viceCEO; }
            set { _viceCEO = value; OnPropertyChanged("ViceCEO"); }
        }

        public Boolean FinanceManager
        {
            get { return _financeManager; }
            set { _financeManager = value; OnPropertyChanged("FinanceManager"); }
        }

        /// <summary>
        /// Backed by short, with values spaced in steps of 10. RolePost.Id returns these numbers,
        /// so changing a value changes the id callers see.
        /// </summary>
        public enum PostEnum : short
        {
            NoPost = 0,
            ChairMan = 10,
            BoardMember = 20,
	        DeputyBoardMember = 30,
	        EmployeeRepresentative = 40,
	        AuthorizedAuditor = 50,
	        ApprovedAuditor = 60,
	        DeputyAuditor = 70,
	        AccountAuditor = 80
        }

        /// <summary>
        /// Wraps a PostEnum to give it a display name and a numeric id, for lists such as AllPosts.
        /// </summary>
        public class RolePost
        {
            PostEnum post;

            public RolePost(PostEnum post)
            {
                this.post = post;
            }

            public PostEnum Post
            {
                get { return post; }
                set { post = value; }
            }

            public String Name
            {
                get
                {
                    // Every PostEnum member has a case. The default branch returns an empty string
                    // for a value that matches no member, and DisplayFunction then leaves that
                    // post out.
                    switch (post)
                    {
                        case PostEnum.NoPost:
                            return "Ingen roll vald";
                            
                        case PostEnum.ChairMan:
                            return "Styrelseordförande";
                            
                        case PostEnum.BoardMember:
                            return "Styrelseledamot";
                            
                        case PostEnum.DeputyBoardMember:
                            return "Styrelsesuppleant";
                            
                        case PostEnum.EmployeeRepresentative:
                            return "Arbetstagarrepresentant";
                            
                        case PostEnum.AuthorizedAuditor:
                            return "Auktoriserad revisor";
                            
                        case PostEnum.ApprovedAuditor:
                            return "Godkänd revisor";
                            
                        case PostEnum.DeputyAuditor:
                            return "Revisorssuppleant";
                            
                        case PostEnum.AccountAuditor:
                            return "Redovisningskonsult";

                        default:
                            return "";
                    }
                }
            }

            /// <summary>
            /// Numeric value of the post converted to Int16; for example, BoardMember gives 20 and
            /// NoPost gives 0.
            /// </summary>
            public Int16 Id
            {
                get
                {
                    return Convert.ToInt16(post);
                }
            }
        }
    }
}
