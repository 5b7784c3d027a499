/*
 * Declares a single call that returns a device identifier as a string.
 */
namespace JalvaTro.Core.Classes
{
    public interface IDeviceId
    {
        string GetDeviceId();
    }
}
