/*
 * Handles three UI commands for one entitlement id: resuming a download, cancelling a download and
 * starting an install. Each command loads the ClientApplication whose MessageId matches, fills a
 * PluginContext parameter dictionary from it and passes that to Loader.SyncExecute together with a
 * plugin name and a task name. Any exception other than OperationCanceledException is logged and
 * stored as a critical Error record, with a code for each command. CombineWithDownloadsPath builds
 * every LocalLocation and rejects names that resolve outside the downloads folder.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Exceptions;
using Torritix.D3.Core.Constants;
using Torritix.D3.Core.Models;
using Torritix.Digital.Delivery.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torritix.D3.SchedulerBase;
using Torritix.Digital.Delivery.SvcPlugin.Interfaces;
using global::Torritix.D3.Core.Common;
using Microsoft.Extensions.DependencyInjection;

namespace Torritix.Digital.Delivery.SvcPlugin.D3Svc
{
	public partial class D3Service : ID3Service, IFrameworkPlugin
	{
		/// <summary>
		/// Resumes the download for the given entitlement and then runs the status task. A
		/// cancelled Download row is set back to Started before the resume task runs.
		/// </summary>
		public async Task ResumeDownloadAsync(Guid id)
		{
			try
			{
				// Every ClientApplication row is loaded and filtered in memory. If several rows
				// share the MessageId, the first one is used.
				var clientApps = await _repository.SelectAsync<ClientApplication>();
				var clientApp = clientApps.FirstOrDefault(t => (t.MessageId == id));
				// When no row matches, only a debug line is logged. Control still falls through to
				// the status task below.
				if (clientApp != null)
				{
					//--> validations
					if (System.IO.Path.IsPathRooted(clientApp.DownloadFileName))
						throw new ArgumentException($"FileName cannot be a rooted palth. Filename :{clientApp.DownloadFileName} for Entitlement ID: {id}");

					// Here MessageId is passed as a bare Guid. Cancel passes it as a one-item
					// List<Guid>, and install passes it as a string.
					var pluginContext = new PluginContext()
					{
						Parameters = new Dictionary<string, object>()
						{
							{ "MessageId",clientApp.MessageId },
							{"LocalLocation", CombineWithDownloadsPath(clientApp.DownloadFileName, id)},
							{"FileName", clientApp.DownloadFileName},
							{"Url", clientApp.DownloadFileUrl},
							{"DoCheckHash", false},
							{"DoCheckTorritixSignature", false}
						}
					};

					_log?.Debug($"{nameof(D3Service)} - {nameof(ResumeDownloadAsync)} - Starting DownloadPluginResumeDownloadTask for Entitlement ID: {id}");

					//--> validations
					Download download = _repository.Where<Torritix.D3.Core.Models.Download>(t => t.MessageId == id.ToString()).FirstOrDefault();
					// The Download row is keyed by the string form of the id. If there is no
					// Download row, the null-conditional makes this false and no reset happens.
					if (download?.Status == Torritix.D3.Core.DownloadStatus.Cancelled)
					{
						//--> Cancel task is taking priority. So since download was cancelled, Revert to started status
						download.Status = Torritix.D3.Core.DownloadStatus.Started;
						// The Download row is saved before the ClientApplication row is marked
						// Downloading. If the second update throws, the first change stays saved.
						await _repository.UpdateAsync(download);
						clientApp.ApplicationStatus = Torritix.D3.Core.ClientApplicationStatus.Downloading;
						await _repository.UpdateAsync(clientApp);
					}

					//--> Start Download task
					Loader.SyncExecute("Torritix.D3.WinSvc.Plugins.DownloadPlugin.DownloadPlugin", "Torritix.D3.WinSvc.Plugins.DownloadPlugin.DownloadPluginResumeDownloadsTask", pluginContext, false);
				}
				else
				{
					_log?.Debug($"{nameof(D3Service)} - {nameof(ResumeDownloadAsync)} - No ClientApp record found for Entitlement ID: {id}");
				}

				//--> update download staus
				_log?.Debug($"{nameof(D3Service)} - {nameof(ResumeDownloadAsync)} - Update download status for Entitlement ID: {id}");
				// This runs on both branches, even when no client application was found. No
				// PluginContext is passed to it.
				Loader.SyncExecute("Torritix.D3.WinSvc.Plugins.CirrusPlugin.CirrusPlugin", "Torritix.D3.WinSvc.Plugins.CirrusPlugin.CirrusPluginStatusTask", false);
			}
			catch (OperationCanceledException) { }
			catch (Exception ex)
			{
				// Path errors from the rooted-name check or from CombineWithDownloadsPath end up
				// here and are recorded as UICMD-105.
				_log?.Error(ex, $"{nameof(D3Service)} - {nameof(ResumeDownloadAsync)} - UICommandError {ex.Message} ErrCode: UICMD-105");
				await _repository?.InsertAsync(new Torritix.D3.Core.Models.Error()
				{
					Type = Torritix.D3.Core.ErrorType.D3Error,
					Severity = Torritix.D3.Core.ErrorSeverity.CRITICAL,
					Source = ex.Source,
					Code = "UICMD-105",
					Description = ex.Message,
					Exception = ex.ToString(),
				});
			}
		}

		/// <summary>
		/// Cancels the download for the given entitlement. It validates the stored file name first
		/// and then runs the download plugin's cancel task.
		/// </summary>
		public async Task CancelDownloadAsync(Guid id)
		{
			try
			{
				//--> Get saved client application
				var clientApps = await _repository.SelectAsync<ClientApplication>().ConfigureAwait(false);
				var clientApp = clientApps.FirstOrDefault(t => (t.MessageId == id));
				// The _cancellationToken check comes first. If cancellation was requested, the
				// OperationCanceledException it throws is swallowed by the empty catch, so nothing
				// is logged or recorded.
				if (clientApp != null)
				{
					//--> validations
					_cancellationToken.ThrowIfCancellationRequested();
					if (System.IO.Path.IsPathRooted(clientApp.DownloadFileName))
						throw new ArgumentException($"FileName cannot be a rooted palth. Filename :{clientApp.DownloadFileName} for Entitlement ID: {id}");

					//--> Start cancel task
					var pluginContext = new PluginContext()
					{
						Parameters = new Dictionary<string, object>()
						{
							{"MessageId", new List<Guid>(){clientApp.MessageId}},
							{"LocalLocation", CombineWithDownloadsPath(clientApp.DownloadFileName, id)},
							{"FileName", clientApp.DownloadFileName},
							{"Url", clientApp.DownloadFileUrl},
							{"DoCheckHash", false},
							{"DoCheckTorritixSignature", false}
						}
					};

					_log?.Debug($"{nameof(D3Service)} - {nameof(CancelDownloadAsync)} - Starting DownloadPluginCancelDownloadsTask for Entitlement ID: {id}");
					// MessageId was wrapped in a one-item list above, unlike the Guid used by
					// resume.
					Loader.SyncExecute("Torritix.D3.WinSvc.Plugins.DownloadPlugin.DownloadPlugin", "Torritix.D3.WinSvc.Plugins.DownloadPlugin.DownloadPluginCancelDownloadsTask", pluginContext, false);
				}
				else
				{
					_log?.Debug($"{nameof(D3Service)} - {nameof(CancelDownloadAsync)} - No ClientApp record found for Entitlement ID: {id}");
				}
			}
			catch (OperationCanceledException) { }
			catch (Exception ex)
			{
				// Validation and path failures, plus any exception from the cancel task, are
				// recorded as UICMD-104.
				_log?.Error(ex, $"{nameof(D3Service)} - {nameof(CancelDownloadAsync)} - UICommandError {ex.Message} ErrCode: UICMD-104");
				await _repository?.InsertAsync(new Torritix.D3.Core.Models.Error()
				{
					Type = Torritix.D3.Core.ErrorType.D3Error,
					Severity = Torritix.D3.Core.ErrorSeverity.CRITICAL,
					Source = ex.Source,
					Code = "UICMD-104",
					Description = ex.Message,
					Exception = ex.ToString(),
				});
			}
		}

		/// <summary>
		/// Queues an install of the entitlement's application through the install plugin task.
		/// </summary>
		public async Task StartInstallAsync(Guid id)
		{
			try
			{
				//--> Get Entitlement record
				var clientApps = await _repository.SelectAsync<ClientApplication>();
				var clientApp = clientApps.FirstOrDefault(t => (t.MessageId == id));
				// No rooted-name check is done here. LocalLocation is built from clientApp.Name
				// instead of DownloadFileName, though CombineWithDownloadsPath still keeps it
				// inside the downloads folder.
				if (clientApp != null)
				{
					//--> Start install plugin
					var pluginContext = new PluginContext()
					{
						Parameters = new Dictionary<string, object>()
						{
							{ "MessageId", id.ToString() },
							{ "LocalLocation", CombineWithDownloadsPath(clientApp.Name, id) },
							{ "FileName", clientApp.DownloadFileName },
							{ "Name", clientApp.Name },
							{ "DoCheckHash", !string.IsNullOrEmpty(clientApp.Hash) },
							{ "DoCheckTorritixSignature", false },
							{ "HashAlgorithm", Torritix.D3.Core.HashAlgorithm.SHA256 },
							{ "Status", Torritix.D3.Core.InstallStatus.Queued },
							{ "InstallerName", clientApp.InstallerName },
							{ "SilentCommandArgs", clientApp.SilentCommandArgs },
							{ "InteractiveCommandArgs", clientApp.InteractiveCommandArgs },
							{ "CustomScript", clientApp.CustomScript },
							{ "RegistryKey", clientApp.RegistryKey },
							{ "LicenseKey", clientApp.LicenseKey },
							{ "Hash", clientApp.Hash },
							{ "IsSilentInstall", clientApp.IsSilentInstall},
							{ "IsRebootNeeded", clientApp.IsRebootNeeded}
						}
					};

					// Hash checking is turned on only when the record has a non-empty Hash. The
					// algorithm is always SHA256, and the status sent is always Queued.
					_log?.Debug($"{nameof(D3Service)} - {nameof(StartInstallAsync)} - Starting InstallPluginTask for Entitlement ID: {id}");
					this.Loader.SyncExecute(
						"Torritix.D3.WinSvc.Plugins.InstallPlugin.InstallPlugin",
						"Torritix.D3.WinSvc.Plugins.InstallPlugin.InstallPluginTask",
						pluginContext,
						false
					);
				}
				else
				{
					_log?.Debug($"{nameof(D3Service)} - {nameof(StartInstallAsync)} - No Client Application record found for Entitlement ID: {id}");
				}
			}
			catch (OperationCanceledException) { }
			catch (Exception ex)
			{
				// Failures are recorded as UICMD-101. A cancellation exception is ignored, as in
				// the other two commands.
				_log?.Error(ex, $"{nameof(D3Service)} - {nameof(StartInstallAsync)} - UICommandError {ex.Message} ErrCode: UICMD-101");
				await _repository?.InsertAsync(new Torritix.D3.Core.Models.Error()
				{
					Type = Torritix.D3.Core.ErrorType.D3Error,
					Severity = Torritix.D3.Core.ErrorSeverity.CRITICAL,
					Source = ex.Source,
					Code = "UICMD-101",
					Description = ex.Message,
					Exception = ex.ToString(),
				});
			}
		}

		/// <summary>
		/// Joins name onto the downloads folder and then checks the result on resolved full paths.
		/// Both paths pass through GetFullPath, an empty one is treated as ".", and trailing
		/// separators are trimmed. The result is accepted if it equals the base or starts with the
		/// base plus a separator, ignoring case. For example, with base D, "a\b.zip" resolves to
		/// D\a\b.zip and passes, while "..\x" resolves beside D and throws. The appended separator
		/// stops a sibling such as D2 from passing as inside D.
		/// </summary>
		private static string CombineWithDownloadsPath(string name, Guid id)
		{
			var downloadsPath = Torritix.D3.Core.Constants.File.DownloadsPath;
			// If name is rooted, Path.Combine returns name alone. The check below then rejects it
			// unless it lies under the base.
			var localLocation = System.IO.Path.Combine(downloadsPath, name);
			var baseFullPath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(downloadsPath) ? "." : downloadsPath)
				.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
			var fullPath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(localLocation) ? "." : localLocation)
				.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
			if (!string.Equals(fullPath, baseFullPath, StringComparison.OrdinalIgnoreCase)
				&& !fullPath.StartsWith(baseFullPath + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException($"Path must stay inside the downloads folder. Name :{name} for Entitlement ID: {id}");
			// The unresolved combined path is returned, not the full path that was checked.
			return localLocation;
		}
	}
}
