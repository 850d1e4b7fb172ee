/*
 * Reads, saves and deletes ULIP fund master records by running stored procedures through a shared
 * DataLib. ULIPFundMaster is the public interface implementation and ULIPFund is the internal
 * worker. Each public call builds a new ULIPFund on the same DataLib and returns its result, while
 * validation goes to MasterValidate with the ULIP type. Every procedure name is qualified with the
 * application database name for the DataLib's current database and with the configured object
 * owner.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.VMGold;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI
{
    /// <summary>
    /// Summary description for ULIPFund.
    /// </summary>
    internal class ULIPFund
    {
        /// <summary>
        /// Must be set through the DataLib constructor before any method runs, because the
        /// parameterless constructor leaves it null and every method dereferences it.
        /// </summary>
        DataLib dataLibrary = null;

        public ULIPFund()
        {
        }

        internal ULIPFund(DataLib datalib)
        {
            dataLibrary = datalib;
        }

        internal DataTable GetMasterKeyData(string orderByColumn)
        {
            DataTable dataTable = null;
            try {
                // A non-empty column is wrapped in brackets, with any closing bracket doubled.
                // Single quotes are then doubled and the whole value is quoted, so it passes as
                // one string argument. "FundName" becomes '[FundName]', "a]b" becomes '[a]]b]',
                // and an all-space value becomes ''. Trim only decides emptiness, so surrounding
                // spaces stay inside the brackets. A null column throws before any query runs.
                string orderBy = "'" + (orderByColumn.Trim() != "" ? "[" + orderByColumn.Replace("]", "]]") + "]" : "").Replace("'", "''") + "'";
                dataTable = dataLibrary.GetDataTable("EXEC " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUlipFundGetKeyRow " + orderBy);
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

        internal DataRow GetMasterRow(object fundID)
        {
            DataTable dataTable = null;
            DataRow dataRow = null;
            try {
                // Convert.ToInt32 turns a null ID into 0 and throws on non-numeric text before the
                // command is sent.
                dataTable = dataLibrary.GetDataTable("EXEC " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUlipFundGetRow " + Convert.ToInt32(fundID));
                // When nothing matches, a new detached row with the result table's columns is
                // returned, so callers get an empty record to fill in rather than null.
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

        internal bool SaveMaster(DataRow fundRow)
        {
            IDbDataParameter[] parameters;
            const string SAVE_ULIP_FUND_SP = ".spUlipFundSave";
            String cmdText;
            bool saveResult = false;

            try
            {
                ErrorCollection saveErrors = new ErrorCollection();
                // Built as database.owner.spUlipFundSave and run as a stored procedure, so it
                // needs no EXEC keyword, unlike the text commands elsewhere.
                cmdText = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + SAVE_ULIP_FUND_SP;

                // Values are copied straight from the row, so its column names must match exactly,
                // including FundShorName, or the indexer throws. The sizes 60, 20 and 1 bound the
                // text parameters.
                parameters = new IDbDataParameter[6];
                parameters[0] = new SqlParameter("@InsurerID", SqlDbType.Int);
                parameters[0].Value = fundRow["InsuID"];
                parameters[1] = new SqlParameter("@FundName", SqlDbType.VarChar, 60);
                parameters[1].Value = fundRow["FundName"];
                parameters[2] = new SqlParameter("@FundShortName", SqlDbType.VarChar, 20);
                parameters[2].Value = fundRow["FundShorName"];
                parameters[3] = new SqlParameter("@FundCate", SqlDbType.VarChar, 1);
                parameters[3].Value = fundRow["FundCate"];
                parameters[4] = new SqlParameter("@InceDate", SqlDbType.SmallDateTime);
                parameters[4].Value = fundRow["InceDate"];
                parameters[5] = new SqlParameter("@FundID", SqlDbType.Int);
                parameters[5].Value = fundRow["FundID"];

                dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, cmdText, parameters);
                // If the collection holds any index-duplicate entries, the method throws the
                // project exception carrying them instead of returning.
                if (saveErrors.Filter(ErrorTypes.IndexDuplicate).Count > 0)
                {	// Checks if a DataBase Error- Index/Primary key duplicate- occured in SP
                    throw new Exception.Exception(saveErrors);
                }
                // Reached only after the procedure and the check complete, so this method never
                // returns false; failures surface as exceptions.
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
            finally
            {
                parameters = null;
            }
            return saveResult;
        }

        internal bool DeleteMaster(object fundID)
        {
            bool result = false;
            try
            {
                // The trailing space separates the procedure name from the ID, so ID 7 gives
                // "EXECUTE database.owner.spUlipFundDelete 7". The method returns true whenever
                // the command completes without an exception.
                const string DELETE_ULIP_FUND_SP = ".spUlipFundDelete ";
                string cmdText = "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + DELETE_ULIP_FUND_SP + Convert.ToInt32(fundID);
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

    /// <summary>
    /// ULIP Fund Master Data Access Layer.
    /// </summary>
    public class ULIPFundMaster : IDEMasterDALExtended, IDEMasterDAL
    {
        DataLib dataLibrary = null;

        #region -- Constructors
        public ULIPFundMaster()
        {
        }

        public ULIPFundMaster(DataLib datalib)
        {
            dataLibrary = datalib;
        }
        #endregion //constructors

        /// <summary>
        /// Always returns null for any parameters.
        /// </summary>
        public DataSet GetLookUpViewData(Shared.DBParameters parameters)
        {
            return null;
        }
        public bool ValidateMaster(DataRow masterRow)
        {
            try
            {
                MasterValidate masterValidator = new MasterValidate(this.dataLibrary);
                // Uniqueness is checked against the ULIP fund type; the catch blocks rethrow
                // unchanged, as in the rider master.
                return (masterValidator.CheckUniqueValidation(masterRow, MIDEMaster.ULIPType));
            }
            catch
            {
                throw;
            }
        }
        public DataRow GetMasterRow(object fundID)
        {
            try
            {
                ULIPFund fund = new ULIPFund(this.dataLibrary);
                return (fund.GetMasterRow(fundID));
            }
            catch
            {
                throw;
            }
        }
        public bool DeleteMaster(object fundID)
        {
            try
            {
                ULIPFund fund = new ULIPFund(this.dataLibrary);
                return (fund.DeleteMaster(fundID));
            }
            catch
            {
                throw;
            }
        }
        public bool SaveMaster(DataRow ulipFundRow)
        {
            try
            {
                ULIPFund fund = new ULIPFund(this.dataLibrary);
                return (fund.SaveMaster(ulipFundRow));
            }
            catch
            {
                throw;
            }
         
        }

        public DataTable GetMasterKeyData(string sortColumn)
        {
            try
            {
                ULIPFund fund = new ULIPFund(this.dataLibrary);
                return (fund.GetMasterKeyData(sortColumn));
            }
            catch
            {
                throw;
            }
        }

    }
}
