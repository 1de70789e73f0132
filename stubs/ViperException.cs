// Stand-in for the host SDK's exception type (ViperExceptions): an error code and a message.
using System;
using AlgoFoundation;

namespace ViperExceptions
{
    public class ViperException : Exception
    {
        public ErrorCodes ErrorCode { get; }

        public ViperException(ErrorCodes errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
