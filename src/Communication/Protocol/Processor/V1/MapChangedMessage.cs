/*
 * Keeps the ChangeFixedAdvanceCommandProcessor passed to its constructor in a private field that
 * nothing in the class reads.
 */
namespace TalmeLia.Communication.Protocol.Processor.V1
{
    class MapChangedMessage
    {
        private ChangeFixedAdvanceCommandProcessor changeFixedAdvanceCommandProcessor;

        public MapChangedMessage(ChangeFixedAdvanceCommandProcessor changeFixedAdvanceCommandProcessor)
        {
            this.changeFixedAdvanceCommandProcessor = changeFixedAdvanceCommandProcessor;   
        }
    }
}
