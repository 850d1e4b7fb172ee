using System;
using System.Data;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI;

namespace Example
{
	/// <summary>
	///		Saves an agency through AgencyMaster and prints the agencies' key rows sorted by name.
	///		Usage: dotnet run --project example -- "connection string" CODE "Agency name"
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			AgencyMaster agencies = new AgencyMaster(new DataLib(args[0]));

			// A missing ID gives a new, blank row with every column.
			DataRow agency = agencies.GetMasterRow(0);
			agency["AgenCode"] = args[1];
			agency["AgenName"] = args[2];
			try
			{
				agencies.ValidateMaster(agency);
				agencies.SaveMaster(agency);
			}
			catch (Bralerio.AppServices.Exception.Exception error)
			{
				Console.WriteLine(error.Message);
			}

			foreach (DataRow row in agencies.GetMasterKeyData("AgenName").Rows)
			{
				Console.WriteLine(row["AgenID"] + "\t" + row["AgenCode"] + "\t" + row["AgenName"]);
			}
		}
	}
}
