/*
 * Keeps a rolling trail of poses for a character. Start resets the list and records a first crumb.
 * Each Update advances a timer and can draw meshes at every crumb. It asks the actor to record a
 * new crumb once enough time has passed, the body is far enough from the last recorded crumb,
 * normal mode is on and no stopper is active. GetBestCrumb hands back the newest crumb and
 * consumes it unless it is the only one.
 */
using System.Collections.Generic;
using UnityEngine;
using Briteto.ContentLibrary.InputModule;

namespace Briteto.ContentLibrary
{
    [RequireComponent( typeof( BritetoActorCharacter ) )]
    public class BreadCrumbs : BritetoBehaviour
    {
        public bool normalMode = true;
        public BreadCrumbInfo backUpSpawnLocation;
        public List<BreadCrumbInfo> breadCrumbs;
        public float timeBetweenRecordingCrumbs;
        [HideInInspector]
        public float timeBetweenRecordingCrumbsTimer;
        public float minDistanceBetweenCrumbs;
        public bool insideBreadCrumbStopper;
        [HideInInspector]
        public int crumbIndex;
        public int maxAmountOfCrumbs;
        [Header("Debug Visualise Settings")]
        public bool visualiseBreadCrumbs;
        [SerializeField]
        private Mesh[] meshesToDraw;
        [SerializeField]
        private Material materialForMeshes;
        [HideInInspector]
        public BritetoActorCharacter actor;
        [HideInInspector]
        public BreadCrumbInfo lastAddedCrumb;

        public void UpdateTimers()
        {
            float deltaTime = Time.deltaTime;

            timeBetweenRecordingCrumbsTimer += deltaTime;
        }

        void Start()
        {
            // Any list serialised from the inspector is replaced here.
            breadCrumbs = new List<BreadCrumbInfo>();
            actor = GetComponent<BritetoActorCharacter>();
            actor.RecordBreadCrumb();
        }

        public void Update()
        {
            if (!actor || !actor.ActorBody)
                return;

            UpdateTimers();

            //Visualise Breadcrumbs
            if (visualiseBreadCrumbs)
            {
                int crumbCount = breadCrumbs.Count;
                BreadCrumbInfo crumb;

                for (int i = 0; i < crumbCount; i++)
                {
                    crumb = breadCrumbs[i];

                    if (meshesToDraw.Length > 0)
                    {
                        for (int j = 0; j < meshesToDraw.Length; j++)
                        {
                            // Each configured mesh is drawn at each crumb on layer 1 with the
                            // shared material.
                            Graphics.DrawMesh(meshesToDraw[j], crumb.position, crumb.rotation,
                                materialForMeshes, 1);
                        }
                    }
                }
            }

            // Distance is measured from lastAddedCrumb, which is set only after a crumb is
            // recorded in Update.
            if (timeBetweenRecordingCrumbsTimer > timeBetweenRecordingCrumbs && (Vector3.Distance(actor.ActorBody.transform.position, lastAddedCrumb.position) > minDistanceBetweenCrumbs) 
                && normalMode  && !insideBreadCrumbStopper)
            {
                if( actor.RecordBreadCrumb() == true )
                {
                    // Trimming happens after the new crumb is added: with maxAmountOfCrumbs 10,
                    // the tenth crumb triggers removal of the oldest, so 9 remain after each
                    // recording.
                    if( breadCrumbs.Count >= maxAmountOfCrumbs )
                    {
                        breadCrumbs.RemoveAt( 0 );
                    }

                    lastAddedCrumb = breadCrumbs[ breadCrumbs.Count - 1 ];
                    timeBetweenRecordingCrumbsTimer = 0.0f;
                }
            }
        }

        public BreadCrumbInfo GetBestCrumb()
        {
            // A single crumb is returned without removal, so the last crumb stays available;
            // otherwise the newest crumb is popped and the recording timer restarts.
            if (breadCrumbs.Count == 1)
            {
                return breadCrumbs[0];
            }
            else
                timeBetweenRecordingCrumbsTimer = 0f;
            BreadCrumbInfo bestCrumb = breadCrumbs[breadCrumbs.Count - 1];
            breadCrumbs.Remove(breadCrumbs[breadCrumbs.Count - 1]);

            return bestCrumb;
        }

        public void AddCrumb(BreadCrumbInfo trans)
        {
            // Only the position is copied; rotation keeps its default value, and neither
            // lastAddedCrumb nor the size limit is applied.
            Vector3 pos = trans.position;

            BreadCrumbInfo breadCrumb = default(BreadCrumbInfo);

            breadCrumb.position = pos;

            breadCrumbs.Add(breadCrumb);
        }
    }
}
