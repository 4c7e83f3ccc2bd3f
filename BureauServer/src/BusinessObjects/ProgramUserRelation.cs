namespace BureauServer.BusinessObjects
{
	/// <summary>
	/// A program user's relation to a customer, as the list selections store it (a short): the
	/// customer's responsible user, or a role on one of its missions (the Roles table's RoleType).
	/// </summary>
	public static class ProgramUserRelation
	{
		public enum RoleEnum : short
		{
			NotUsed = 0,
			CustomerResponsible = 2,
			AssignmentResponsible = ProgramUser.RoleTypeEnum.Responsible,
			Participate = ProgramUser.RoleTypeEnum.Participant
		}
	}
}
