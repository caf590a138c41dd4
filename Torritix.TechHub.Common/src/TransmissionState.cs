/*
 * Transmission outcomes in which Transmitted, Ignored and Requeued reuse the values of earlier
 * members, so each alias compares equal to its partner.
 */
namespace Torritix.TechHub.Common
{
    public enum TransmissionState
    {
        Queued                  =  1,
        Successful              =  2,
        FailedAndIgnored        =  3,
        FailedAndEnqueued       =  4,
        Transmitted             =  Successful,
        Ignored                 =  FailedAndIgnored,
        Requeued                =  FailedAndEnqueued,
    }
}
