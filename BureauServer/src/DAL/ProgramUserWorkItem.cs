/*
 * Plain data holder for one row of the query in
 * RoleDataAccess.GetProgramUserWorkItemsByProgramUser, which joins a role with its customer
 * mission and customer. The property names match the columns that query selects.
 */
namespace BureauServer.DAL
{
    using System;

    public class ProgramUserWorkItem
    {
        public Guid ProgramUserId
        {
            get;
            set;
        }

        public Guid CustomerId
        {
            get;
            set;
        }

        public Guid CustomerMissionId
        {
            get;
            set;
        }

        public Guid MissionId
        {
            get;
            set;
        }

        public Guid RoleId
        {
            get;
            set;
        }

        /// <summary>
        /// Raw short code; that query compares it with ProgramUser.RoleTypeEnum.Participant cast to
        /// short.
        /// </summary>
        public short RoleType
        {
            get;
            set;
        }

        public bool Responsible
        {
            get;
            set;
        }

        public short CustomerType
        {
            get;
            set;
        }

        public string CustomerNo
        {
            get;
            set;
        }

        public string CompanyName
        {
            get;
            set;
        }

        public string FirstName
        {
            get;
            set;
        }

        public string LastName
        {
            get;
            set;
        }
    }
}
