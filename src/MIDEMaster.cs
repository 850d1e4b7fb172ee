namespace Bralerio.Shared.VMGold.MI
{
	/// <summary>
	///		The masters whose rows MasterValidate checks
	/// </summary>
	public enum MIDEMaster
	{
		Agency,
		CommBill,
		RiderType,
		ULIPType
	}
}
