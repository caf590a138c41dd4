/*
 * Lets the view's close button reach its view model, resolved from the IoC container.
 */
namespace Torritix.UUE.RunasAdminPlugin.UI.Interfaces;

interface IRunasAdminViewModel
{
    void Close();
}
