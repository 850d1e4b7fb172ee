using System.Data;
using Bralerio.Shared;

namespace Bralerio.AppServices.DataAccess.IDAL.VMGold
{
	/// <summary>
	///		The jobs of a master: validate, get one row, list key rows, save and delete
	/// </summary>
	public interface IDEMasterDAL
	{
		bool ValidateMaster(DataRow masterRow);

		DataRow GetMasterRow(object masterID);

		DataTable GetMasterKeyData(string sortColumn);

		bool SaveMaster(DataRow masterRow);

		bool DeleteMaster(object masterID);
	}

	/// <summary>
	///		A master that also gives look up view data
	/// </summary>
	public interface IDEMasterDALExtended : IDEMasterDAL
	{
		DataSet GetLookUpViewData(DBParameters parameters);
	}
}
