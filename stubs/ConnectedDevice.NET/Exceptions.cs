// Stand-in for the ConnectedDevice.NET library (not served by any registry): its exception types.
namespace ConnectedDevice.NET.Exceptions
{
    public class ProtocolException : Exception
    {
        public ProtocolException(string message) : base(message) { }
        public ProtocolException(string message, Exception inner) : base(message, inner) { }
    }

    public class NotConnectedException : Exception
    {
        public NotConnectedException(string message) : base(message) { }
    }

    public class MissingPermissionException : Exception
    {
        public MissingPermissionException(string message) : base(message) { }
    }

    public class AdapterDisabledException : Exception
    {
        public AdapterDisabledException(string message) : base(message) { }
    }
}
