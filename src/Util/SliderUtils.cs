using System;
using UnityEngine.UI;

namespace Game.Util
{
    public static class SliderUtils
    {
        public static void SetRangedValue(this Slider slidercomp, float value, FloatRange range)
        {
            slidercomp.value = NumberToSliderValue(slidercomp, value, range.from, range.to);
        }

        public static void SetRangedValue(this Slider slidercomp, float value, float min, float max)
        {
            slidercomp.value = NumberToSliderValue(slidercomp, value, min, max);
        }

        public static float GetRangedValue(this Slider slidercomp, FloatRange range)
        {
            return SliderValueToNumber(slidercomp, slidercomp.value, range.from, range.to);
        }

        public static float GetRangedValue(this Slider slidercomp, float min, float max)
        {
            return SliderValueToNumber(slidercomp, slidercomp.value, min, max);
        }

        /// <summary>
        /// Maps a value in [min, max] to the same proportion of the slider's range. Example: 150 in
        /// [100, 200] on a 0..4 slider gives 2.
        /// </summary>
        public static float NumberToSliderValue(Slider slidercomp, float value, float min, float max)
        {
            // Find where value sits between min and max of our range
            var prop = MathUtil.Uninterpolate(value, min, max);
            // Interpolate between the bounds of the slider
            return MathUtil.Interpolate(prop, slidercomp.minValue, slidercomp.maxValue);
        }

        /// <summary>
        /// This is the reverse of NumberToSliderValue. A slider proportion within middlesnap
        /// (default 0.02) of 0.5 becomes exactly 0.5, so near-center float error still yields the
        /// exact midpoint. Example: 0.49 in [0, 10] gives 5. Pass 0 to turn the snap off.
        /// </summary>
        public static float SliderValueToNumber(Slider slidercomp, float slidervalue, float min, float max,
            float middlesnap = 0.02f)
        {
            // HACK - I can't find a good way to make the middle of a 5-step slider actually snap to the middle.
            // Round a little extra in case the value comes in slightly off
            var sliderprop = MathUtil.Uninterpolate(slidervalue, slidercomp.minValue, slidercomp.maxValue);
            if (middlesnap > 0)
            {
                if (Math.Abs(sliderprop - 0.5f) < middlesnap)
                    sliderprop = 0.5f;
            }

            // Uninterpolate this value between the slider's bounds
            // Then interpolate it between our own bounds to find our actual value
            return MathUtil.Interpolate(sliderprop, min, max);
        }
    }
}
