/*
 * Gives the two remote reservation system types the fixed numeric values 0 and 1.
 */
namespace StandalonePOS.RemoteReservations
{
    public enum RemoteResTypeEnum
    {
        Semper = 0,
        NightsBridge = 1
    }
}
