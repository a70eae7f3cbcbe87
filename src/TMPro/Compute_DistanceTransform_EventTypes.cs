/*
 * Progress events for the distance transform: processing or completed, values 0 and 1.
 */
using UnityEngine;


namespace TMPro
{
    public enum Compute_DistanceTransform_EventTypes { Processing = 0, Completed = 1 }
}
