/*
 * Reads, saves and deletes agency records by building EXECUTE command strings or stored-procedure
 * parameter arrays and handing them to the shared DataLib. Each instance holds one DataLib from
 * its constructor, and every method reads its DBInUse to choose the database name. Reads go
 * through GetDataTable with integer-converted ids and a quoted, bracketed sort column. SaveMaster
 * wraps one spSaveAgency call in a transaction that it commits or rolls back. DeleteMaster first
 * queries UXpolicy and, when any policy references the agency, raises an application exception
 * instead of deleting; every catch rethrows, so all errors reach the caller.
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
	///		DataManager class for Agency table for VMGold appliation
	/// </summary>
	internal class Agency 
	{
		#region Private Members

		/// <summary>
		/// Set only by the DataLib constructor; after the parameterless constructor it stays null,
		/// and every method then throws NullReferenceException on its first use of DBInUse or the
		/// library.
		/// </summary>
		private DataLib dataLibrary = null;

		#endregion

		#region Constructors

		/// <summary>
		///		constructor. Creates an object with no DataLib reference.
		///		Uses LocalServer database for data access
		/// </summary>
		internal Agency()
		{
		}

		/// <summary>
		///		constructor. Creates an object with specified DataLib reference.
		/// </summary>
		/// <param name="datalib">
		///		datalib is the DataLib reference used for Data access
		/// </param>
		internal Agency(DataLib datalib)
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

            // Builds a quoted T-SQL string argument: the column is wrapped in brackets with each ]
            // doubled, then each single quote is doubled, then the whole is quoted. Example:
            // "Name" gives '[Name]', "a]b" gives '[a]]b]', "O'x" gives '[O''x]'. Blank or
            // whitespace-only input gives ''. Trim only drives the blank test, so a non-blank
            // value is bracketed untrimmed, and a null argument throws at Trim.
            orderBy = "'" + (orderByColumn.Trim() != "" ? "[" + orderByColumn.Replace("]", "]]") + "]" : "").Replace("'", "''") + "'";

            try
            {
                // The procedure is qualified as database.owner.name, with the database chosen by
                // DBSettings from the library's DBInUse, and it receives the sort text as one
                // string argument.
                dataTable = this.dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spAgencyGetKeyRows " + orderBy);
               

            }
            catch (SqlException)
            {
                // Each catch here rethrows with a bare throw, so the original exception and its
                // stack trace reach the caller unchanged.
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
        /// <param name="AgencyID">
        /// Unique column
        /// </param>
        /// <returns>
        /// Returns the Master row
        /// </returns>
        internal DataRow GetMasterRow(object AgencyID)
        {
            DataTable dataTable = null;

            DataRow _agencyRow = null;

            try
            {
                // Convert.ToInt32 turns the id into an integer before it is concatenated, so only
                // an integer's text enters the command; a null id becomes 0, and a value that
                // cannot convert throws before any database call.
                dataTable = this.dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "."+ DBSettings.DBObjectOwner + ".spGetAgencyRow " + Convert.ToInt32(AgencyID));
                // When no row matches, a new detached row of the same table is returned instead of
                // null, so the caller still gets the result's columns with default or DBNull
                // values; if several rows come back, only the first is used.
                _agencyRow = dataTable.Rows.Count >= 1 ? dataTable.Rows[0] : dataTable.NewRow();

              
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

            return _agencyRow;
        }


        /// <summary>
        /// Saves the Master row
        /// </summary>
        /// <param name="AgencyRow">
        /// Master row
        /// </param>
        /// <returns>
        /// Returns true / false as the execution status
        /// </returns>
        internal bool SaveMaster(DataRow AgencyRow)
        {
            bool retVal = false;

            string spSaveAgency = "";

            IDbTransaction trans = null;

            IDbConnection con = null;

            IDbDataParameter[] storeParameters = null;

            try
            {
                // Stored Procedure name
                spSaveAgency = DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSaveAgency";

                con = dataLibrary.GetConnection();

                // The transaction is begun on the library's connection and passed to
                // ExecuteNonQuery below, so the save runs inside it.
                trans = con.BeginTransaction();


                #region sp_Parameter

                // Nine parameters are mapped by name from row columns of the same names; a column
                // missing from the row makes the indexer throw ArgumentException. The Char and
                // VarChar sizes set the declared lengths sent to the procedure.
                storeParameters = new IDbDataParameter[9];

                storeParameters[0] = new SqlParameter("@InsuID", SqlDbType.Int);
                storeParameters[0].Value = AgencyRow["InsuID"];

                storeParameters[1] = new SqlParameter("@AgenInit", SqlDbType.Char, 3);
                storeParameters[1].Value = AgencyRow["AgenInit"];

                storeParameters[2] = new SqlParameter("@AgenCode", SqlDbType.VarChar, 12);
                storeParameters[2].Value = AgencyRow["AgenCode"];

                storeParameters[3] = new SqlParameter("@AgenType", SqlDbType.SmallInt);
                storeParameters[3].Value = AgencyRow["AgenType"];

                storeParameters[4] = new SqlParameter("@AgenName", SqlDbType.VarChar, 25);
                storeParameters[4].Value = AgencyRow["AgenName"];

                storeParameters[5] = new SqlParameter("@AgenShorName", SqlDbType.VarChar, 15 );
                storeParameters[5].Value = AgencyRow["AgenShorName"];

                storeParameters[6] = new SqlParameter("@LiceReneDate", SqlDbType.DateTime );
                storeParameters[6].Value = AgencyRow["LiceReneDate"];

                storeParameters[7] = new SqlParameter("@ModiBy", SqlDbType.SmallInt);
                storeParameters[7].Value = AgencyRow["ModiBy"];

                storeParameters[8] = new SqlParameter("@AgenID", SqlDbType.Int);
                // AgenID is sent as a plain input, so nothing is read back into the row after the
                // save.
                storeParameters[8].Value = AgencyRow["AgenID"];

                #endregion

                this.dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, spSaveAgency, storeParameters);
               
                // Commit runs only after the procedure call returns without error, and retVal is
                // set after it, so the method returns true or throws.
                trans.Commit();
                retVal = true;
            }
            catch (SqlException)
            {                
                if (trans != null)
                {
                    // Rolls back before rethrowing so that a failed save commits nothing; trans is
                    // still null when the failure happened before BeginTransaction returned.
                    trans.Rollback();
                }
                throw;
            }
            catch (OleDbException)
            {
                if (trans != null)
                {
                    trans.Rollback();
                }
                throw;
            }
            catch
            {
                if (trans != null)
                {
                    trans.Rollback();
                }
                throw;
            }

            finally
            {
                storeParameters = null;

                if (trans != null)
                {
                    // The transaction is disposed on both paths; the failure path has already
                    // rolled it back.
                    trans.Dispose();
                }
            }

            return retVal;
        }


        /// <summary>
        /// Deletes the Master row
        /// </summary>
        /// <param name="AgencyID">
        /// Unique column
        /// </param>
        /// <returns>
        /// Returns true / false as the execution status
        /// </returns>
        internal bool DeleteMaster(object AgencyID)
        {

            bool retVal = false;

            ErrorCollection errMessages = null;

            string cmdText = "";

            string errMsg = "";

            int permission = 0;

            SeverityTypes errSeverity = SeverityTypes.Info;

            string errPath = "";


            try
            {
                //Deletion criteria for tables which are child tables to this table.
                // Only those tables need to checked which are child tables only.
                cmdText = "Execute " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spAgencyDelete " + Convert.ToInt32(AgencyID);


                errMessages = new ErrorCollection();

                #region  DepndantKeysCheck

                // Any UXpolicy row whose AgenID matches blocks the delete; the id is
                // integer-converted as in GetMasterRow.
                DataTable dataTable = this.dataLibrary.GetDataTable("Select PoliKey from " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".UXpolicy Where AgenID = " + Convert.ToInt32(AgencyID));

                if (dataTable.Rows.Count > 0)
                {
                    permission = 0;
                    errSeverity = SeverityTypes.Info;
                    errPath = "Agency";
                    errMsg = "Agency has Policies.\n Delete Policies related to this Agency first.";

                    // The blocker is recorded with ErrorTypes.Warning, Info severity, path
                    // "Agency" and permission 0; the check below filters on the Warning type, not
                    // on the severity.
                    errMessages.Add(
                            new Error(ErrorTypes.Warning, errSeverity
                            , permission, errPath, errMsg));
                }

                #endregion

                // if it contains the error collection with error type and warning type, 
                //then raise exception

                if (errMessages != null)
                {
                    if (errMessages.Filter(ErrorTypes.Warning).Count > 0)
                    {
                        // Throwing the application exception with the collection stops the method
                        // before spAgencyDelete runs; the bare catch below passes it to the caller
                        // unchanged.
                        throw new Exception.Exception(errMessages);
                    }
                }
                // else delete those records first and then delete the record from parent table
                dataLibrary.ExecuteNonQuery(CommandType.Text, cmdText);

                // Reached only after the delete returns, so the method returns true or throws.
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

        
        /// <summary>
        /// Saves the Address row
        /// </summary>
        /// <param name="addressDetails">
        /// Address row
        /// </param>
        /// <param name="trans">
        /// Transaction handle
        /// </param>
        /// <returns>
        /// Returns the Address ID
        /// </returns>
        private int SaveAddress(DataRow addressDetails, IDbTransaction trans)
        {
            IDbDataParameter[] spAddressSaveParameters = null;

            // Uses CommonDBName rather than AppDBName, so spAddressSave is called in the common
            // database while still joining the caller's transaction.
            string spAddressSave = DBSettings.CommonDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spAddressSave";

            int addressId = 0;

            try
            {
  
                #region  AddressSp_Parameter
                
                spAddressSaveParameters = new IDbDataParameter[11];

                spAddressSaveParameters[0] = new SqlParameter("@address1", SqlDbType.VarChar, 40);
                spAddressSaveParameters[0].Value = addressDetails["Addr1"];

                spAddressSaveParameters[1] = new SqlParameter("@address2", SqlDbType.VarChar, 40);
                spAddressSaveParameters[1].Value = addressDetails["Addr2"];

                spAddressSaveParameters[2] = new SqlParameter("@address3", SqlDbType.VarChar, 40);
                spAddressSaveParameters[2].Value = addressDetails["Addr3"];

                spAddressSaveParameters[3] = new SqlParameter("@address4", SqlDbType.VarChar, 40);
                spAddressSaveParameters[3].Value = addressDetails["Addr4"];

                spAddressSaveParameters[4] = new SqlParameter("@city", SqlDbType.VarChar, 40);
                spAddressSaveParameters[4].Value = addressDetails["City"];

                spAddressSaveParameters[5] = new SqlParameter("@stateID", SqlDbType.TinyInt);
                spAddressSaveParameters[5].Value = addressDetails["StatID"];

                spAddressSaveParameters[6] = new SqlParameter("@countryID", SqlDbType.SmallInt);
                spAddressSaveParameters[6].Value = addressDetails["CounID"];

                spAddressSaveParameters[7] = new SqlParameter("@stateDesc", SqlDbType.VarChar, 25);
                spAddressSaveParameters[7].Value = addressDetails["StatDesc"];

                spAddressSaveParameters[8] = new SqlParameter("@pinCode", SqlDbType.VarChar, 10);
                spAddressSaveParameters[8].Value = addressDetails["PinCode"];

                spAddressSaveParameters[9] = new SqlParameter("@subAreaID", SqlDbType.Int);
                spAddressSaveParameters[9].Value = addressDetails["SubAreaID"];

                spAddressSaveParameters[10] = new SqlParameter("@addressID", SqlDbType.Int);
                spAddressSaveParameters[10].Value = addressDetails["AddrID"];
                // InputOutput sends the row's current AddrID in and lets the procedure write an id
                // back into the same parameter.
                spAddressSaveParameters[10].Direction = ParameterDirection.InputOutput;

                #endregion

                // After the call the id is read back from the parameter; if the value there is
                // still DBNull, Convert.ToInt32 throws InvalidCastException.
                this.dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, spAddressSave, spAddressSaveParameters);
                
                // pass the AddressID generated from the insert command
                addressId = Convert.ToInt32(spAddressSaveParameters[10].Value);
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
                spAddressSaveParameters = null;
            }

            return addressId;
        
        }
		#endregion

	}
}
