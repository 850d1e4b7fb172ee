using System.Data;
using System.Data.SqlClient;

namespace Bralerio.Shared.DataAccess
{
	/// <summary>
	///		Data access helper over System.Data.SqlClient. One connection per DataLib,
	///		opened on first use and kept open, carries every call.
	/// </summary>
	public class DataLib
	{
		#region Private Members

		private string connectionString = "";

		private SqlConnection connection = null;

		#endregion

		#region Constructors

		/// <summary>
		///		constructor. Creates an object for the specified SQL Server connection string.
		/// </summary>
		/// <param name="connectionString">
		///		connection string; its Initial Catalog is the database in use
		/// </param>
		public DataLib(string connectionString)
		{
			this.connectionString = connectionString;
		}

		#endregion

		#region Public Properties

		/// <summary>
		///		The database that the connection string names (its Initial Catalog)
		/// </summary>
		public string DBInUse
		{
			get
			{
				return new SqlConnectionStringBuilder(this.connectionString).InitialCatalog;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		///		Returns the DataLib's connection, opened if it is not open yet
		/// </summary>
		public IDbConnection GetConnection()
		{
			try
			{
				if (this.connection == null)
				{
					this.connection = new SqlConnection(this.connectionString);
				}
				if (this.connection.State != ConnectionState.Open)
				{
					this.connection.Open();
				}
			}
			catch
			{
				throw;
			}
			return this.connection;
		}

		/// <summary>
		///		Fills a DataTable from the command text
		/// </summary>
		public DataTable GetDataTable(string commandText)
		{
			DataTable dataTable = new DataTable();
			try
			{
				using (SqlDataAdapter adapter = new SqlDataAdapter(this.CreateCommand(null, CommandType.Text, commandText, null)))
				{
					adapter.Fill(dataTable);
				}
			}
			catch
			{
				throw;
			}
			return dataTable;
		}

		/// <summary>
		///		Runs the command and returns the number of rows it changed
		/// </summary>
		public int ExecuteNonQuery(CommandType commandType, string commandText)
		{
			return this.ExecuteNonQuery(null, commandType, commandText, null);
		}

		/// <summary>
		///		Runs the command with the parameters and returns the number of rows it changed
		/// </summary>
		public int ExecuteNonQuery(CommandType commandType, string commandText, IDbDataParameter[] parameters)
		{
			return this.ExecuteNonQuery(null, commandType, commandText, parameters);
		}

		/// <summary>
		///		Runs the command inside the transaction, on its connection
		/// </summary>
		public int ExecuteNonQuery(IDbTransaction transaction, CommandType commandType, string commandText, IDbDataParameter[] parameters)
		{
			try
			{
				using (SqlCommand command = this.CreateCommand(transaction, commandType, commandText, parameters))
				{
					return command.ExecuteNonQuery();
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		///		Runs the command and returns the first column of its first row
		/// </summary>
		public object ExecuteScalar(CommandType commandType, string commandText)
		{
			return this.ExecuteScalar(commandType, commandText, null);
		}

		/// <summary>
		///		Runs the command with the parameters and returns the first column of its first row
		/// </summary>
		public object ExecuteScalar(CommandType commandType, string commandText, IDbDataParameter[] parameters)
		{
			try
			{
				using (SqlCommand command = this.CreateCommand(null, commandType, commandText, parameters))
				{
					return command.ExecuteScalar();
				}
			}
			catch
			{
				throw;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		///		Builds a command on the transaction's connection, else on the DataLib's own
		/// </summary>
		private SqlCommand CreateCommand(IDbTransaction transaction, CommandType commandType, string commandText, IDbDataParameter[] parameters)
		{
			SqlCommand command = new SqlCommand(commandText);
			command.CommandType = commandType;
			command.Transaction = (SqlTransaction)transaction;
			command.Connection = transaction != null ? (SqlConnection)transaction.Connection : (SqlConnection)this.GetConnection();
			if (parameters != null)
			{
				command.Parameters.AddRange(parameters);
			}
			return command;
		}

		#endregion
	}
}
