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
	///		SQL Server DAL implementation for CommissionBill Master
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
	public class CommissionBillMaster: IDEMasterDALExtended
	{

		#region Private Members

		/// <summary>
		/// Null when the parameterless constructor is used. Then every data method throws once it
		/// touches the database.
		/// </summary>
		private DataLib dataLibrary = null;

		#endregion	

		#region Constructor

		/// <summary>
		///		constructor. Creates an object with no DataLib reference.
		///		Uses LocalServer database for data access
		/// </summary>
		public CommissionBillMaster()
		{

		}

		/// <summary>
		///		constructor. Creates an object with specified DataLib reference.
		/// </summary>
		/// <param name="datalib">
		///		datalib is the DataLib reference used for Data access
		/// </param>
		public CommissionBillMaster(DataLib datalib) 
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

				// MIDEMaster.CommBill selects the key rules. Using another constant would check
				// the wrong entity's uniqueness.
				return masterValidate.CheckUniqueValidation(masterRow, MIDEMaster.CommBill);
			}
			catch
			{
				throw;
			}

		}

        /// <summary>
        /// Get the CommissionBill information of the specified CommBillID
        /// </summary>
        /// <param name="CommBillID">
        /// CommissionBill ID; which needs to be fetched
        /// </param>
        /// <returns>
        /// Master row.
        /// </returns>
        public DataRow GetMasterRow(object CommBillID)
        {
            try
            {
                //Uses data access class to return the master row
                CommissionBill commBill = new CommissionBill(this.dataLibrary);
                // May return a new, detached row when the ID does not exist, never null.
                return commBill.GetMasterRow(CommBillID);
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
                CommissionBill commBill = new CommissionBill(this.dataLibrary);
                return commBill.GetMasterKeyData(sortColumn);
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Deletes the CommissionBill information
        /// </summary>
        /// <param name="commBillID">
        /// CommissionBill ID, which needs to be deleted
        /// </param>
        /// <returns>
        /// Returns the execution status as true / false.
        /// </returns>
        public bool DeleteMaster(object commBillID)
        {
            try
            {
                //Uses the data access class to delete the master row
                CommissionBill commBill = new CommissionBill(this.dataLibrary);
                // When receipts exist, this throws the AppServices exception with the CommReceived
                // warning instead of returning false.
                return commBill.DeleteMaster(commBillID);
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Saves the CommissionBill data
        /// </summary>
        /// <param name="commBillRow">
        /// This is the datarow
        /// This contains the datatable:Commission Bill
        /// </param>
        /// <returns>
        /// Returns the execution status as true/false
        /// </returns>
        public bool SaveMaster(DataRow commBillRow)
        {
            try
            {
                // Uses data access class to save the master row
                CommissionBill commBill = new CommissionBill(this.dataLibrary);
                // The save is not wrapped in a transaction, unlike the agency save.
                return commBill.SaveMaster(commBillRow);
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
