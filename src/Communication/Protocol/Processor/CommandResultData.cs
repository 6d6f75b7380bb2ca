/*
 * Base type for command results. Commands with no payload complete with a null result.
 */
namespace TalmeLia.Communication.Protocol.Processor
{
    public class CommandResultData
    {
    }
}
