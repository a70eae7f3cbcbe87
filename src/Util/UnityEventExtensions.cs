using UnityEngine.Events;
using UnityEngine.UI;

namespace Game.Util
{
    /// <summary>
    /// SetListener replaces all existing listeners with a single one, so calling it again on a
    /// reused or pooled element does not stack duplicate handlers.
    /// </summary>
    public static class UnityEventExtensions
    {
        public static void SetListener(this UnityEvent evt, UnityAction call)
        {
            // Clearing first is the point of SetListener. This only drops listeners added from
            // code; listeners wired up in the inspector are kept by RemoveAllListeners.
            evt.RemoveAllListeners();
            evt.AddListener(call);
        }

        public static void SetListener<T>(this UnityEvent<T> evt, UnityAction<T> call)
        {
            evt.RemoveAllListeners();
            evt.AddListener(call);
        }

        /// <summary>
        /// Separate overloads for InputField and Slider events.
        /// </summary>
        public static void SetListener(this InputField.SubmitEvent evt, UnityAction<string> call)
        {
            evt.RemoveAllListeners();
            evt.AddListener(call);
        }

        public static void SetListener(this Slider.SliderEvent evt, UnityAction<float> call)
        {
            evt.RemoveAllListeners();
            evt.AddListener(call);
        }
    }
}
