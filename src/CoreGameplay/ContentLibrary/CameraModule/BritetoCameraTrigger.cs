/*
 * When a collider enters this trigger, it looks for an actor body on the entering object or its
 * children and gets that body's parent actor. If the actor has a player index other than -1, each
 * listed camera controller assigned to that same player index is told to target the actor and is
 * activated over transitionTime. If a dolly is set, it is also given to those controllers with the
 * same transition time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Briteto.ContentLibrary.CameraModule
{
    public class BritetoCameraTrigger : BritetoBehaviour
    {
        // Private variables
        [SerializeField]
        [Tooltip("This is a list of camera controllers affected by this trigger. Typically, you'd only have more than one camera controller in games with split screen.")]
        List<string> cameraControllerNames;

        [SerializeField]
        [Tooltip("Transition time of 0.0f means instant camera snap.")]
        float transitionTime;

        [SerializeField]
        [Tooltip("Optional dolly to assign to controller. Think of a dolly as a place to mount a camera. It could be a stationary tripod, or a platform on rails")]
        BritetoCameraDolly cameraDolly;


        // Private Methods
        private void OnTriggerEnter(Collider other)
        {
            var britetoActorBody = other.gameObject.GetComponentInChildren<BritetoActorBody>();

            if (britetoActorBody != null)
            {
                BritetoActor curBritetoActor = britetoActorBody.GetParentActor<BritetoActor>();
                
                // A player index of -1 means the actor is not a player, so its entry changes no
                // camera.
                if (curBritetoActor != null && curBritetoActor.GetPlayerIndex() != -1)
                {
                    for (int i = 0; i < cameraControllerNames.Count; i++)
                    {
                        // Only controllers assigned to the entering player's index are changed. In
                        // split screen, player 1 entering moves only player 1's camera.
                        if (curBritetoActor.GetPlayerIndex() == BritetoCameraManager.Instance.GetControllerAssignedPlayerIndex(cameraControllerNames[i]))
                        {
                            BritetoCameraManager.Instance.SetTargetActorForController(curBritetoActor, cameraControllerNames[i]);
                            BritetoCameraManager.Instance.ActivateCameraController(cameraControllerNames[i], transitionTime);

                            if (cameraDolly != null)
                            {
                                // The dolly uses the same transitionTime as the activation, so a
                                // value of 0.0f snaps both at once.
                                BritetoCameraManager.Instance.SetControllerDolly(cameraControllerNames[i], cameraDolly, transitionTime);
                            }
                        }
                    }
                }
            }
        }
    }
}
