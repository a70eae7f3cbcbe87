/*
 * Empty MonoBehaviour that gives other code a component to run coroutines on.
 */
using UnityEngine;

namespace Game.Services
{
    public class CoroutineRunner : MonoBehaviour
    {
    }
}
