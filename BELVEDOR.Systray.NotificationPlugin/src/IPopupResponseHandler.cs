/*
 * Declares two methods shaped as event handlers, one for a popup closing and one for a popup
 * interaction.
 */
using System;
using BELVEDOR.Systray.Interfaces;

namespace BELVEDOR.Systray.NotificationPlugin
{
    internal interface IPopupResponseHandler
    {
        void HandleClosePopup(object? sender, EventArgs e);

        void HandlePopupInteraction(object? sender, PopupInteractionData pid);
    }
}
