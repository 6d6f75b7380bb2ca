/*
 * Signals a missing permission when the current user lacks a required Linux group.
 */
using ConnectedDevice.NET.Exceptions;

namespace TalmeLia
{
    public class UserNotInLinuxGroupException : MissingPermissionException
    {
        public UserNotInLinuxGroupException() : base("Current user not in required Group") { }
    }
}
