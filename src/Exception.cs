using System.Collections.ObjectModel;
using System.Linq;

namespace Bralerio.AppServices.Exception
{
	/// <summary>
	///		Kinds of error the DAL reports
	/// </summary>
	public enum ErrorTypes
	{
		Warning,
		IndexDuplicate
	}

	/// <summary>
	///		How severe an error is
	/// </summary>
	public enum SeverityTypes
	{
		Info,
		Error
	}

	/// <summary>
	///		One error. Its type filters it and its message tells the caller why; the severity,
	///		permission and path that the DAL passes are not read by anything here.
	/// </summary>
	public class Error
	{
		#region Constructors

		public Error(ErrorTypes errorType, SeverityTypes severity, int permission, string path, string message)
		{
			this.ErrorType = errorType;
			this.Message = message;
		}

		#endregion

		#region Public Properties

		public ErrorTypes ErrorType { get; private set; }

		public string Message { get; private set; }

		#endregion
	}

	/// <summary>
	///		A list of errors
	/// </summary>
	public class ErrorCollection : Collection<Error>
	{
		#region Public Methods

		/// <summary>
		///		The errors of the given type
		/// </summary>
		public ErrorCollection Filter(ErrorTypes errorType)
		{
			ErrorCollection filtered = new ErrorCollection();
			foreach (Error error in this)
			{
				if (error.ErrorType == errorType)
				{
					filtered.Add(error);
				}
			}
			return filtered;
		}

		#endregion
	}

	/// <summary>
	///		The exception the DAL throws for refused work; its Message carries the errors' messages
	/// </summary>
	public class Exception : System.Exception
	{
		#region Constructors

		public Exception(ErrorCollection errors) : base(string.Join("\n", errors.Select(error => error.Message)))
		{
			this.Errors = errors;
		}

		#endregion

		#region Public Properties

		public ErrorCollection Errors { get; private set; }

		#endregion
	}
}
