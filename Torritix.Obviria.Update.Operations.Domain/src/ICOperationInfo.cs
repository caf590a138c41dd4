using Torritix.Obviria.Update;

namespace Torritix.Obviria.Update.Operations.Domain
{
	/// <summary>
	/// Contains extra operation output arguments
	/// </summary>
	public class ICOperationInfo
	{
		/// <summary>
		/// ReturnCode of the operation
		/// </summary>
		public ReturnCode ReturnCode
		{
			get; set;
		}

		/// <summary>
		/// Message providing feedback about the operation.
		/// </summary>
		public string Message
		{
			get; set;
		}

		/// <summary>
		/// Size of payload downloaded for the operation
		/// </summary>
		public long DownloadSize
		{
			get; set;
		}
	}
}
