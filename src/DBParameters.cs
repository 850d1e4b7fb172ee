namespace Bralerio.Shared
{
	/// <summary>
	///		Filter parameters for a master's look up data. The masters take and return none.
	/// </summary>
	public class DBParameters
	{
	}
}
