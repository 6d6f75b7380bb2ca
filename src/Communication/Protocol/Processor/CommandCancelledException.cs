/*
 * Exception that Cancel passes as the error when a command is cancelled.
 */
using System;

namespace TalmeLia.Communication.Protocol.Processor
{
    public class CommandCancelledException : Exception
    {
    }
}
