/*
 * Enumerates two binding choices, with explicit numeric values zero and one.
 */
namespace Torritix.Obviria.ServiceModel;

public enum BindingMode
{
    NetTcpBinding = 0,
    ValidatedNamedPipeBinding = 1,
}
