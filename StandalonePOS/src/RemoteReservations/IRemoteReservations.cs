/*
 * Reports whether a remote reservation source is active and reachable, and which system type it
 * is.
 */
namespace StandalonePOS.RemoteReservations
{
    public interface IRemoteReservations
    {
        bool IsActive();

        bool CanAccessServer();

        RemoteResTypeEnum SystemType { get; }
    }
}
