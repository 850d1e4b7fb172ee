/*
 * Serves rider master records through the IDEMasterDAL and IDEMasterDALExtended contracts by
 * passing each call to a helper built on the DataLib supplied at construction. Validation goes to
 * MasterValidate with the rider type. Row fetch, key listing, deletion and saving each create a
 * new Rider on the same DataLib and return its result unchanged.
 */
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared;
using Bralerio.Shared.VMGold;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.VMGold.MI;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI
{
    public class RiderMaster : IDEMasterDALExtended, IDEMasterDAL
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, and every helper created below
        /// then receives null.
        /// </summary>
        private DataLib dataLibrary = null;

        public RiderMaster()
        {
        }

        public RiderMaster(DataLib datalib)
        {
            this.dataLibrary = datalib;
        }
        /// <summary>
        /// The getter always returns null and the setter discards the value, so filters set by
        /// callers never reach any query made here.
        /// </summary>
        public DBParameters FilterParameters
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        #region IDEMasterDALExtended Members

        /// <summary>
        /// Always returns null whatever the parameters, so callers must handle a missing DataSet.
        /// </summary>
        public System.Data.DataSet GetLookUpViewData(DBParameters parameters)
        {
            return null;
        }

        #endregion
        # region "IDEMaster Members"

        public bool ValidateMaster(DataRow masterRow)
        {
            try
            {
                // Uniqueness is checked against the rider master type. The bare throw in each
                // catch rethrows with the original stack trace, so exceptions arrive exactly as
                // the helper raised them.
                MasterValidate masterValidator = new MasterValidate(this.dataLibrary);
                return (masterValidator.CheckUniqueValidation(masterRow, MIDEMaster.RiderType));
            }
            catch
            {
                throw;
            }
        }
        public System.Data.DataRow GetMasterRow(object RiderID)
        {
            try
            {
                Rider rider = new Rider(this.dataLibrary);
                return (rider.GetMasterRow(RiderID));
 
            }
            catch
            {
                throw;
            }
        }
        public System.Data.DataTable GetMasterKeyData(string sortColumn)
        {
            try
            {
                 Rider rider = new Rider(this.dataLibrary);
                return (rider.GetMasterKeyData(sortColumn));
            }
            catch
            {
                throw;
            }
        }
        public bool DeleteMaster(object RiderID)
        {
            try
            {
                 Rider rider = new Rider(this.dataLibrary);
                return (rider.DeleteMaster(RiderID));
            }
            catch
            {
                throw;
            }
        }
        public bool SaveMaster(DataRow RiderRow)
        {
            try
            {
                Rider rider = new Rider(this.dataLibrary);
                return (rider.SaveMaster(RiderRow));
            }
            catch
            {
                throw;
            }
        }
        # endregion
    }
}
