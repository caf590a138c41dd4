/*
 * Rethrows the given exception only when the configuration is non-null and has BubbleSdkExceptions
 * set; otherwise it returns without doing anything.
 */
using System;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions;
public class BubbleException
{
    public void SubscribeBubbleException(Exception exc, ClientConfiguration? configuration)
    {
        if (configuration != null && configuration.BubbleSdkExceptions)
        {
            throw exc;
        }
    }
}
