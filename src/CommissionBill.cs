/*
 * Reads, saves and deletes commission bill records through the shared DataLib, using string-built
 * EXECUTE commands for reads and deletes and a parameter array for the save procedure. The DataLib
 * given at construction supplies the database name through DBInUse on every call. SaveMaster calls
 * spCommBillSave without a transaction. DeleteMaster first counts UXCommReceived rows and, when
 * any receipt references the bill, raises an application exception instead of deleting. Every
 * catch rethrows, so all errors reach the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;

using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;

using Bralerio.AppServices.Exception;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI
{
	/// <summary>
	///		DataManager class for CommissionBill table for VMGold appliation
	/// </summary>
	internal class CommissionBill 
	{
		#region Private Members

		/// <summary>
		/// Set only by the DataLib constructor; after the parameterless constructor it stays null,
		/// and every method throws NullReferenceException on its first use of the library.
		/// </summary>
		private DataLib dataLibrary = null;

		#endregion

		#region Constructors

		/// <summary>
		///		constructor. Creates an object with no DataLib reference.
		///		Uses LocalServer database for data access
		/// </summary>
		internal CommissionBill()
		{
		}

		/// <summary>
		///		constructor. Creates an object with specified DataLib reference.
		/// </summary>
		/// <param name="datalib">
		///		datalib is the DataLib reference used for Data access
		/// </param>
		internal CommissionBill(DataLib datalib)
		{
			this.dataLibrary = datalib;
		}

		#endregion

		#region Private Methods
		
		#endregion
 
		#region Internal Methods 

         /// <summary>
         /// Returns all the master information
         /// </summary>
         /// <param name="orderByColumn">
         /// Sort by column
         /// </param>
         /// <returns>
         /// Returns all the master information
         /// </returns>
        internal DataTable GetMasterKeyData(string orderByColumn)
        {

            DataTable dataTable = null;

            string orderBy = "";

            // Wraps the column in brackets with each ] doubled, doubles each single quote, then
            // quotes the whole, so the procedure gets one string argument. Example: "BillDate"
            // gives '[BillDate]', and blank input gives ''. A null argument throws at Trim.
            orderBy = "'" + (orderByColumn.Trim() != "" ? "[" + orderByColumn.Replace("]", "]]") + "]" : "").Replace("'", "''") + "'";

            try
            {
                // The procedure is qualified as database.owner.name, with the database taken from
                // DBSettings for the library's DBInUse.
                dataTable = this.dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCommBillGetKeyRows " + orderBy);

               
            }
            catch (SqlException)
            {
                throw;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            return dataTable;
        }


        /// <summary>
        /// Returns the Master row
        /// </summary>
        /// <param name="CommBillID">
        /// Unique column
        /// </param>
        /// <returns>
        /// Returns the Master row
        /// </returns>
        internal DataRow GetMasterRow(object CommBillID)
        {
            DataTable dataTable = null;

            DataRow _commBillRow = null;

            try
            {
                // The id is converted to an integer before concatenation; null becomes 0, and a
                // value that cannot convert throws before any database call.
                dataTable = this.dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCommBillGetRow " + Convert.ToInt32(CommBillID));
                // With no match, a new detached row of the same table is returned instead of null,
                // so callers still see the columns; with several matches, only the first row is
                // used.
                _commBillRow = dataTable.Rows.Count >= 1 ? dataTable.Rows[0] : dataTable.NewRow();
               
            }
            catch (SqlException)
            {
                throw;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            return _commBillRow;
        }


        /// <summary>
        /// Saves the Master row
        /// </summary>
        /// <param name="commBillRow">
        /// Master row
        /// </param>
        /// <returns>
        /// Returns true / false as the execution status
        /// </returns>
        internal bool SaveMaster(DataRow commBillRow)
        {
            bool retVal = false;

            // stored procedures
            string spCommBillSave = DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCommBillSave";

            // Twenty slots, one per procedure parameter, all filled below in the order passed to
            // spCommBillSave.
            IDbDataParameter[] storeParameters = new IDbDataParameter[20];

            IDbConnection con = null;

            try
            {
                // Checked after the procedure call; any Warning entry in it turns the save into an
                // application exception.
                ErrorCollection errMessages = new ErrorCollection();

                
                #region  BillSave_Parameter

                con = dataLibrary.GetConnection();

                // Each parameter reads the row column of the same name; a column missing from the
                // row makes the indexer throw ArgumentException.
                storeParameters[0] = new SqlParameter("@BillCode", SqlDbType.VarChar, 12);
                storeParameters[0].Value = commBillRow["BillCode"];

                storeParameters[1] = new SqlParameter("@BillDate", SqlDbType.SmallDateTime);
                storeParameters[1].Value = commBillRow["BillDate"];

                storeParameters[2] = new SqlParameter("@PaymPeriStarDate", SqlDbType.SmallDateTime);
                storeParameters[2].Value = commBillRow["PaymPeriStarDate"];

                storeParameters[3] = new SqlParameter("@PaymPeriEndDate", SqlDbType.SmallDateTime);
                storeParameters[3].Value = commBillRow["PaymPeriEndDate"];

                storeParameters[4] = new SqlParameter("@AgenID", SqlDbType.Int);
                storeParameters[4].Value = commBillRow["AgenID"];

                storeParameters[5] = new SqlParameter("@FirsYearComm", SqlDbType.Decimal);
                storeParameters[5].Value = commBillRow["FirsYearComm"];

                storeParameters[6] = new SqlParameter("@ReneComm", SqlDbType.Decimal);
                storeParameters[6].Value = commBillRow["ReneComm"];

                storeParameters[7] = new SqlParameter("@BonuComm", SqlDbType.Decimal);
                storeParameters[7].Value = commBillRow["BonuComm"];

                storeParameters[8] = new SqlParameter("@TopUpComm", SqlDbType.Decimal);
                storeParameters[8].Value = commBillRow["TopUpComm"];

                storeParameters[9] = new SqlParameter("@Recoveries", SqlDbType.Decimal);
                storeParameters[9].Value = commBillRow["Recoveries"];

                storeParameters[10] = new SqlParameter("@ServTax", SqlDbType.Decimal);
                storeParameters[10].Value = commBillRow["ServTax"];

                storeParameters[11] = new SqlParameter("@TDS", SqlDbType.Decimal);
                storeParameters[11].Value = commBillRow["TDS"];

                storeParameters[12] = new SqlParameter("@OtheDedu", SqlDbType.Decimal );
                storeParameters[12].Value = commBillRow["OtheDedu"];

                storeParameters[13] = new SqlParameter("@NettAmou", SqlDbType.Decimal);
                storeParameters[13].Value = commBillRow["NettAmou"];

                // The payment mode is sent as a single fixed-length character.
                storeParameters[14] = new SqlParameter("@ModeofPaym", SqlDbType.Char, 1);
                storeParameters[14].Value = commBillRow["ModeofPaym"];

                storeParameters[15] = new SqlParameter("@CheqNumb", SqlDbType.VarChar, 15);
                storeParameters[15].Value = commBillRow["CheqNumb"];

                storeParameters[16] = new SqlParameter("@BankBran", SqlDbType.VarChar, 50);
                storeParameters[16].Value = commBillRow["BankBran"];

                storeParameters[17] = new SqlParameter("@Remarks", SqlDbType.VarChar, 50);
                storeParameters[17].Value = commBillRow["Remarks"];

                storeParameters[18] = new SqlParameter("@ModiBy", SqlDbType.SmallInt);
                storeParameters[18].Value = commBillRow["ModiBy"];

                // CommBillID is sent as a plain input, and nothing is read back into the row after
                // the call.
                storeParameters[19] = new SqlParameter("@CommBillID", SqlDbType.Int);
                storeParameters[19].Value = commBillRow["CommBillID"];

                #endregion

                // No transaction handle is passed, so the procedure runs as its own unit.
                this.dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, spCommBillSave, storeParameters);

                if (errMessages.Filter(ErrorTypes.Warning).Count > 0)
                {
                    throw new Exception.Exception(errMessages);
                }
                 
                // Reached only after the call returns and the warning check passes, so the method
                // returns true or throws.
                retVal = true;
            }

            
            catch (SqlException)
            {
                throw;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            finally
            {
                storeParameters = null;
            }

            return retVal;
        }


        /// <summary>
        /// Deletes the Master row
        /// </summary>
        /// <param name="CommBillID">
        /// Unique column
        /// </param>
        /// <returns>
        /// Returns true / false as the execution status
        /// </returns>
        internal bool DeleteMaster(object CommBillID)
        {

            bool retVal = false;

            string cmdText = "";

            int useCount = 0;

            try
            {
                // first get the count from the commissionreceived table
                cmdText = "SELECT Count(CommBillID) FROM " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".UXCommReceived WHERE CommBillID = " + Convert.ToInt32(CommBillID);
                
                // ExecuteScalar returns the single count value, which is converted to a short for
                // the test below.
                useCount = Convert.ToInt16(dataLibrary.ExecuteScalar(CommandType.Text, cmdText));

                // Any receipt blocks deletion: a count of 2 takes this branch and throws, while 0
                // falls through to spCommBillDelete.
                if (useCount > 0)
                {
                    retVal = false;

                    ErrorCollection errMessages = new ErrorCollection();

                    string errMsg = "You cannot delete this Commission Bill record, " + "\nReceipt exists for this record";

                    // The blocker is recorded with ErrorTypes.Warning, Error severity, permission
                    // 0 and path "CommReceived"; the thrown exception carries this collection to
                    // the caller.
                    errMessages.Add(
                            new Error(ErrorTypes.Warning, SeverityTypes.Error
                            , 0, "CommReceived", errMsg));

                    // Throw the exception along with the above error.
                    throw new Exception.Exception(errMessages);
                }
                
               // The id is integer-converted again, as in the count query.
               cmdText = "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCommBillDelete " + Convert.ToInt32(CommBillID);

                // Runs without a transaction, so the receipt count and the delete are separate
                // statements.
                dataLibrary.ExecuteNonQuery(CommandType.Text, cmdText);

                retVal = true;
            }


            catch (SqlException)
            {
                throw;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            return retVal;
        }
		#endregion

	}
}
