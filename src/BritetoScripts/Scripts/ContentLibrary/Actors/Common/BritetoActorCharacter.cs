/*
 * Extends the actor with bread-crumb recording and teleporting. RecordBreadCrumb appends the
 * body's current pose to the attached BreadCrumbs list, and the teleport methods take the best
 * crumb from it and snap the body there.
 */
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public class BritetoActorCharacter : BritetoActor
    {
        protected BreadCrumbs breadCrumbs;

        protected override void Awake()
        {
            base.Awake();
            // breadCrumbs stays null without a BreadCrumbs component, so the crumb methods need
            // one attached.
            if ((bool)GetComponent<BreadCrumbs>())
                breadCrumbs = GetComponent<BreadCrumbs>();
        }

        public virtual bool RecordBreadCrumb()
        {
            BreadCrumbInfo breadCrumbInfo = default(BreadCrumbInfo);

            breadCrumbInfo.position = ActorBody.transform.position;
            breadCrumbInfo.rotation = ActorBody.transform.rotation;

            // Always reports success; BreadCrumbs.Update relies on the new crumb being the last
            // entry.
            breadCrumbs.breadCrumbs.Add(breadCrumbInfo);

            return true;
        }

        public virtual void TeleportBodyToBestCrumb()
        {
            BreadCrumbInfo breadCrumbToTeleportTo = breadCrumbs.GetBestCrumb();

            TeleportBody(breadCrumbToTeleportTo.position, breadCrumbToTeleportTo.rotation);
        }

        /// <summary>
        /// Behaves the same as TeleportBodyToBestCrumb here; each stays virtual so subclasses can
        /// override them separately.
        /// </summary>
        public virtual void TeleportBodyToBestCrumbNoHealthLoss()
        {
            BreadCrumbInfo breadCrumbToTeleportTo = breadCrumbs.GetBestCrumb();

            TeleportBody(breadCrumbToTeleportTo.position, breadCrumbToTeleportTo.rotation);
        }

        public virtual void TeleportBody(Vector3 position, Quaternion rotation)
        {
            ActorBody.transform.position = position;
            ActorBody.transform.rotation = rotation;
            // Zeroing velocity keeps the body from carrying momentum to the new place.
            ActorBody.Rigidbody.velocity = Vector3.zero;
        }
    }

}
