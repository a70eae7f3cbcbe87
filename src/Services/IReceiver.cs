/*
 * Receives a notification from a sender and is handed that sender when it fires.
 */
namespace Game.Services
{
    public interface IReceiver
    {
        void OnReceive(ISender sender);
    }
}
