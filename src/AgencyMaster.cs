using System.Data;
using System.Data.SqlClient;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.VMGold;
using System.Data.OleDb;
using Bralerio.Shared.VMGold.MI;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI
{
	/// <summary>
	///		SQL Server DAL implementation for Agency Master
	///		This class will implement the interfaces:
	///			1) IDEMasterDALExtended
	///				- Inherits from IDEMasterDAL. Look for IDEMasterDAL
	///			2) IDEMasterDAL
	///				1) GetMasterKeyData
	///				   - Returns just the keys and description for lookup
	///				2) GetMasterRow
	///				   - Returns a master row
	///				3) SaveMaster
	///				   - Saves a master row back to database and returns back the line id
	///					 of the master row. Also, generates the key for a new key type
	///				4) DeleteMaster
	///				   - Deletes the master row
	/// </summary>
	public class AgencyMaster: IDEMasterDALExtended
	{

		#region Private Members

		/// <summary>
		/// Stays null with the parameterless constructor. Every method then fails with
		/// NullReferenceException when it first reaches the database.
		/// </summary>
		private DataLib dataLibrary = null;

		#endregion	

		#region Constructor

		/// <summary>
		///		constructor. Creates an object with no DataLib reference.
		///		Uses LocalServer database for data access
		/// </summary>
		public AgencyMaster()
		{

		}

		/// <summary>
		///		constructor. Creates an object with specified DataLib reference.
		/// </summary>
		/// <param name="datalib">
		///		datalib is the DataLib reference used for Data access
		/// </param>
		public AgencyMaster(DataLib datalib) 
		{
			this.dataLibrary = datalib;
		}

		#endregion


		#region IDEMasterDAL Implmentation

		#region Public Properties

		/// <summary>
		///		FilterParameters property. 
		///		No Implementation required because the underlying data source 
		///		does not have a set of such parameters. 
		/// </summary>
		public Shared.DBParameters FilterParameters
		{
			get 
			{
				return null;
			}
			set
			{
		
			}
		}

		#endregion
	
		#region Public Methods

		/// <summary>
		///		GetLookUpViewData Returns a dataset containing the look up data for the master
		/// </summary>
		/// <param name="parameters">
		///		the filter parameters
		/// </param>
		/// <returns>
		///		A dataset containing the look up view data
		///		Should throw an exception in case of an error
		/// </returns>
		public DataSet GetLookUpViewData(Shared.DBParameters parameters)
		{
			return null;
		}

		/// <summary>
		///		ValidateMaster
		///		
		///		Validates a data row corresponding with the primary key.
		///		
		///		Checks whether the main key is unique.
		///		
		///		Throws an exception if the row is not unique
		/// </summary>
		/// <param name="masterRow">
		///		The datarow that has to be validated.
		/// </param>
		public bool ValidateMaster(DataRow masterRow)
		{
			try
			{
				MasterValidate masterValidate = new MasterValidate(this.dataLibrary);

				// The uniqueness rules are picked by MIDEMaster.Agency, so this constant must
				// match the entity being checked.
				return masterValidate.CheckUniqueValidation(masterRow, MIDEMaster.Agency);
			}
			catch
			{
				throw;
			}

		}

        /// <summary>
        /// Get the Agency information of the specified AgencyID
        /// </summary>
        /// <param name="AgencyID">
        /// Agency ID; which needs to be fetched
        /// </param>
        /// <returns>
        /// Master row.
        /// </returns>
        public DataRow GetMasterRow(object AgencyID)
        {
            try
            {
                //Uses data access class to return the master row
                Agency agency = new Agency(this.dataLibrary);
                return agency.GetMasterRow(AgencyID);
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Deletes the Agency information
        /// </summary>
        /// <param name="AgencyID">
        /// Agency ID, which needs to be deleted
        /// </param>
        /// <returns>
        /// Returns the execution status as true / false.
        /// </returns>
        public bool DeleteMaster(object AgencyID)
        {
            try
            {
                //Uses the data access class to delete the master row
                Agency agency = new Agency(this.dataLibrary);
                // Throws the AppServices exception carrying the warning when policies still
                // reference the agency. A false return does not occur.
                return agency.DeleteMaster(AgencyID);
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Saves the Agency data
        /// </summary>
        /// <param name="AgencyRow">
        /// This is the datarow
        /// This contains the datatable:Agency
        /// </param>
        /// <returns>
        /// Returns the execution status as true/false
        /// </returns>
        public bool SaveMaster(DataRow AgencyRow)
        {
            try
            {
                // Uses data access class to save the master row
                Agency agency = new Agency(this.dataLibrary);
                return agency.SaveMaster(AgencyRow);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This returns all the master information
        /// </summary>
        /// <returns>
        /// This itself contains the key and description for the LookUp control
        /// </returns>
        public DataTable GetMasterKeyData(string sortColumn)
        {
            try
            {
                //Uses data access class to return the master key data
                Agency agency = new Agency(this.dataLibrary);
                // The sort column is quoted and escaped inside Agency before it reaches the
                // procedure.
                return agency.GetMasterKeyData(sortColumn);
            }
            catch
            {
                throw;
            }
        }

		#endregion 
	

		#endregion


	}
}
