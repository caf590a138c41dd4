/*
 * Turns a serialized notification string into toast XML for the Windows notification platform,
 * using the toolkit's ToastContent builder. Convert deserializes the string into an
 * ActionCenterNotificationModel, builds the visual, the actions, the scenario, the duration, the
 * timestamp and the body launch through the private helpers, then reloads the generated XML into
 * an XmlDocument and returns its serialization. Every user-facing text goes through
 * GetDisplayText, which looks up the caller's getResourceString delegate and then substitutes the
 * model's wording tokens. The body, the custom buttons and the context menu items carry a
 * semicolon-separated key=value string built by GetActionQueryString. GetBindValues deserializes
 * the same string on its own and returns the model's notification data with its texts resolved.
 * Both public methods catch exceptions, log them and return empty results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.UUE.CoreCommon.Notification;
using Microsoft.Toolkit.Uwp.Notifications;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace Torritix.UUE.CoreCommon.Toasts
{
    /// <summary>
    /// Holds no per-call state apart from Locale, so one instance can serve repeated conversions,
    /// and Locale is read each time a query string is built.
    /// </summary>
    public class ToastConverter : IToastConverter
    {
        /// <summary>
        /// Receives deserialization failures and caught exceptions from both public methods.
        /// </summary>
        private readonly ILog _log;
        /// <summary>
        /// Button ids whose activation string leaves out the UIPlugin key, matched by exact,
        /// case-sensitive string comparison in GetActionQueryString.
        /// </summary>
        private readonly HashSet<string> _ToastButtonIdWithoutUiPluginId = new HashSet<string>
        {
                "CollaborationTouchpadDiscoverabilityRemindMeLater",
                "ChargeModeYes",
                "ChargeModeNo",
                "InAppFeedbackGiveFeedback",
                "InAppFeedbackRemindMeLater"
        };
        /// <summary>
        /// Key names written into the activation query string, and the string that handles
        /// activation must parse these same keys.
        /// </summary>
        private readonly string FRIENDLY_NAME = "FriendlyName";
        private readonly string UI_PLUGIN = "UIPlugin";
        private readonly string TOAST_ACTION = "Action";
        private readonly string TOAST_ID = "ToastId";
        private readonly string TOAST_CONTRACT = "ContractName";

        /// <summary>
        /// Its Name, such as "en-US", is appended to every activation string under the key
        /// "Locale", because nameof(Locale) gives that text.
        /// </summary>
        public System.Globalization.CultureInfo Locale { get; set; } = System.Globalization.CultureInfo.CurrentUICulture;

        /// <summary>
        /// The log is stored as given and is used on every failure path.
        /// </summary>
        public ToastConverter(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// Returns empty strings and null dictionaries in three cases: the input is null or
        /// whitespace, the model deserializes to null, or building or parsing the XML throws. The
        /// dynamic token dictionary is passed as null on every path.
        /// </summary>
        public ToastConverterResult Convert(string notification, Func<string, string> getResourceString)
        {
            var toastContract = string.Empty;
            var friendlyName = string.Empty;
            var toastContent = string.Empty;
            Dictionary<string, string> dynamicTokenDictionary = null;
            Dictionary<string, string> wordingTokenDictionary = null;

            try
            {
                // Input that is whitespace only skips deserialization and falls through to the
                // empty result.
                if (!string.IsNullOrWhiteSpace(notification))
                {
                    var notificationModel = ToastSerializer.Deserialize<ActionCenterNotificationModel>(notification);
                    if (notificationModel is null)
                    {
                        _log.Error("Not able to deserialize the given notification to ActionCenterNotificationModel");
                        // On this path the wording token dictionary also stays null, which gives
                        // the same result as the whitespace case.
                        return new ToastConverterResult(toastContract, friendlyName, toastContent, dynamicTokenDictionary, null);
                    }
                    // GetContent serializes the built ToastContent into a toast XML string.
                    var actionCenterContent = GetToastContent(notificationModel, getResourceString).GetContent();
                    var xdoc = new XmlDocument();
                    // Loading with DTDs prohibited and external resolution off rejects a document
                    // that declares a DTD. Malformed XML throws here and ends in the catch, so no
                    // content is returned.
                    xdoc.LoadXml(actionCenterContent, new XmlLoadSettings() { ProhibitDtd = true, ResolveExternals = false });
                    // The returned text is the DOM's own serialization, not the builder's raw
                    // string.
                    toastContent = xdoc.GetXml();
                    // These fields are set only after the XML has loaded, so a failure while
                    // building or parsing leaves them at their empty defaults.
                    toastContract = notificationModel.Contract;
                    friendlyName = notificationModel.FriendlyName;
                    wordingTokenDictionary = notificationModel.WordingTokenDictionary;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return new ToastConverterResult(toastContract, friendlyName, toastContent,
                    dynamicTokenDictionary, wordingTokenDictionary);
        }

        /// <summary>
        /// Has no whitespace check of its own, so null or empty input goes straight to the
        /// deserializer, and any exception turns into an empty dictionary.
        /// </summary>
        public Dictionary<string, string> GetBindValues(string notification,
            Func<string, string> getResourceString)
        {
            try
            {
                var notificationModel = ToastSerializer.Deserialize<ActionCenterNotificationModel>(notification);
                if (notificationModel is null)
                {
                    return new Dictionary<string, string>();
                }
                // The ActionCenterNotificationModel is passed where a
                // ToastContentNotificationModel is expected, so only the base model's data and
                // translation settings are used.
                return GetNotificationData(notificationModel, getResourceString);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// The initializer runs GetToastVisual, GetToastActions, GetScenario and GetDuration in
        /// that order. Launch and activation type are set afterwards because they depend only on
        /// the model and not on the built parts.
        /// </summary>
        private ToastContent GetToastContent(ActionCenterNotificationModel notification, Func<string, string> getResourceString)
        {
            var content = new ToastContent
            {
                Visual = GetToastVisual(notification, getResourceString),
                Actions = GetToastActions(notification, getResourceString),
                Scenario = GetScenario(notification.ScenarioOption),
                Duration = GetDuration(notification.DisplayDuration)
            };

            SetDisplayTimestamp(content, notification);
            SetNotificationBodyLaunchAndActivationType(content, notification);

            return content;
        }

        private void SetDisplayTimestamp(ToastContent content, ActionCenterNotificationModel notification)
        {
            // DateTime.MinValue counts as "no timestamp". The conversion to DateTimeOffset follows
            // the value's Kind: Utc gets a zero offset, while Local and Unspecified get the local
            // offset.
            if (notification.DisplayTimestamp > DateTime.MinValue)
            {
                content.DisplayTimestamp = (DateTimeOffset)notification.DisplayTimestamp;
            }
        }

        private void SetNotificationBodyLaunchAndActivationType(ToastContent content, ActionCenterNotificationModel notification)
        {
            // With no Url, tapping the body activates the app in the foreground with a query
            // string that has no Action key, for example
            // "ToastId=7;ContractName=C;FriendlyName=F;Locale=en-US;UIPlugin=<guid>".
            if (string.IsNullOrEmpty(notification.Url))
            {
                content.ActivationType = ToastActivationType.Foreground;
                content.Launch = GetActionQueryString(notification, string.Empty);
            }
            else
            {
                // With a Url, the body launches that protocol URI as it is, and no ToastId,
                // contract or plugin information goes with it.
                content.ActivationType = ToastActivationType.Protocol;
                content.Launch = notification.Url;
            }
        }

        /// <summary>
        /// Builds the generic binding from the model's visual children, then adds the optional
        /// logo, hero image and attribution.
        /// </summary>
        private ToastBindingGeneric GetToastBindingGeneric(
            ActionCenterNotificationModel notification,
            Func<string, string> getResourceString)
        {
            // please do not change the sequence of the calling AddAdaptiveText, AddAdaptiveProgressBar and Group, which is required for making the progress bar work
            var toastBindingGeneric = new ToastBindingGeneric();

            if (notification.VisualChildren != null)
            {
                // Children are appended in list order, so the model's order is the display order.
                // Node types other than the three handled below are skipped without notice.
                foreach (var visualNode in notification.VisualChildren)
                {
                    switch (visualNode)
                    {
                        case ToastAdaptiveText toastAdaptiveText:
                            AddAdaptiveText(toastBindingGeneric, notification, toastAdaptiveText, getResourceString);
                            break;

                        case ToastAdaptiveProgressBar toastAdaptiveProgressBar:
                            AddAdaptiveProgressBar(toastBindingGeneric, toastAdaptiveProgressBar);
                            break;

                        case ToastAdaptiveGroup toastAdaptiveGroup:
                            AddAdaptiveGroup(toastBindingGeneric, notification, toastAdaptiveGroup, getResourceString);
                            break;
                    }
                }
            }

            // The logo is added only when an id is present, and its crop hint goes through the
            // enum mapping, which falls back to Default.
            if (!string.IsNullOrEmpty(notification.LogoImageId))
            {
                toastBindingGeneric.AppLogoOverride = new ToastGenericAppLogo
                {
                    Source = notification.LogoImageId,
                    HintCrop = GetToastGenericAppLogoCrop(notification.LogoHintCrop)
                };
            }

            if (!string.IsNullOrEmpty(notification.HeroImageId))
            {
                toastBindingGeneric.HeroImage = new ToastGenericHeroImage
                {
                    Source = notification.HeroImageId
                };
            }

            // Attribution text is translated and has its tokens replaced like body text.
            if (!string.IsNullOrEmpty(notification.AttributionText))
            {
                toastBindingGeneric.Attribution = new ToastGenericAttributionText
                {
                    Text = GetDisplayText(notification, notification.AttributionText, getResourceString)
                };
            }

            return toastBindingGeneric;
        }

        /// <summary>
        /// Builds the activation arguments. For example, actionId "Open" with Id 7, contract "C",
        /// friendly name "F" and locale en-US gives
        /// "Action=Open;ToastId=7;ContractName=C;FriendlyName=F;Locale=en-US;UIPlugin=&lt;guid&gt;".
        /// With "ChargeModeYes" the same string is built without the UIPlugin part.
        /// </summary>
        private string GetActionQueryString(ActionCenterNotificationModel notification, string actionId)
        {
            // Friendly names that have no entry in the table fall back to the home page plugin id.
            if (!NotificationConstants.ToastFriendlyNameUiPluginIdDictionary.TryGetValue(notification.FriendlyName, out Guid uiPluginId))
            {
                uiPluginId = NotificationConstants.HomePagePluginId;
            }

            var queryString = string.Empty;
            // An empty actionId marks the body launch, which therefore carries no Action key.
            if (!string.IsNullOrEmpty(actionId))
            {
                queryString = TOAST_ACTION + "=" + actionId + ";";
            }

            queryString += $"{TOAST_ID}={notification.Id};{TOAST_CONTRACT}={notification.Contract};" +
                $"{FRIENDLY_NAME}={notification.FriendlyName};{nameof(Locale)}={Locale.Name}";

            // Toasts with the "IBiosAlert" contract never carry UIPlugin, whatever the action.
            if (string.CompareOrdinal(notification.Contract, "IBiosAlert") != 0)
            {
                // The body launch always gets UIPlugin on other contracts, and a button gets it
                // unless its id is in the exclusion set.
                if (string.IsNullOrEmpty(actionId) || !_ToastButtonIdWithoutUiPluginId.Contains(actionId))
                {
                    queryString += $";{UI_PLUGIN}={uiPluginId}";
                }
            }
            return queryString;
        }

        /// <summary>
        /// A null model or null NotificationData gives an empty dictionary. Empty values are kept
        /// as empty strings, and every other value is treated as a resource id, translated and
        /// given its wording tokens.
        /// </summary>
        private Dictionary<string, string> GetNotificationData(ToastContentNotificationModel toastContentNotificationModel,
            Func<string, string> getResourceString)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            if (toastContentNotificationModel?.NotificationData != null)
            {
                foreach (var keyValuePair in toastContentNotificationModel.NotificationData)
                {
                    if (string.IsNullOrEmpty(keyValuePair.Value))
                    {
                        data[keyValuePair.Key] = string.Empty;
                    }
                    else
                    {
                        // The value, not the key, is resolved, so the keys stay the names the
                        // caller asked for.
                        data[keyValuePair.Key] = GetDisplayText(toastContentNotificationModel, keyValuePair.Value, getResourceString);
                    }
                }
            }

            return data;
        }

        private IToastActions GetToastActions(ActionCenterNotificationModel notification, Func<string, string> getResourceString)
        {
            // The system snooze and dismiss pair ignores the model's text boxes, dropdowns,
            // buttons and context menu entirely.
            if (notification.ActionType == ToastActionType.SnoozeAndDismiss)
            {
                return new ToastActionsSnoozeAndDismiss();
            }

            // Text boxes are added to Inputs before dropdowns, so every text box appears above
            // every dropdown whatever order the model lists them in.
            var actions = new ToastActionsCustom();

            // Null collections count as empty, so a model without buttons still yields a valid,
            // empty custom actions element.
            foreach (var textBox in GetDefaultOrEmpty(notification.TextBoxes))
            {
                actions.Inputs.Add(GetToastTextBox(notification, textBox, getResourceString));
            }

            foreach (var dropdown in GetDefaultOrEmpty(notification.Dropdowns))
            {
                actions.Inputs.Add(GetToastSelectionBox(notification, dropdown, getResourceString));
            }

            foreach (var button in GetDefaultOrEmpty(notification.Buttons))
            {
                actions.Buttons.Add(GetToastButton(notification, button, getResourceString));
            }

            foreach (var item in GetDefaultOrEmpty(notification.ContextMenu))
            {
                actions.ContextMenuItems.Add(GetToastContextMenuItem(notification, item, getResourceString));
            }

            return actions;
        }

        private IEnumerable<T> GetDefaultOrEmpty<T>(IEnumerable<T> enumerable)
        {
            return enumerable ?? Enumerable.Empty<T>();
        }

        /// <summary>
        /// Title and placeholder are both resource ids, and a null or empty one becomes an empty
        /// string.
        /// </summary>
        private ToastTextBox GetToastTextBox(ToastContentNotificationModel toastContentNotificationModel,
            ToastTextBoxModel toastTextBoxModel, Func<string, string> getResourceString)
        {
            return new ToastTextBox(toastTextBoxModel.Id)
            {
                Title = GetDisplayText(toastContentNotificationModel, toastTextBoxModel.Title, getResourceString),
                PlaceholderContent = GetDisplayText(toastContentNotificationModel, toastTextBoxModel.PlaceholderText, getResourceString)
            };
        }

        private ToastSelectionBox GetToastSelectionBox(ToastContentNotificationModel toastContentNotificationModel,
            ToastDropdownModel dropdown, Func<string, string> getResourceString)
        {
            // The default selection id is copied unchanged, while the title and each item's text
            // are translated.
            var comboBox = new ToastSelectionBox(dropdown.DropdownId)
            {
                Title = GetDisplayText(toastContentNotificationModel, dropdown.DropdownTitleId, getResourceString),
                DefaultSelectionBoxItemId = dropdown.DropdownDefaultSelectionBoxItemId,
            };

            foreach (var item in dropdown.DropdownItems)
            {
                comboBox.Items.Add(new ToastSelectionBoxItem(item.ItemId, GetDisplayText(toastContentNotificationModel, item.Text, getResourceString)));
            }

            return comboBox;
        }

        /// <summary>
        /// A Snooze or Dismiss button becomes a system button only when the model has exactly one
        /// dropdown. Otherwise, including with zero or several dropdowns, it falls through to an
        /// ordinary button that activates with its own Id.
        /// </summary>
        private IToastButton GetToastButton(ActionCenterNotificationModel notification, ToastButtonModel toastButtonModel, Func<string, string> getResourceString)
        {
            // This label is looked up directly, without the IgnoreTextTranslation check and
            // without wording token replacement, unlike the label of an ordinary button.
            var toastButtonTextId = string.IsNullOrWhiteSpace(toastButtonModel.Text) ? null : getResourceString.Invoke(toastButtonModel.Text);
            if ((toastButtonModel.Type == ToastButtonType.Snooze) && (notification.Dropdowns?.Count == 1))
            {
                // A null or empty lookup result uses the system's default snooze label.
                var toastButtonSnooze = string.IsNullOrEmpty(toastButtonTextId) ? new ToastButtonSnooze() : new ToastButtonSnooze(toastButtonTextId);
                // Links the snooze button to the only dropdown, whose selected item then chooses
                // the snooze interval.
                toastButtonSnooze.SelectionBoxId = notification.Dropdowns[0].DropdownId;
                return toastButtonSnooze;
            }

            if ((toastButtonModel.Type == ToastButtonType.Dismiss) && (notification.Dropdowns?.Count == 1))
            {
                if (!string.IsNullOrWhiteSpace(toastButtonTextId))
                {
                    return new ToastButtonDismiss(toastButtonTextId);
                }
                return new ToastButtonDismiss();
            }

            // The arguments are the query string with Action set to the button's Id, so the
            // activation handler can tell which button was pressed.
            return new ToastButton(GetDisplayText(notification, toastButtonModel.Text, getResourceString), GetActionQueryString(notification, toastButtonModel.Id));
        }

        private ToastContextMenuItem GetToastContextMenuItem(ActionCenterNotificationModel actionCenterNotificationModel,
            ToastContextMenuItemModel contextMenu, Func<string, string> getResourceString)
        {
            // Context menu items run in the background and carry the same query format as buttons,
            // with Action set to the item's Id.
            return new ToastContextMenuItem(GetDisplayText(actionCenterNotificationModel, contextMenu.Text, getResourceString),
                GetActionQueryString(actionCenterNotificationModel, contextMenu.Id).ToString())
            {
                ActivationOptions = new ToastActivationOptions
                {
                    AfterActivationBehavior = ToastAfterActivationBehavior.Default
                },
                ActivationType = ToastActivationType.Background,
            };
        }

        /// <summary>
        /// Only a generic binding is produced, and all visual content comes from
        /// GetToastBindingGeneric.
        /// </summary>
        private ToastVisual GetToastVisual(ActionCenterNotificationModel actionCenterNotificationModel, Func<string, string> getResourceString)
        {
            return new ToastVisual
            {
                BindingGeneric = GetToastBindingGeneric(actionCenterNotificationModel, getResourceString),
            };
        }

        private void AddAdaptiveText(ToastBindingGeneric bindingGeneric, ToastContentNotificationModel notification,
            ToastAdaptiveText toastAdaptiveText, Func<string, string> getResourceString)
        {
            // Null, empty or whitespace text adds nothing, whereas texts inside groups are skipped
            // only when null or empty.
            if (string.IsNullOrWhiteSpace(toastAdaptiveText.Text))
            {
                return;
            }

            var adaptiveText = new AdaptiveText
            {
                Text = GetDisplayText(notification, toastAdaptiveText.Text, getResourceString)
            };

            bindingGeneric.Children.Add(adaptiveText);
        }

        private void AddAdaptiveProgressBar(ToastBindingGeneric toastBindingGeneric, ToastAdaptiveProgressBar toastAdaptiveProgressBar)
        {
            // The toolkit's BindableString and BindableProgressBarValue constructors take binding
            // names, so these model values are written as data-binding placeholders rather than
            // displayed text, and they are not translated.
            var adaptiveProgressBar = new AdaptiveProgressBar
            {
                Status = new BindableString(toastAdaptiveProgressBar.Status),
                Title = new BindableString(toastAdaptiveProgressBar.Title),
                Value = new BindableProgressBarValue(toastAdaptiveProgressBar.Value)
            };
            // The override binding is added only when a name is given, so the progress bar
            // otherwise shows its own value text.
            if (!string.IsNullOrEmpty(toastAdaptiveProgressBar.ValueStringOverride))
            {
                adaptiveProgressBar.ValueStringOverride = new BindableString(toastAdaptiveProgressBar.ValueStringOverride);
            }
            toastBindingGeneric.Children.Add(adaptiveProgressBar);
        }

        /// <summary>
        /// Each model subgroup becomes one column of the group, with its weight copied and its text
        /// stacking mapped.
        /// </summary>
        private void AddAdaptiveGroup(ToastBindingGeneric toastBinding, ToastContentNotificationModel toastContentNotificationModel,
            ToastAdaptiveGroup toastAdaptiveGroup, Func<string, string> getResourceString)
        {
            var adaptiveGroup = new AdaptiveGroup();

            foreach (var subgroup in toastAdaptiveGroup.Children)
            {
                var adaptiveSubgroup = new AdaptiveSubgroup
                {
                    HintWeight = subgroup.HintWeight,
                    HintTextStacking = GetAdaptiveSubgroupTextStacking(subgroup.HintTextStacking)
                };

                foreach (var subgroupChild in subgroup.Children)
                {
                    // Only texts and images are added, and other child types are dropped. A text
                    // is skipped when null or empty, but whitespace-only text is kept.
                    switch (subgroupChild)
                    {
                        case ToastAdaptiveText adaptiveTextModel:
                            if (!string.IsNullOrEmpty(adaptiveTextModel.Text))
                            {
                                var adaptiveText = new AdaptiveText
                                {
                                    Text = GetDisplayText(toastContentNotificationModel, adaptiveTextModel.Text, getResourceString),
                                    HintAlign = GetAdaptiveTextAlign(adaptiveTextModel.HintAlign),
                                    HintMaxLines = adaptiveTextModel.HintMaxLines,
                                    HintMinLines = adaptiveTextModel.HintMinLines,
                                    HintStyle = GetAdaptiveTextStyle(adaptiveTextModel.HintStyle),
                                    HintWrap = adaptiveTextModel.HintWrap
                                };
                                adaptiveSubgroup.Children.Add(adaptiveText);
                            }
                            break;
                        case ToastAdaptiveImage toastAdaptiveImage:
                            var adaptiveImage = new AdaptiveImage
                            {
                                Source = toastAdaptiveImage.Source,
                                AlternateText = toastAdaptiveImage.AlternateText,
                                HintAlign = GetAdaptiveImageAlign(toastAdaptiveImage.HintAlign),
                                HintCrop = GetAdaptiveImageCrop(toastAdaptiveImage.HintCrop),
                                HintRemoveMargin = toastAdaptiveImage.HintRemoveMargin
                            };
                            adaptiveSubgroup.Children.Add(adaptiveImage);
                            break;
                    }
                }
                adaptiveGroup.Children.Add(adaptiveSubgroup);
            }
            toastBinding.Children.Add(adaptiveGroup);
        }

        private ToastScenario GetScenario(ToastScenarioOption option)
        {
            // Any option other than the three listed, including unknown values, gives the default
            // scenario.
            return option switch
            {
                ToastScenarioOption.Reminder => ToastScenario.Reminder,
                ToastScenarioOption.Alarm => ToastScenario.Alarm,
                ToastScenarioOption.IncomingCall => ToastScenario.IncomingCall,
                _ => ToastScenario.Default
            };
        }

        private ToastDuration GetDuration(ToastDisplayDuration displayDuration)
        {
            // Only Long gives a long toast, and every other value, including unknown ones, gives
            // Short.
            return displayDuration switch
            {
                ToastDisplayDuration.Long => ToastDuration.Long,
                _ => ToastDuration.Short,
            };
        }

        private AdaptiveTextAlign GetAdaptiveTextAlign(ToastAdaptiveTextAlign align)
        {
            // Values are mapped by name, and anything unrecognised becomes Default.
            return align switch
            {
                ToastAdaptiveTextAlign.Auto => AdaptiveTextAlign.Auto,
                ToastAdaptiveTextAlign.Left => AdaptiveTextAlign.Left,
                ToastAdaptiveTextAlign.Center => AdaptiveTextAlign.Center,
                ToastAdaptiveTextAlign.Right => AdaptiveTextAlign.Right,
                _ => AdaptiveTextAlign.Default
            };
        }

        private AdaptiveTextStyle GetAdaptiveTextStyle(ToastAdaptiveTextStyle style)
        {
            // A one-to-one mapping by name, where any style not listed becomes Default.
            return style switch
            {
                ToastAdaptiveTextStyle.Caption => AdaptiveTextStyle.Caption,
                ToastAdaptiveTextStyle.Body => AdaptiveTextStyle.Body,
                ToastAdaptiveTextStyle.Base => AdaptiveTextStyle.Base,
                ToastAdaptiveTextStyle.Subtitle => AdaptiveTextStyle.Subtitle,
                ToastAdaptiveTextStyle.Title => AdaptiveTextStyle.Title,
                ToastAdaptiveTextStyle.Subheader => AdaptiveTextStyle.Subheader,
                ToastAdaptiveTextStyle.Header => AdaptiveTextStyle.Header,
                ToastAdaptiveTextStyle.TitleNumeral => AdaptiveTextStyle.TitleNumeral,
                ToastAdaptiveTextStyle.SubheaderNumeral => AdaptiveTextStyle.SubheaderNumeral,
                ToastAdaptiveTextStyle.HeaderNumeral => AdaptiveTextStyle.HeaderNumeral,
                ToastAdaptiveTextStyle.CaptionSubtle => AdaptiveTextStyle.CaptionSubtle,
                ToastAdaptiveTextStyle.BodySubtle => AdaptiveTextStyle.BodySubtle,
                ToastAdaptiveTextStyle.BaseSubtle => AdaptiveTextStyle.BaseSubtle,
                ToastAdaptiveTextStyle.SubtitleSubtle => AdaptiveTextStyle.SubtitleSubtle,
                ToastAdaptiveTextStyle.TitleSubtle => AdaptiveTextStyle.TitleSubtle,
                ToastAdaptiveTextStyle.SubheaderSubtle => AdaptiveTextStyle.SubheaderSubtle,
                _ => AdaptiveTextStyle.Default,
            };
        }

        private AdaptiveImageAlign GetAdaptiveImageAlign(ToastAdaptiveImageAlign align)
        {
            // Unrecognised alignments become Default.
            return align switch
            {
                ToastAdaptiveImageAlign.Left => AdaptiveImageAlign.Left,
                ToastAdaptiveImageAlign.Right => AdaptiveImageAlign.Right,
                ToastAdaptiveImageAlign.Center => AdaptiveImageAlign.Center,
                ToastAdaptiveImageAlign.Stretch => AdaptiveImageAlign.Stretch,
                _ => AdaptiveImageAlign.Default
            };
        }

        private AdaptiveImageCrop GetAdaptiveImageCrop(ToastAdaptiveImageCrop crop)
        {
            // Only None and Circle are mapped, and anything else becomes Default.
            return crop switch
            {
                ToastAdaptiveImageCrop.None => AdaptiveImageCrop.None,
                ToastAdaptiveImageCrop.Circle => AdaptiveImageCrop.Circle,
                _ => AdaptiveImageCrop.Default
            };
        }

        private AdaptiveSubgroupTextStacking GetAdaptiveSubgroupTextStacking(ToastSubgroupTextStacking textStacking)
        {
            // Unrecognised stacking values become Default.
            return textStacking switch
            {
                ToastSubgroupTextStacking.Top => AdaptiveSubgroupTextStacking.Top,
                ToastSubgroupTextStacking.Center => AdaptiveSubgroupTextStacking.Center,
                ToastSubgroupTextStacking.Bottom => AdaptiveSubgroupTextStacking.Bottom,
                _ => AdaptiveSubgroupTextStacking.Default
            };
        }

        private ToastGenericAppLogoCrop GetToastGenericAppLogoCrop(ToastLogoImageHintCrop hintCrop)
        {
            // Mirrors the image crop mapping for the app logo.
            return hintCrop switch
            {
                ToastLogoImageHintCrop.None => ToastGenericAppLogoCrop.None,
                ToastLogoImageHintCrop.Circle => ToastGenericAppLogoCrop.Circle,
                _ => ToastGenericAppLogoCrop.Default,
            };
        }

        private ToastNotificationPriority GetToastNotificationPriority(ToastPriority priority)
        {
            // Only High maps to High priority, and every other value gives Default.
            return priority switch
            {
                ToastPriority.High => ToastNotificationPriority.High,
                _ => ToastNotificationPriority.Default,
            };
        }

        /// <summary>
        /// Resolves a resource id to display text. For example, id "BatteryLow" that looks up to
        /// "Battery at {pct}", with the token {pct} mapped to 20%, gives "Battery at 20%". A null
        /// or empty id gives an empty string.
        /// </summary>
        private string GetDisplayText(ToastContentNotificationModel notification,
            string resourceId, Func<string, string> getResourceString)
        {
            if (string.IsNullOrEmpty(resourceId))
            {
                return string.Empty;
            }

            // With translation ignored, the id itself is the text and only has its tokens
            // replaced.
            if (notification.IgnoreTextTranslation)
            {
                return ReplaceWordingToken(resourceId, notification);
            }

            var resourceString = getResourceString.Invoke(resourceId);
            // When the lookup returns null, the id is returned raw with no token replacement, and
            // an empty lookup result is still treated as a real string.
            return resourceString is null
                ? resourceId
                : ReplaceWordingToken(resourceString, notification);
        }

        private string ReplaceWordingToken(string text, ToastContentNotificationModel notification)
        {
            if (notification.WordingTokenDictionary is null)
            {
                return text;
            }
            // Tokens are replaced one after another in the dictionary's enumeration order, each on
            // the result of the previous one, so a replacement value that contains another token
            // can be replaced again.
            foreach (var (token, value) in notification.WordingTokenDictionary)
            {
                text = text.Replace(token, value);
            }
            return text;
        }
    }
}
