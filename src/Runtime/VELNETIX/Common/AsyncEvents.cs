/*
 * Serializable UnityEvent subclass whose listeners receive an AsyncFunctionComplete value.
 */
using UnityEngine.Events;

namespace Briteto.VELNETIX
{
    [System.Serializable]
    public class AsyncFunctionCompleteEvent: UnityEvent<AsyncFunctionComplete>
    {
    }
}
