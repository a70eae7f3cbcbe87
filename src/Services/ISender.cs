/*
 * Keeps a set of receivers that can be added, removed or cleared, and notifies them on Send.
 */
namespace Game.Services
{
    public interface ISender
    {
        void Send();

        void AddReceiver(IReceiver receiver);
        void RemoveReceiver(IReceiver receiver);
        void RemoveAllReceivers();
    }
}
