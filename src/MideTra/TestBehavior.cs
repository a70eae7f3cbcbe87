/*
 * Defines an empty MonoBehaviour whose Start does nothing.
 */
using TMPro;
using UnityEngine;

namespace MideTra
{
    public class TestBehavior : MonoBehaviour
    {
        void Start()
        {

        }
    }
}
