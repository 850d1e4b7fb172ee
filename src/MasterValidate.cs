using System;
using System.Data;
using System.Data.SqlClient;

using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.VMGold.MI;

using Bralerio.AppServices.Exception;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold
{
	/// <summary>
	///		Checks that a master row's key column is unique among the other rows
	/// </summary>
	internal class MasterValidate
	{
		#region Private Members

		private DataLib dataLibrary = null;

		#endregion

		#region Constructors

		/// <summary>
		///		constructor. Creates an object with specified DataLib reference.
		/// </summary>
		internal MasterValidate(DataLib datalib)
		{
			this.dataLibrary = datalib;
		}

		#endregion

		#region Internal Methods

		/// <summary>
		///		Returns true when no other row holds the row's key value, else throws the
		///		AppServices exception with an IndexDuplicate error
		/// </summary>
		/// <param name="masterRow">
		///		The row to check; a new row's ID is DBNull, and then every row counts
		/// </param>
		/// <param name="master">
		///		The master whose table, ID column and key column apply
		/// </param>
		internal bool CheckUniqueValidation(DataRow masterRow, MIDEMaster master)
		{
			string table = "";

			string idColumn = "";

			string keyColumn = "";

			try
			{
				switch (master)
				{
					case MIDEMaster.Agency:
						table = "UXAgency"; idColumn = "AgenID"; keyColumn = "AgenCode";
						break;
					case MIDEMaster.CommBill:
						table = "UXCommBill"; idColumn = "CommBillID"; keyColumn = "BillCode";
						break;
					case MIDEMaster.RiderType:
						table = "UXRider"; idColumn = "RideID"; keyColumn = "RideName";
						break;
					case MIDEMaster.ULIPType:
						table = "UXUlipFund"; idColumn = "FundID"; keyColumn = "FundName";
						break;
				}

				IDbDataParameter[] parameters = new IDbDataParameter[2];
				parameters[0] = new SqlParameter("@KeyValue", masterRow[keyColumn]);
				parameters[1] = new SqlParameter("@ID", SqlDbType.Int);
				parameters[1].Value = masterRow[idColumn];

				string cmdText = "SELECT COUNT(*) FROM " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + "." + table
					+ " WHERE " + keyColumn + " = @KeyValue AND (@ID IS NULL OR " + idColumn + " <> @ID)";

				if (Convert.ToInt32(this.dataLibrary.ExecuteScalar(CommandType.Text, cmdText, parameters)) > 0)
				{
					ErrorCollection errMessages = new ErrorCollection();
					errMessages.Add(new Error(ErrorTypes.IndexDuplicate, SeverityTypes.Error, 0, table,
						keyColumn + " '" + masterRow[keyColumn] + "' already exists."));
					throw new Exception.Exception(errMessages);
				}
			}
			catch (SqlException)
			{
				throw;
			}
			catch
			{
				throw;
			}

			return true;
		}

		#endregion
	}
}
