/*
 * Lets an implementing type turn itself into a ServiceModel FaultException.
 */
using System.ServiceModel;

namespace Torritix.Obviria.ServiceModel.Dispatcher;

public interface IFaultException
{
    FaultException ToFaultException();
}
