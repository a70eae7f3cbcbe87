using System.Collections.Generic;
using System.Linq;

namespace Game.Services {
    /// <summary>
    /// Notifies registered receivers when Send is called. Duplicate registrations are kept, so a
    /// receiver added twice is called twice.
    /// </summary>
    public abstract class AbstractSender : ISender {
        private List<IReceiver> _receivers = new List<IReceiver>();

        public void Send() {
            // Iterates over a copy, so receivers may add or remove receivers during the callback
            // without breaking the loop.
            var receivers = _receivers.ToList();
            foreach (var receiver in receivers) {
                receiver.OnReceive(this);
            }
        }

        public void AddReceiver(IReceiver receiver) {
            _receivers.Add(receiver);
        }

        public void RemoveReceiver(IReceiver receiver) {
            // Removes only the first matching registration.
            _receivers.Remove(receiver);
        }

        public void RemoveAllReceivers() {
            _receivers.Clear();
        }
    }
}
