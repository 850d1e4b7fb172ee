/*
 * Reads, saves and deletes rider rows through stored procedures named database.dbo.procedure, with
 * the database taken from the DataLib's Initial Catalog. The reads and the delete send EXEC text
 * with their argument written into it, while the save binds typed parameters to spRiderSave. All
 * of them share the DataLib's one connection. Both catch blocks in each method rethrow unchanged,
 * so errors reach the caller as they were raised.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI
{
    /// <summary>
    /// DataManager class for the Rider table, used by RiderMaster.
    /// </summary>
    internal class Rider
    {
        /// <summary>
        /// Set once by the constructor; every method takes its connection and its database name
        /// from it.
        /// </summary>
        DataLib dataLibrary = null;

        internal Rider(DataLib datalib)
        {
            dataLibrary = datalib;
        }

        /// <summary>
        /// Returns the key rows sorted by the column, quoted as the other masters quote it.
        /// </summary>
        internal DataTable GetMasterKeyData(string orderByColumn)
        {
            DataTable dataTable = null;
            try
            {
                // The column goes into brackets with ] doubled, then the whole text becomes a
                // quoted T-SQL string with ' doubled and is passed as the procedure's one
                // argument. For example, RideName gives '[RideName]', a]b gives '[a]]b]', and a
                // blank name gives ''. A null orderByColumn makes Trim throw
                // NullReferenceException, which the catch below rethrows.
                string orderBy = "'" + (orderByColumn.Trim() != "" ? "[" + orderByColumn.Replace("]", "]]") + "]" : "").Replace("'", "''") + "'";
                dataTable = dataLibrary.GetDataTable("EXEC " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spRiderGetKeyRows " + orderBy);
            }
            catch (SqlException)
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
        /// Returns the rider row, or a new detached row when the ID is missing.
        /// </summary>
        internal DataRow GetMasterRow(object riderID)
        {
            DataTable dataTable = null;
            DataRow dataRow = null;
            try
            {
                // Convert.ToInt32 puts only digits into the command text: a null ID gives 0, while
                // DBNull or a non-numeric string throws before any call.
                dataTable = dataLibrary.GetDataTable("EXEC " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spRiderGetRow " + Convert.ToInt32(riderID));
                // When the procedure returns no row, NewRow gives a detached row with the result's
                // columns that is not added to the table; with several rows only the first is
                // returned.
                dataRow = (dataTable.Rows.Count >= 1 ? dataTable.Rows[0] : dataTable.NewRow());
            }
            catch (SqlException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            return dataRow;
        }

        /// <summary>
        /// Saves the rider row: updates the row with its RideID, else inserts a new one.
        /// </summary>
        internal bool SaveMaster(DataRow riderRow)
        {
            IDbDataParameter[] parameters;
            String cmdText;
            bool saveResult = false;

            try
            {
                cmdText = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spRiderSave";

                parameters = new IDbDataParameter[4];
                parameters[0] = new SqlParameter("@InsuID", SqlDbType.Int);
                parameters[0].Value = riderRow["InsuID"];
                parameters[1] = new SqlParameter("@RideName", SqlDbType.VarChar, 50);
                parameters[1].Value = riderRow["RideName"];
                parameters[2] = new SqlParameter("@RideShorName", SqlDbType.VarChar, 15);
                parameters[2].Value = riderRow["RideShorName"];
                parameters[3] = new SqlParameter("@RideID", SqlDbType.Int);
                parameters[3].Value = riderRow["RideID"];

                // The count of changed rows is discarded, so the method returns true whenever the
                // call does not throw and never returns false.
                dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, cmdText, parameters);
                saveResult = true;
            }
            catch (SqlException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            return saveResult;
        }

        /// <summary>
        /// Deletes the rider row.
        /// </summary>
        internal bool DeleteMaster(object riderID)
        {
            bool result = false;
            try
            {
                string cmdText = "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spRiderDelete " + Convert.ToInt32(riderID);
                dataLibrary.ExecuteNonQuery(CommandType.Text, cmdText);
                result = true;
            }
            catch (SqlException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            return result;
        }
    }
}
