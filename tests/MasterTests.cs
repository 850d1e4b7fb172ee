/*
 * Tests the four master data-access classes against a TDS server that the StandIn fixture starts
 * once and shares across the class. Each theory runs once per entry in Masters, so one test body
 * covers every master through its constructor, column names and fill action. SaveNew is the shared
 * path: it takes a blank row from GetMasterRow(0), fills it, saves it, then finds the new ID by
 * scanning GetMasterKeyData("") for the key. The database is never cleared between tests, so every
 * key comes from NewKey and row counts are only compared before and after.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.DataAccess;
using SqlServerStandIn;
using Xunit;

namespace Tests
{
	/// <summary>
	///		The SQL Server stand-in, started once for the tests on a free port with sql/Schema.sql
	/// </summary>
	public class StandIn : IDisposable
	{
		/// <summary>
		/// Port 0 is passed here, and ConnectionString reads the port in use back from Server.Port.
		/// </summary>
		public TdsServer Server = new TdsServer(0, Path.Combine(AppContext.BaseDirectory, "Schema.sql"));

		public string ConnectionString
		{
			get { return "Data Source=127.0.0.1," + this.Server.Port + ";Initial Catalog=VMGold;User ID=sa;Password=x;Encrypt=False"; }
		}

		public void Dispose()
		{
			// xUnit disposes a class fixture once, after the last test in the class.
			this.Server.Dispose();
		}
	}

	/// <summary>
	///		The jobs of the four masters, through their public classes, against the stand-in
	/// </summary>
	public class MasterTests : IClassFixture<StandIn>
	{
		#region Masters

		/// <summary>
		///		Per master: how to make it, its ID, key and sort columns, and a row's values for a key
		/// </summary>
		private class Master
		{
			/// <summary>
			/// Fill sets only the columns it names; the round-trip test compares every column, so
			/// any other column must come back from the database at its new-row default.
			/// </summary>
			public Func<DataLib, IDEMasterDAL> Create;
			public string Id, Key, Sort;
			public Action<DataRow, string> Fill;
		}

		/// <summary>
		/// The dictionary keys become the theory case names through MasterNames.
		/// </summary>
		private static readonly Dictionary<string, Master> Masters = new Dictionary<string, Master>
		{
			["Agency"] = new Master
			{
				Create = d => new AgencyMaster(d), Id = "AgenID", Key = "AgenCode", Sort = "AgenName",
				Fill = (r, k) =>
				{
					r["InsuID"] = 1; r["AgenInit"] = "ABC"; r["AgenCode"] = k; r["AgenType"] = 2; r["AgenName"] = k + " agency";
					// The time has seconds, so the round-trip test checks that the stored value
					// keeps them.
					r["AgenShorName"] = k; r["LiceReneDate"] = new DateTime(2027, 3, 31, 10, 30, 15); r["ModiBy"] = 7;
				}
			},
			["CommissionBill"] = new Master
			{
				Create = d => new CommissionBillMaster(d), Id = "CommBillID", Key = "BillCode", Sort = "BillCode",
				Fill = (r, k) =>
				{
					r["BillCode"] = k; r["BillDate"] = new DateTime(2026, 11, 30); r["PaymPeriStarDate"] = new DateTime(2026, 11, 1);
					r["PaymPeriEndDate"] = new DateTime(2026, 11, 30, 23, 59, 0); r["AgenID"] = 3; r["FirsYearComm"] = 1234.5m;
					r["ReneComm"] = 200m; r["BonuComm"] = 0m; r["TopUpComm"] = 10.25m; r["Recoveries"] = -5.1m; r["ServTax"] = 12.36m;
					// A ten-digit amount with cents must read back equal, so the column must hold
					// it without rounding.
					r["TDS"] = 100m; r["OtheDedu"] = 0.01m; r["NettAmou"] = 9876543210.99m; r["ModeofPaym"] = "C";
					r["CheqNumb"] = "123456"; r["BankBran"] = "Main branch"; r["Remarks"] = "November"; r["ModiBy"] = 7;
				}
			},
			["Rider"] = new Master
			{
				Create = d => new RiderMaster(d), Id = "RideID", Key = "RideName", Sort = "RideName",
				Fill = (r, k) => { r["InsuID"] = 1; r["RideName"] = k; r["RideShorName"] = "ADB"; }
			},
			["ULIPFund"] = new Master
			{
				Create = d => new ULIPFundMaster(d), Id = "FundID", Key = "FundName", Sort = "FundName",
				Fill = (r, k) => { r["InsuID"] = 1; r["FundName"] = k; r["FundShorName"] = "GRW"; r["FundCate"] = "E"; r["InceDate"] = new DateTime(2020, 4, 1); }
			},
		};

		public static IEnumerable<object[]> MasterNames
		{
			get { return Masters.Keys.Select(name => new object[] { name }); }
		}

		#endregion

		/// <summary>
		/// Static, so keys stay distinct across the fresh class instance xUnit makes for each test;
		/// the first NewKey("S") gives "S1".
		/// </summary>
		private static int lastKey = 0;

		private readonly DataLib dataLib;

		public MasterTests(StandIn standIn)
		{
			// Each test gets its own DataLib, and all of them point at the same shared server.
			this.dataLib = new DataLib(standIn.ConnectionString);
		}

		/// <summary>
		///		Saves a new row for the key and returns its ID, found through the key rows
		/// </summary>
		private int SaveNew(Master master, string key)
		{
			IDEMasterDAL dal = master.Create(this.dataLib);
			DataRow row = dal.GetMasterRow(0);
			master.Fill(row, key);
			Assert.True(dal.SaveMaster(row));
			// Single throws if the key matches no row or several, so keys must be unique across
			// all tests.
			return dal.GetMasterKeyData("").Rows.Cast<DataRow>().Where(r => (string)r[master.Key] == key).Select(r => (int)r[master.Id]).Single();
		}

		private static string NewKey(string prefix)
		{
			// Interlocked.Increment gives each caller a distinct number even when threads call at
			// once.
			return prefix + Interlocked.Increment(ref lastKey);
		}

		[Theory]
		[MemberData(nameof(MasterNames))]
		public void SaveInsertsANewRowThenUpdatesIt(string name)
		{
			Master master = Masters[name];
			IDEMasterDAL dal = master.Create(this.dataLib);
			int id = this.SaveNew(master, NewKey("S"));
			// The count is taken after the insert, so the update below must change that row and
			// add none.
			int count = dal.GetMasterKeyData("").Rows.Count;

			DataRow row = dal.GetMasterRow(id);
			string renamed = NewKey("R");
			row[master.Key] = renamed;
			Assert.True(dal.SaveMaster(row));

			Assert.Equal(renamed, dal.GetMasterRow(id)[master.Key]);
			Assert.Equal(count, dal.GetMasterKeyData("").Rows.Count);
		}

		[Theory]
		[MemberData(nameof(MasterNames))]
		public void KeyRowsAreSortedByTheColumnAsked(string name)
		{
			Master master = Masters[name];
			IDEMasterDAL dal = master.Create(this.dataLib);
			// Z is saved before A, so ID order and sort order differ for at least these two rows.
			this.SaveNew(master, NewKey("Z"));
			this.SaveNew(master, NewKey("A"));

			List<string> sorted = dal.GetMasterKeyData(master.Sort).Rows.Cast<DataRow>().Select(r => (string)r[master.Sort]).ToList();
			// The rows as returned must already be in ordinal order of the sort column.
			Assert.Equal(sorted.OrderBy(s => s, StringComparer.Ordinal), sorted);

			// A blank column, or one holding ] or ', keeps the ID order and changes nothing.
			List<int> ids = dal.GetMasterKeyData("").Rows.Cast<DataRow>().Select(r => (int)r[master.Id]).ToList();
			Assert.Equal(ids.OrderBy(i => i), ids);
			Assert.Equal(ids, dal.GetMasterKeyData(master.Sort + "]'; DROP TABLE UXRider --").Rows.Cast<DataRow>().Select(r => (int)r[master.Id]));
			Assert.Equal(ids.Count, dal.GetMasterKeyData("").Rows.Count);
		}

		[Theory]
		[MemberData(nameof(MasterNames))]
		public void GetRowReturnsTheSavedValuesOrANewDetachedRow(string name)
		{
			Master master = Masters[name];
			IDEMasterDAL dal = master.Create(this.dataLib);
			string key = NewKey("G");
			int id = this.SaveNew(master, key);

			DataRow saved = dal.GetMasterRow(id);
			// NewRow on the saved table gives the same columns and defaults, so expected differs
			// from saved only in the values Fill sets.
			DataRow expected = saved.Table.NewRow();
			master.Fill(expected, key);
			foreach (DataColumn column in saved.Table.Columns)
			{
				// The ID column is checked against the ID that SaveNew found; every other column
				// is checked against the freshly filled row.
				Assert.Equal(column.ColumnName == master.Id ? (object)id : expected[column], saved[column]);
			}

			// No row is expected at int.MaxValue, so this takes the path for an ID that is not
			// found.
			DataRow missing = dal.GetMasterRow(int.MaxValue);
			Assert.Equal(DataRowState.Detached, missing.RowState);
			Assert.Equal(saved.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName), missing.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
			// The not-found row carries the full column set with a null ID, which is the same
			// shape SaveNew fills for inserts.
			Assert.Equal(DBNull.Value, missing[master.Id]);
		}

		[Theory]
		[MemberData(nameof(MasterNames))]
		public void DeleteRemovesTheRow(string name)
		{
			Master master = Masters[name];
			IDEMasterDAL dal = master.Create(this.dataLib);
			int id = this.SaveNew(master, NewKey("D"));

			Assert.True(dal.DeleteMaster(id));

			// A deleted ID behaves like one that never existed and yields a detached row.
			Assert.Equal(DataRowState.Detached, dal.GetMasterRow(id).RowState);
		}

		[Fact]
		public void DeleteRefusesAnAgencyWithPoliciesAndABillWithReceipts()
		{
			int agency = this.SaveNew(Masters["Agency"], NewKey("P"));
			int bill = this.SaveNew(Masters["CommissionBill"], NewKey("P"));
			// These raw inserts set only the linking column, which is enough to make each row
			// referenced.
			this.dataLib.ExecuteNonQuery(CommandType.Text, "INSERT INTO VMGold.dbo.UXpolicy (AgenID) VALUES (@ID)", new IDbDataParameter[] { new SqlParameter("@ID", agency) });
			this.dataLib.ExecuteNonQuery(CommandType.Text, "INSERT INTO VMGold.dbo.UXCommReceived (CommBillID) VALUES (@ID)", new IDbDataParameter[] { new SqlParameter("@ID", bill) });

			// The exception type is fully qualified because System.Exception is also in scope.
			var agencyError = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => new AgencyMaster(this.dataLib).DeleteMaster(agency));
			Assert.Contains("Agency has Policies", agencyError.Message);
			var billError = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => new CommissionBillMaster(this.dataLib).DeleteMaster(bill));
			Assert.Contains("Receipt exists", billError.Message);

			// Unchanged means the row still loads from the database, so the refused delete removed
			// nothing.
			Assert.Equal(DataRowState.Unchanged, new AgencyMaster(this.dataLib).GetMasterRow(agency).RowState);
			Assert.Equal(DataRowState.Unchanged, new CommissionBillMaster(this.dataLib).GetMasterRow(bill).RowState);
		}

		[Theory]
		[MemberData(nameof(MasterNames))]
		public void ValidateRefusesAKeyThatAnotherRowHolds(string name)
		{
			Master master = Masters[name];
			IDEMasterDAL dal = master.Create(this.dataLib);
			string key = NewKey("V");
			int id = this.SaveNew(master, key);

			// A row's own key is not counted as a duplicate of itself.
			Assert.True(dal.ValidateMaster(dal.GetMasterRow(id)));
			DataRow other = dal.GetMasterRow(0);
			master.Fill(other, NewKey("V"));
			Assert.True(dal.ValidateMaster(other));

			other[master.Key] = key;
			// The copy holds another row's key, so ValidateMaster throws rather than returning
			// false.
			var error = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => dal.ValidateMaster(other));
			// Exactly one error of the IndexDuplicate type is expected, and the message must name
			// the key.
			Assert.Single(error.Errors.Filter(ErrorTypes.IndexDuplicate));
			Assert.Contains(key, error.Message);
		}

		[Fact]
		public void AFailedAgencySaveLeavesNoRowAndTheNextSaveWorks()
		{
			AgencyMaster agencies = new AgencyMaster(this.dataLib);
			int count = agencies.GetMasterKeyData("").Rows.Count;
			DataRow row = agencies.GetMasterRow(0);
			Masters["Agency"].Fill(row, NewKey("F"));
			// The test expects a null name to make the database reject the insert with a
			// SqlException.
			row["AgenName"] = DBNull.Value;

			Assert.Throws<SqlException>(() => agencies.SaveMaster(row));

			Assert.Equal(count, agencies.GetMasterKeyData("").Rows.Count);
			this.SaveNew(Masters["Agency"], NewKey("F"));
			// The count rises by exactly one, so the failed save left no row behind and did not
			// block the next save.
			Assert.Equal(count + 1, agencies.GetMasterKeyData("").Rows.Count);
		}
	}
}
