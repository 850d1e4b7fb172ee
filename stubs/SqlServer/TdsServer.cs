// Stand-in for SQL Server: speaks the part of TDS that System.Data.SqlClient needs for the
// library's calls, on 127.0.0.1, and keeps the data in SQLite. Not SQL Server.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn
{
	/// <summary>
	///		A TDS server on 127.0.0.1 over a fresh SQLite database made from the T-SQL schema.
	///		Stored procedures are kept from the schema's CREATE PROCEDURE batches and run on SQLite.
	/// </summary>
	public class TdsServer : IDisposable
	{
		#region Private Members

		private static readonly DateTime Epoch = new DateTime(1900, 1, 1);

		private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

		private readonly TcpListener listener;

		private readonly string databaseFile;

		private readonly Dictionary<string, KeyValuePair<string[], string>> procedures = new Dictionary<string, KeyValuePair<string[], string>>(StringComparer.OrdinalIgnoreCase);

		private long lastTransaction = 0;

		#endregion

		#region Constructors

		/// <summary>
		///		Makes the database from the schema and listens on the port (0: a free one)
		/// </summary>
		public TdsServer(int port, string schemaPath)
		{
			// The data lives in a new temporary SQLite file for each server, and Dispose deletes
			// it, so nothing persists between runs as it would in SQL Server.
			this.databaseFile = Path.Combine(Path.GetTempPath(), "sqlserver-standin-" + Guid.NewGuid().ToString("N") + ".db");
			using (SqliteConnection database = this.OpenDatabase())
			{
				foreach (string batch in Regex.Split(File.ReadAllText(schemaPath), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
				{
					// Procedure bodies are kept as text with dbo prefixes removed and are run
					// later by SQLite. T-SQL that SQLite cannot parse, such as DECLARE or IF,
					// therefore fails only when the procedure is called, whereas SQL Server checks
					// the syntax at CREATE.
					Match procedure = Regex.Match(batch, @"\bCREATE\s+PROC(?:EDURE)?\s+(\S+)(.*?)\bAS\b(.*)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
					if (procedure.Success)
					{
						string[] parameters = Regex.Matches(procedure.Groups[2].Value, @"@\w+").Select(m => m.Value).ToArray();
						this.procedures[StripOwner(procedure.Groups[1].Value)] = new KeyValuePair<string[], string>(parameters, StripOwner(procedure.Groups[3].Value));
					}
					else if (batch.Trim() != "")
					{
						string sql = Regex.Replace(batch, @"\bint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY", RegexOptions.IgnoreCase);
						Execute(database, StripOwner(sql), new Dictionary<string, object>(), new BinaryWriter(new MemoryStream()), 0xFD);
					}
				}
			}
			this.listener = new TcpListener(IPAddress.Loopback, port);
			this.listener.Start();
			new Thread(this.Accept) { IsBackground = true }.Start();
		}

		#endregion

		#region Public Members

		/// <summary>
		///		The port it listens on
		/// </summary>
		public int Port
		{
			get { return ((IPEndPoint)this.listener.LocalEndpoint).Port; }
		}

		/// <summary>
		///		Stops listening and deletes the database file
		/// </summary>
		public void Dispose()
		{
			this.listener.Stop();
			File.Delete(this.databaseFile);
		}

		#endregion

		#region Connections

		private SqliteConnection OpenDatabase()
		{
			SqliteConnection database = new SqliteConnection("Data Source=" + this.databaseFile + ";Pooling=False");
			database.Open();
			return database;
		}

		private void Accept()
		{
			try
			{
				while (true)
				{
					TcpClient client = this.listener.AcceptTcpClient();
					new Thread(() => this.Serve(client)) { IsBackground = true }.Start();
				}
			}
			catch (SocketException)
			{
				// the listener was stopped
			}
		}

		/// <summary>
		///		Answers one client's messages until it disconnects, on its own SQLite connection
		/// </summary>
		private void Serve(TcpClient client)
		{
			try
			{
				using (client)
				using (SqliteConnection database = this.OpenDatabase())
				{
					client.NoDelay = true;
					NetworkStream stream = client.GetStream();
					long transaction = 0;
					while (true)
					{
						MemoryStream message = new MemoryStream();
						byte type, status;
						do
						{
							byte[] header = new byte[8];
							stream.ReadExactly(header);
							type = header[0];
							status = header[1];
							byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
							stream.ReadExactly(body);
							message.Write(body);
						}
						while ((status & 0x01) == 0);

						BinaryReader reader = new BinaryReader(new MemoryStream(message.ToArray()), Encoding.Unicode);
						MemoryStream reply = new MemoryStream();
						BinaryWriter writer = new BinaryWriter(reply, Encoding.Unicode);
						switch (type)
						{
							case 0x12:
								// PRELOGIN: version, and no encryption
								writer.Write(new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 0x10, 0x00, 0x0F, 0xFF, 0x00, 0x00, 0x02 });
								break;
							case 0x10:
								Login(reader, writer);
								break;
							case 0x01:
								SkipHeaders(reader);
								this.Batch(database, Encoding.Unicode.GetString(reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position))), writer);
								break;
							case 0x03:
								SkipHeaders(reader);
								this.Rpc(database, reader, writer);
								break;
							case 0x0E:
								SkipHeaders(reader);
								transaction = this.Transaction(database, reader.ReadUInt16(), transaction, writer);
								break;
							default:
								// ATTENTION and anything else: acknowledge
								WriteDone(writer, 0xFD, 0x0020, 0, 0);
								break;
						}
						Send(stream, reply.ToArray());
					}
				}
			}
			catch (IOException)
			{
				// the client disconnected
			}
		}

		private static void Send(Stream stream, byte[] data)
		{
			int offset = 0;
			byte packet = 1;
			do
			{
				int length = Math.Min(8000 - 8, data.Length - offset);
				bool last = offset + length == data.Length;
				stream.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packet++, 0 });
				stream.Write(data, offset, length);
				offset += length;
			}
			while (offset < data.Length);
		}

		private static void SkipHeaders(BinaryReader reader)
		{
			reader.ReadBytes(reader.ReadInt32() - 4);
		}

		#endregion

		#region Requests

		/// <summary>
		///		LOGIN7: credentials are ignored; answers with the database it names
		/// </summary>
		private static void Login(BinaryReader reader, BinaryWriter writer)
		{
			// Login accepts any user and password without checking them, unlike SQL Server, and
			// reports the requested database as current without checking that it exists.
			reader.BaseStream.Position = 68;
			int offset = reader.ReadUInt16(), length = reader.ReadUInt16();
			reader.BaseStream.Position = offset;
			string database = new string(reader.ReadChars(length));

			writer.Write((byte)0xE3);
			writer.Write((ushort)(3 + 2 * database.Length + 2 * "master".Length));
			writer.Write((byte)0x01);
			WriteBVarChar(writer, database);
			WriteBVarChar(writer, "master");
			writer.Write(new byte[] { 0xE3, 0x08, 0x00, 0x07, 0x05 });
			writer.Write(Collation);
			writer.Write((byte)0x00);
			writer.Write(new byte[] { 0xE3, 0x13, 0x00, 0x04 });
			WriteBVarChar(writer, "8000");
			WriteBVarChar(writer, "4096");
			string program = "SQL Server stand-in";
			writer.Write((byte)0xAD);
			writer.Write((ushort)(10 + 2 * program.Length));
			writer.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
			WriteBVarChar(writer, program);
			writer.Write(new byte[] { 0x10, 0x00, 0x0F, 0xFF });
			WriteDone(writer, 0xFD, 0, 0, 0);
		}

		/// <summary>
		///		SQL batch: EXEC name args runs that procedure with its literal arguments by
		///		position; any other text runs as it is
		/// </summary>
		private void Batch(SqliteConnection database, string text, BinaryWriter writer)
		{
			Match exec = Regex.Match(text, @"^\s*EXEC(?:UTE)?\s+([\w.\[\]]+)(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			string sql = StripOwner(text);
			Dictionary<string, object> arguments = new Dictionary<string, object>();
			try
			{
				if (exec.Success)
				{
					string[] parameters = this.Procedure(exec.Groups[1].Value, out sql);
					string literal = @"\s*(?:N?'((?:[^']|'')*)'|\b(NULL)\b|[-+]?\d+(?:\.\d+)?)\s*";
					// Named arguments such as @ID = 1, and variables, fail this check and are
					// refused, although SQL Server accepts them.
					if (!Regex.IsMatch(exec.Groups[2].Value, "^(?:" + literal + "(?:," + literal + ")*)?;?\\s*$", RegexOptions.IgnoreCase))
					{
						// only literal arguments are understood; anything after them is refused, not skipped
						throw new InvalidOperationException("Incorrect syntax near '" + exec.Groups[2].Value.Trim() + "'.");
					}
					MatchCollection literals = Regex.Matches(exec.Groups[2].Value, literal, RegexOptions.IgnoreCase);
					// Arguments bind by position only. A parameter without a literal becomes NULL,
					// where SQL Server reports a missing parameter unless it has a default, and
					// extra literals are dropped, where SQL Server reports too many arguments.
					for (int i = 0; i < parameters.Length; i++)
					{
						arguments[parameters[i]] = i >= literals.Count ? DBNull.Value
							: literals[i].Groups[1].Success ? literals[i].Groups[1].Value.Replace("''", "'")
							: literals[i].Groups[2].Success ? DBNull.Value
							: literals[i].Value.Contains('.') ? decimal.Parse(literals[i].Value, CultureInfo.InvariantCulture)
							: (object)long.Parse(literals[i].Value, CultureInfo.InvariantCulture);
					}
				}
				int count = Execute(database, sql, arguments, writer, 0xFD);
				WriteDone(writer, 0xFD, (ushort)(count >= 0 ? 0x0010 : 0), 0xC1, Math.Max(count, 0));
			}
			catch (Exception error) when (error is SqliteException || error is InvalidOperationException)
			{
				WriteError(writer, error.Message);
				WriteDone(writer, 0xFD, 0x0002, 0, 0);
			}
		}

		/// <summary>
		///		RPC: a procedure binds its parameters by name; sp_executesql runs @stmt with the rest
		/// </summary>
		private void Rpc(SqliteConnection database, BinaryReader reader, BinaryWriter writer)
		{
			ushort nameLength = reader.ReadUInt16();
			string name = nameLength == 0xFFFF ? (reader.ReadUInt16() == 10 ? "sp_executesql" : "") : new string(reader.ReadChars(nameLength));
			reader.ReadUInt16();
			List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();
			while (reader.BaseStream.Position < reader.BaseStream.Length)
			{
				string parameter = new string(reader.ReadChars(reader.ReadByte()));
				reader.ReadByte();
				values.Add(new KeyValuePair<string, object>(parameter, ReadValue(reader)));
			}

			Dictionary<string, object> arguments = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			try
			{
				string sql;
				if (name == "sp_executesql")
				{
					sql = StripOwner((string)values[0].Value);
					foreach (KeyValuePair<string, object> value in values.Skip(2))
					{
						arguments[value.Key] = value.Value;
					}
				}
				else
				{
					foreach (string parameter in this.Procedure(name, out sql))
					{
						// A parameter the client did not send becomes NULL, and a sent one the
						// procedure lacks is ignored; SQL Server reports both as errors unless the
						// missing parameter has a default.
						KeyValuePair<string, object> value = values.FirstOrDefault(v => string.Equals(v.Key, parameter, StringComparison.OrdinalIgnoreCase));
						arguments[parameter] = value.Key == null ? DBNull.Value : value.Value;
					}
				}
				int count = Execute(database, sql, arguments, writer, 0xFF);
				writer.Write((byte)0x79);
				writer.Write(0);
				WriteDone(writer, 0xFE, (ushort)(count >= 0 ? 0x0010 : 0), 0xE0, Math.Max(count, 0));
			}
			catch (Exception error) when (error is SqliteException || error is InvalidOperationException)
			{
				WriteError(writer, error.Message);
				WriteDone(writer, 0xFE, 0x0002, 0xE0, 0);
			}
		}

		/// <summary>
		///		Transaction manager request: begin, commit or rollback on the client's SQLite connection
		/// </summary>
		private long Transaction(SqliteConnection database, ushort request, long transaction, BinaryWriter writer)
		{
			string sql = request == 5 ? "BEGIN" : request == 7 ? "COMMIT" : "ROLLBACK";
			try
			{
				Execute(database, sql, new Dictionary<string, object>(), writer, 0xFD);
			}
			catch (SqliteException error)
			{
				WriteError(writer, error.Message);
				WriteDone(writer, 0xFD, 0x0002, 0, 0);
				return transaction;
			}
			writer.Write((byte)0xE3);
			writer.Write((ushort)11);
			if (request == 5)
			{
				transaction = Interlocked.Increment(ref this.lastTransaction);
				writer.Write(new byte[] { 0x08, 0x08 });
				writer.Write(transaction);
				writer.Write((byte)0x00);
			}
			else
			{
				writer.Write(new byte[] { (byte)(request == 7 ? 0x09 : 0x0A), 0x00, 0x08 });
				writer.Write(transaction);
				transaction = 0;
			}
			WriteDone(writer, 0xFD, 0, 0, 0);
			return transaction;
		}

		/// <summary>
		///		The procedure's parameter names and body; an unknown one throws
		/// </summary>
		private string[] Procedure(string name, out string body)
		{
			KeyValuePair<string[], string> procedure;
			if (!this.procedures.TryGetValue(StripOwner(name).Trim('[', ']'), out procedure))
			{
				throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
			}
			body = procedure.Value;
			return procedure.Key;
		}

		#endregion

		#region SQL

		/// <summary>
		///		Drops DB.dbo. and dbo. prefixes from names
		/// </summary>
		private static string StripOwner(string sql)
		{
			return Regex.Replace(sql, @"\b(?:\w+\.)?dbo\.", "", RegexOptions.IgnoreCase);
		}

		/// <summary>
		///		Runs the SQL on SQLite, writes each result set ended by a done token of the given
		///		kind, and returns the rows changed (-1 for none)
		/// </summary>
		private static int Execute(SqliteConnection database, string sql, Dictionary<string, object> arguments, BinaryWriter writer, byte done)
		{
			using (SqliteCommand command = database.CreateCommand())
			{
				command.CommandText = sql;
				foreach (KeyValuePair<string, object> argument in arguments)
				{
					command.Parameters.AddWithValue(argument.Key, argument.Value);
				}
				using (SqliteDataReader reader = command.ExecuteReader())
				{
					do
					{
						if (reader.FieldCount > 0)
						{
							WriteResult(database, reader, writer, done);
						}
					}
					while (reader.NextResult());
					return reader.RecordsAffected;
				}
			}
		}

		/// <summary>
		///		COLMETADATA typed by each column's declared type, then the rows and a done token
		/// </summary>
		private static void WriteResult(SqliteConnection database, SqliteDataReader reader, BinaryWriter writer, byte done)
		{
			int columns = reader.FieldCount;
			DataTable schema = reader.GetSchemaTable();
			byte[] types = new byte[columns];
			byte[] lengths = new byte[columns];
			byte[] scales = new byte[columns];
			writer.Write((byte)0x81);
			writer.Write((ushort)columns);
			for (int i = 0; i < columns; i++)
			{
				// A table column's declared type in full, with its size: decimal(12,2)
				string declared = reader.GetDataTypeName(i);
				if (schema.Rows[i]["BaseTableName"] is string table && table != "")
				{
					raw.sqlite3_table_column_metadata(database.Handle, "main", table, (string)schema.Rows[i]["BaseColumnName"], out declared, out _, out _, out _, out _);
				}
				declared = declared.ToLowerInvariant();
				Match size = Regex.Match(declared, @"\((\d+)\s*,\s*(\d+)\)");
				writer.Write(0);
				writer.Write((ushort)0x0001);
				// Only integer, date, decimal and numeric declared types keep a matching SQL
				// Server type. Any other, such as bit, float or money, reaches the client as a
				// string, where SQL Server would send a bool, double or decimal.
				if (declared.Contains("int"))
				{
					types[i] = 0x26;
					// A declared type that merely contains int, such as integer, is sent as a
					// 4-byte int. A value outside the Int32 range therefore loses its high bytes
					// instead of arriving as bigint.
					lengths[i] = (byte)(declared.StartsWith("tinyint") ? 1 : declared.StartsWith("smallint") ? 2 : declared.StartsWith("bigint") ? 8 : 4);
					writer.Write(types[i]);
					writer.Write(lengths[i]);
				}
				else if (declared.Contains("date"))
				{
					types[i] = 0x6F;
					lengths[i] = 8;
					writer.Write(types[i]);
					writer.Write(lengths[i]);
				}
				else if (declared.StartsWith("decimal") || declared.StartsWith("numeric"))
				{
					byte precision = (byte)(size.Success ? int.Parse(size.Groups[1].Value) : 18);
					types[i] = 0x6A;
					lengths[i] = (byte)(precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17);
					scales[i] = (byte)(size.Success ? int.Parse(size.Groups[2].Value) : 0);
					writer.Write(new byte[] { types[i], lengths[i], precision, scales[i] });
				}
				else
				{
					types[i] = 0xE7;
					writer.Write(types[i]);
					writer.Write((ushort)8000);
					writer.Write(Collation);
				}
				WriteBVarChar(writer, reader.GetName(i));
			}

			long rows = 0;
			while (reader.Read())
			{
				rows++;
				writer.Write((byte)0xD1);
				for (int i = 0; i < columns; i++)
				{
					object value = reader.GetValue(i);
					if (value is DBNull)
					{
						writer.Write(types[i] == 0xE7 ? new byte[] { 0xFF, 0xFF } : new byte[] { 0x00 });
					}
					else if (types[i] == 0x26)
					{
						long number = Convert.ToInt64(value, CultureInfo.InvariantCulture);
						writer.Write(lengths[i]);
						writer.Write(BitConverter.GetBytes(number), 0, lengths[i]);
					}
					else if (types[i] == 0x6F)
					{
						DateTime date = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
						writer.Write((byte)8);
						writer.Write((date.Date - Epoch).Days);
						writer.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
					}
					else if (types[i] == 0x6A)
					{
						decimal number = Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), scales[i]);
						byte[] unscaled = new BigInteger(Math.Abs(number) * (decimal)BigInteger.Pow(10, scales[i])).ToByteArray();
						writer.Write(lengths[i]);
						writer.Write((byte)(number < 0 ? 0 : 1));
						writer.Write(unscaled, 0, Math.Min(unscaled.Length, lengths[i] - 1));
						writer.Write(new byte[Math.Max(0, lengths[i] - 1 - unscaled.Length)]);
					}
					else
					{
						byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
						writer.Write((ushort)text.Length);
						writer.Write(text);
					}
				}
			}
			WriteDone(writer, done, 0x0011, 0xC1, rows);
		}

		#endregion

		#region Tokens

		/// <summary>
		///		Reads one RPC parameter's TYPE_INFO and value
		/// </summary>
		private static object ReadValue(BinaryReader reader)
		{
			byte type = reader.ReadByte();
			switch (type)
			{
				case 0x26:
				{
					reader.ReadByte();
					int length = reader.ReadByte();
					return length == 0 ? DBNull.Value : length == 1 ? reader.ReadByte() : length == 2 ? reader.ReadInt16() : length == 4 ? reader.ReadInt32() : (object)reader.ReadInt64();
				}
				case 0xA7:
				case 0xAF:
				case 0xE7:
				case 0xEF:
				{
					reader.ReadBytes(7);
					int length = reader.ReadUInt16();
					if (length == 0xFFFF)
					{
						return DBNull.Value;
					}
					byte[] text = reader.ReadBytes(length);
					return type >= 0xE7 ? Encoding.Unicode.GetString(text) : Encoding.Latin1.GetString(text);
				}
				case 0x6F:
				{
					reader.ReadByte();
					int length = reader.ReadByte();
					return length == 0 ? DBNull.Value
						: length == 4 ? Epoch.AddDays(reader.ReadUInt16()).AddMinutes(reader.ReadUInt16())
						: (object)Epoch.AddDays(reader.ReadInt32()).AddMilliseconds(Math.Round(reader.ReadUInt32() / 0.3));
				}
				case 0x6A:
				case 0x6C:
				{
					reader.ReadBytes(2);
					int scale = reader.ReadByte();
					int length = reader.ReadByte();
					if (length == 0)
					{
						return DBNull.Value;
					}
					bool positive = reader.ReadByte() == 1;
					decimal number = (decimal)new BigInteger(reader.ReadBytes(length - 1), true) / (decimal)BigInteger.Pow(10, scale);
					return positive ? number : -number;
				}
				default:
					throw new IOException("Unsupported parameter type 0x" + type.ToString("X2"));
			}
		}

		private static void WriteBVarChar(BinaryWriter writer, string text)
		{
			writer.Write((byte)text.Length);
			writer.Write(Encoding.Unicode.GetBytes(text));
		}

		private static void WriteDone(BinaryWriter writer, byte token, ushort status, ushort command, long rows)
		{
			writer.Write(token);
			writer.Write(status);
			writer.Write(command);
			writer.Write(rows);
		}

		/// <summary>
		///		ERROR token, class 16, so the client throws SqlException
		/// </summary>
		private static void WriteError(BinaryWriter writer, string message)
		{
			string server = "localhost";
			writer.Write((byte)0xAA);
			writer.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4));
			// Every error goes out with number 50000 and class 16 whatever its cause, so a
			// SqlException here never carries SQL Server's own numbers, such as those for a
			// duplicate key or a missing object.
			writer.Write(50000);
			writer.Write((byte)1);
			writer.Write((byte)16);
			writer.Write((ushort)message.Length);
			writer.Write(Encoding.Unicode.GetBytes(message));
			WriteBVarChar(writer, server);
			writer.Write((byte)0);
			writer.Write(0);
		}

		#endregion
	}
}
