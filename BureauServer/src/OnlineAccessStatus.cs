/*
 * Online access states with plain int values, from Accessible at zero to Reconnect at two.
 */
namespace BureauServer
{
	public enum OnlineAccessStatus
	{
		Accessible = 0, InAccessible = 1, Reconnect = 2
	}
}
