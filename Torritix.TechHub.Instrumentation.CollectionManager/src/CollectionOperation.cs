using Torritix.TechHub.DataManager.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.TechHub.Instrumentation.CollectionManager;

public partial class CollectionManager
{
	/// <summary>
	/// An active operation fulfilling a collection request.
	/// </summary>
	private sealed partial class CollectionOperation : DebugExProperty, IDisposable
	{

		private CancellationTokenSource _tokenSource;
		private readonly List<Task> _fulfillmentOperations;
		/// <summary>
		/// IsFaulted, IsCanceled and IsCompleted read this task directly. It must be assigned
		/// before any of them is queried, or they throw NullReferenceException.
		/// </summary>
		private Task _requestFulfillment;
		private readonly IDtpLog _log;

		/// <summary>
		/// The collection request
		/// </summary>
		public readonly CollectionRequest Request;

		/// <summary>
		/// Indicates if the fulfillment process was faulted
		/// </summary>
		public bool IsFaulted => _requestFulfillment.IsFaulted;

		/// <summary>
		/// Indicates if the fulfillment process was canceled
		/// </summary>
		public bool IsCanceled => _requestFulfillment.IsCanceled;

		/// <summary>
		/// Indicates if the fulfillment process was completed
		/// </summary>
		public bool IsCompleted => _requestFulfillment.IsCompleted;

		private bool _disposed;

	}
}
