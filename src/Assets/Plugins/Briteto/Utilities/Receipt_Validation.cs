/*
 * Declares a MonoBehaviour component with no members, so attaching it adds no behaviour.
 */
using UnityEngine;
using UnityEngine.Purchasing.Security;
using UnityEngine.Purchasing;

namespace Briteto
{
    public class ReceiptValidationManager : MonoBehaviour
    {

    }
}
