/*
 * Turns a toast notification XML string into the local ActionCenterNotificationModel. It
 * deserializes with ToastSerializer into the framework contract model of the same name, then
 * copies the fields across. Buttons and dropdowns are rebuilt as local types, and visual children
 * are reduced to their text. A null deserialization result and any exception both yield null, and
 * an exception is also logged, so callers never receive an exception from Convert.
 */
using Torritix.UUE.CoreCommon.Notification.Models;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.UUE.CoreCommon.Toasts;
using ActionCenterNotificationModel = Torritix.UUE.CoreCommon.Notification.Models.ActionCenterNotificationModel;
using ToastButtonModel = Torritix.UUE.CoreCommon.Notification.Models.ToastButtonModel;
using ToastDropdownModel = Torritix.UUE.CoreCommon.Notification.Models.ToastDropdownModel;

namespace Torritix.UUE.CoreCommon.Notification;

public class NotificationConverter : INotificationConverter
{
    private readonly ILog _log;

    public NotificationConverter(ILog log)
    {
        _log = log;
    }

    /// <summary>
    /// Because errors are caught, a parse failure and a null deserialization result look the same
    /// to callers; only the log tells them apart.
    /// </summary>
    public ActionCenterNotificationModel Convert(string notificationXml)
    {
        try
        {
            // The fully qualified name is needed here because the using alias makes the short name
            // refer to the local model.
            var toastNotificationModel = ToastSerializer.Deserialize<Torritix.Enterprise.Client.Framework.Contract.Toast.ActionCenterNotificationModel>(notificationXml);

            if (toastNotificationModel == null)
            {
                return null;
            }

            // Buttons and Dropdowns are projected per element behind ?., so a missing list stays
            // null instead of becoming empty. VisualChildrenTexts keeps only ToastAdaptiveText
            // children; for example, children [text "A", an image, text "B"] give ["A", "B"].
            // VisualChildren is then set to null.
            var toastModel = new ActionCenterNotificationModel
            {
                Id = toastNotificationModel.Id,
                Contract = toastNotificationModel.Contract,
                ActionType = toastNotificationModel.ActionType,
                ExpiresOnReboot = toastNotificationModel.ExpiresOnReboot,
                DisplayDuration = toastNotificationModel.DisplayDuration,
                AttributionText = toastNotificationModel.AttributionText,
                DisplayTimestamp = toastNotificationModel.DisplayTimestamp,
                Expiry = toastNotificationModel.Expiry,
                FriendlyName = toastNotificationModel.FriendlyName,
                HeroImageId = toastNotificationModel.HeroImageId,
                IsUpdate = toastNotificationModel.IsUpdate,
                Priority = toastNotificationModel.Priority,
                ScenarioOption = toastNotificationModel.ScenarioOption,
                SuppressPopup = toastNotificationModel.SuppressPopup,
                TextBoxes = toastNotificationModel.TextBoxes,
                Url = toastNotificationModel.Url,
                Buttons = toastNotificationModel.Buttons?.Select(button => new ToastButtonModel
                {
                    Id = button.Id,
                    Text = button.Text,
                    Type = button.Type
                }).ToList(),
                Dropdowns = toastNotificationModel.Dropdowns?.Select(drop => new ToastDropdownModel
                {
                    DropdownDefaultSelectionBoxItemId = drop.DropdownDefaultSelectionBoxItemId,
                    DropdownId = drop.DropdownId,
                    DropdownTitleId = drop.DropdownTitleId,
                    DropdownItems = drop.DropdownItems
                }).ToList(),
                ContextMenu = toastNotificationModel.ContextMenu,
                VisualChildrenTexts = toastNotificationModel?.VisualChildren?.OfType<ToastAdaptiveText>().Select(text => text.Text).ToList(),
                VisualChildren = null,
            };

            return toastModel;
        }
        catch (Exception ex)
        {
            // The exception is only logged, and the method falls through to return null.
            _log.Error(ex);
            return null;
        }
    }
}
