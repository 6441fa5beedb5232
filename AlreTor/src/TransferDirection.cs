/*
 * Names the two directions a file transfer can run.
 */
namespace AlreTor
{
    public enum TransferDirection
    {
        Incoming,
        Outgoing
    }
}
