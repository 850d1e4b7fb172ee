namespace Bralerio.Shared.VMGold
{
	/// <summary>
	///		Names the DAL puts before its tables and procedures
	/// </summary>
	public class DBSettings
	{
		#region Public Members

		/// <summary>
		///		Owner (schema) of the database objects
		/// </summary>
		public const string DBObjectOwner = "dbo";

		#endregion

		#region Public Methods

		/// <summary>
		///		The application database for the database in use
		/// </summary>
		public static string AppDBName(string dbInUse)
		{
			return dbInUse;
		}

		/// <summary>
		///		The common database (addresses) for the database in use; one database holds both
		/// </summary>
		public static string CommonDBName(string dbInUse)
		{
			return dbInUse;
		}

		#endregion
	}
}
