/*
 * Writes an object graph of models back through IClientDataRepository, updating each child entity
 * before the entity that holds it. Every method has an async form, which awaits each UpdateAsync
 * one after another, and a synchronous twin that keeps the same order with Update. A null root
 * makes a method return without any repository call, and a null child collection is skipped.
 * Nothing wraps the calls in a transaction: if one update throws, the exception propagates and the
 * updates already issued stay issued.
 */
using System.Threading.Tasks;
using Torritix.D3.Core.Models;

namespace Torritix.D3.Repository
{
	public static class EntityUpdateHelper
	{
		/// <summary>
		/// The `is ClientConfiguration` pattern also rejects null, so an application without a
		/// configuration costs exactly one UpdateAsync call, on the application itself.
		/// </summary>
		public static async Task UpdateApplicationEntityAsync(IClientDataRepository repository, Application newApplication)
		{
			if (newApplication is null)
			{
				return;
			}

			if (newApplication.ClientConfiguration is ClientConfiguration clientConfiguration)
			{
				await repository.UpdateAsync(clientConfiguration).ConfigureAwait(false);
			}
			await repository.UpdateAsync(newApplication).ConfigureAwait(false);
		}

		/// <summary>
		/// Updates the four child lists in a fixed order (envelope rules, message rules, manifest
		/// items, properties) and then the message. For example, 2 envelope rules, null
		/// MessageRules, 1 manifest item and an empty Properties list give 2 + 0 + 1 + 0 + 1 = 4
		/// awaited calls.
		/// </summary>
		public static async Task UpdateMessageEntityAsync(IClientDataRepository repository, Message newMessage)
		{
			if (newMessage is null)
			{
				return;
			}

			// One counter serves all four loops; each `for` resets it to 0, so no loop depends on
			// where the previous one stopped.
			int i;

			if (newMessage.EnvelopeRules is { } messageEnvelopeRuleList)
			{
				for (i = 0; i < messageEnvelopeRuleList.Count; i++)
				{
					// A null or differently typed entry fails the pattern match and is skipped
					// rather than throwing.
					if (messageEnvelopeRuleList[i] is MetaDataRuleModel messageEnvelopeRuleModel)
					{
						await repository.UpdateAsync(messageEnvelopeRuleModel).ConfigureAwait(false);
					}
				}
			}

			if (newMessage.MessageRules is { } messageRuleList)
			{
				for (i = 0; i < messageRuleList.Count; i++)
				{
					if (messageRuleList[i] is MetaDataRuleModel messageRuleModel)
					{
						await repository.UpdateAsync(messageRuleModel).ConfigureAwait(false);
					}
				}
			}

			if (newMessage.ManifestItems is { } manifestItemList)
			{
				for (i = 0; i < manifestItemList.Count; i++)
				{
					if (manifestItemList[i] is ManifestItem manifestItem)
					{
						await repository.UpdateAsync(manifestItem).ConfigureAwait(false);
					}
				}
			}

			if (newMessage.Properties is { } messageProperties)
			{
				for (i = 0; i < messageProperties.Count; i++)
				{
					if (messageProperties[i] is NeonField messageProperty)
					{
						await repository.UpdateAsync(messageProperty).ConfigureAwait(false);
					}
				}
			}

			await repository.UpdateAsync(newMessage).ConfigureAwait(false);
		}

		/// <summary>
		/// Each non-null field in Field is updated first, and then the metadata record itself.
		/// </summary>
		public static async Task UpdateMetadataEntityAsync(IClientDataRepository repository, Metadata metadata)
		{
			if (metadata is null)
			{
				return;
			}

			if (metadata.Field is { } NeonFieldList)
			{
				for (int i = 0; i < NeonFieldList.Count; i++)
				{
					if (NeonFieldList[i] is NeonField NeonField)
					{
						await repository.UpdateAsync(NeonField).ConfigureAwait(false);
					}
				}
			}

			await repository.UpdateAsync(metadata).ConfigureAwait(false);
		}

		/// <summary>
		/// Each task goes through UpdatePluginTaskEntityAsync, so the update cascades through
		/// configuration fields, then the configuration, then the task, and only then the plugin.
		/// For example, 2 tasks whose configurations hold 3 fields each give 2 × (3 + 1 + 1) + 1 =
		/// 11 calls.
		/// </summary>
		public static async Task UpdatePluginEntityAsync(IClientDataRepository repository, Plugin newPlugin)
		{
			if (newPlugin is null)
			{
				return;
			}

			if (newPlugin.Tasks is { } pluginTasks)
			{
				for (int i = 0; i < pluginTasks.Count; i++)
				{
					if (pluginTasks[i] is PluginTask pluginTask)
					{
						await UpdatePluginTaskEntityAsync(repository, pluginTask).ConfigureAwait(false);
					}
				}
			}

			await repository.UpdateAsync(newPlugin).ConfigureAwait(false);
		}

		public static async Task UpdatePluginTaskEntityAsync(IClientDataRepository repository, PluginTask newPluginTask)
		{
			if (newPluginTask is null)
			{
				return;
			}

			// Configuration may be null; the callee then returns at once, and only the task itself
			// is updated.
			await UpdatePluginTaskConfigurationEntityAsync(repository, newPluginTask.Configuration).ConfigureAwait(false);
			await repository.UpdateAsync(newPluginTask).ConfigureAwait(false);
		}

		public static async Task UpdatePluginTaskConfigurationEntityAsync(IClientDataRepository repository, PluginTaskConfiguration pluginTaskConfiguration)
		{
			if (pluginTaskConfiguration is null)
			{
				return;
			}

			if (pluginTaskConfiguration.PluginTaskConfigurationMetadata is { } pluginTaskConfigurationMetadata)
			{
				for (int j = 0; j < pluginTaskConfigurationMetadata.Count; j++)
				{
					if (pluginTaskConfigurationMetadata[j] is NeonField NeonField)
					{
						await repository.UpdateAsync(NeonField).ConfigureAwait(false);
					}
				}
			}

			await repository.UpdateAsync(pluginTaskConfiguration).ConfigureAwait(false);
		}

		/// <summary>
		/// Synchronous twin of UpdateApplicationEntityAsync; the entity that Update returns is
		/// discarded.
		/// </summary>
		public static void UpdateApplicationEntity(IClientDataRepository repository, Application newApplication)
		{
			if (newApplication is null)
			{
				return;
			}

			if (newApplication.ClientConfiguration is ClientConfiguration clientConfiguration)
			{
				repository.Update(clientConfiguration);
			}
			repository.Update(newApplication);
		}

		/// <summary>
		/// Uses the same order as the async version, but each loop declares its own counter.
		/// </summary>
		public static void UpdateMessageEntity(IClientDataRepository repository, Message newMessage)
		{
			if (newMessage is null)
			{
				return;
			}

			if (newMessage.EnvelopeRules is { } messageEnvelopeRuleList)
			{
				for (int i = 0; i < messageEnvelopeRuleList.Count; i++)
				{
					if (messageEnvelopeRuleList[i] is MetaDataRuleModel messageEnvelopeRuleModel)
					{
						repository.Update(messageEnvelopeRuleModel);
					}
				}
			}

			if (newMessage.MessageRules is { } messageRuleList)
			{
				for (int i = 0; i < messageRuleList.Count; i++)
				{
					if (messageRuleList[i] is MetaDataRuleModel messageRuleModel)
					{
						repository.Update(messageRuleModel);
					}
				}
			}

			if (newMessage.ManifestItems is { } manifestItemList)
			{
				for (int i = 0; i < manifestItemList.Count; i++)
				{
					if (manifestItemList[i] is ManifestItem manifestItem)
					{
						repository.Update(manifestItem);
					}
				}
			}

			if (newMessage.Properties is { } messageProperties)
			{
				for (int i = 0; i < messageProperties.Count; i++)
				{
					if (messageProperties[i] is NeonField messageProperty)
					{
						repository.Update(messageProperty);
					}
				}
			}

			repository.Update(newMessage);
		}

		public static void UpdateMetadataEntity(IClientDataRepository repository, Metadata metadata)
		{
			if (metadata is null)
			{
				return;
			}

			if (metadata.Field is { } NeonFieldList)
			{
				for (int i = 0; i < NeonFieldList.Count; i++)
				{
					if (NeonFieldList[i] is NeonField NeonField)
					{
						repository.Update(NeonField);
					}
				}
			}

			repository.Update(metadata);
		}

		public static void UpdatePluginEntity(IClientDataRepository repository, Plugin newPlugin)
		{
			if (newPlugin is null)
			{
				return;
			}

			if (newPlugin.Tasks is { } pluginTasks)
			{
				for (int i = 0; i < pluginTasks.Count; i++)
				{
					if (pluginTasks[i] is PluginTask pluginTask)
					{
						// Recurses through the synchronous chain, so no async call runs inside
						// this method.
						UpdatePluginTaskEntity(repository, pluginTask);
					}
				}
			}

			repository.Update(newPlugin);
		}

		public static void UpdatePluginTaskEntity(IClientDataRepository repository, PluginTask newPluginTask)
		{
			if (newPluginTask is null)
			{
				return;
			}

			UpdatePluginTaskConfigurationEntity(repository, newPluginTask.Configuration);
			repository.Update(newPluginTask);
		}

		/// <summary>
		/// Updates every non-null field in PluginTaskConfigurationMetadata before the configuration
		/// itself.
		/// </summary>
		public static void UpdatePluginTaskConfigurationEntity(IClientDataRepository repository, PluginTaskConfiguration pluginTaskConfiguration)
		{
			if (pluginTaskConfiguration is null)
			{
				return;
			}

			if (pluginTaskConfiguration.PluginTaskConfigurationMetadata is { } pluginTaskConfigurationMetadata)
			{
				for (int j = 0; j < pluginTaskConfigurationMetadata.Count; j++)
				{
					if (pluginTaskConfigurationMetadata[j] is NeonField NeonField)
					{
						repository.Update(NeonField);
					}
				}
			}

			repository.Update(pluginTaskConfiguration);
		}
	}
}
