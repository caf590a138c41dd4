/*
 * Exception that carries a QuavaviaAudioErrorCode; ErrorMessage repeats the base Message, and only
 * this assembly can construct one.
 */
using System;

namespace QuavaviaAudioCommon
{
    public class QuavaviaAudioException : Exception
    {
        public string ErrorMessage { get; }
        public QuavaviaAudioErrorCode ErrorCode { get; }

        internal QuavaviaAudioException(string errorMessage, QuavaviaAudioErrorCode errorCode) : base(errorMessage)
        {
            ErrorMessage = errorMessage;
            ErrorCode = errorCode;
        }
    }
}
