namespace BureauServer
{
	/// <summary>
	/// The client's interface to the server business logic, which ServerBLL implements.
	/// </summary>
	public interface IServerBLL
	{
	}
}
