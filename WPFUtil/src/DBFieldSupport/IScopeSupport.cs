/*
 * Contract to set a scope string and read it back.
 */
namespace WPFUtil.DBFieldSupport
{
	public interface IScopeSupport
	{
		void SetScope(string scope);
		string GetScope();
	}
}
