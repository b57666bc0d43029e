/*
 * Declares a BritetoBehaviour subclass whose Start, OnEnable and OnDisable overrides all have
 * empty bodies.
 */
using UnityEngine;

namespace Briteto
{
    public class MobilePlayVideoOnInactivity : BritetoBehaviour
    {
        private void Start()
        {
        }

        protected override void OnEnable()
        {
        }

        protected override void OnDisable()
        {
        }
    }
}
