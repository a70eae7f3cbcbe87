using System.Collections.Generic;

namespace Game.Services {
    /// <summary>
    /// Sends once, after every input has sent at least once. Each input is detached after its first
    /// send.
    /// </summary>
    public class AsyncBarrier : AbstractSender, IReceiver {
        private List<ISender> _inputs = new List<ISender>();

        /// <summary>
        /// Subscribes to each input as it is added. An empty input list never sends, because the
        /// count is only checked after a receive.
        /// </summary>
        public AsyncBarrier(IEnumerable<ISender> inputs) {
            foreach (var input in inputs) {
                _inputs.Add(input);
                input.AddReceiver(this);
            }
        }

        public int CountPendingInputs => _inputs.Count;
        public bool HasPendingInputs => _inputs.Count > 0;

        public void RemoveAllInputs() {
            // Removes from the end, so each removal avoids shifting the remaining entries.
            while (_inputs.Count > 0) {
                RemoveInput(_inputs[_inputs.Count - 1]);
            }
        }

        private void RemoveInput(ISender input) {
            input.RemoveReceiver(this);
            _inputs.Remove(input);
        }

        /// <summary>
        /// A second send from an already removed input finds nothing to remove. It sends again only
        /// if the count is already zero.
        /// </summary>
        public void OnReceive(ISender sender) {
            RemoveInput(sender);
            if (_inputs.Count == 0) {
                Send();
            }
        }
    }
}
