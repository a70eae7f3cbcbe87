/*
 * Tween target: TweenValue applies progress, with duration, time-scale choice and a validity
 * check.
 */
using UnityEngine;

namespace TMPro
{
    internal interface ITweenValue
    {
        void TweenValue(float floatPercentage);

        bool ignoreTimeScale { get; }
        float duration { get; }
        bool ValidTarget();
    }
}
