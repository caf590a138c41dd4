/*
 * Internal flag telling requests from responses; Request is zero, Response one.
 */
namespace Torritix.Obviria.ServiceModel.Channels;

internal enum TransferDirection
{
    Request,
    Response
}
