using System.Collections.Generic;
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public static class CullingGroupId
    {
        public static readonly int Default = "Default".ToHash(true);
        public static readonly int ParticleSystem = "ParticleSystem".ToHash(true);
    }

    [System.Serializable]
    public class CullingGroupData
    {
        //CullingGroup is not doing any magic! It has to access the information of every single BoundingSphere every time its data is queried.


        [SerializeField, Tooltip("Should we use visibility culling. Requires code to set targetCamera for the culling group. NOTE if false we need to poll for state. See - maxStatePollPerFrame")]
        private bool useVisibilityCulling = false;
        [SerializeField, Tooltip("Objects further than final distance considered to be invisible. Set to something large if this is a problem. Requires code to set a reference point.")]
        private float[] boundingDistances;

        public int CullingGroupId { get { return cullingGroupId; } }
        public string CullingGroupName { get { return cullingGroupName; } }
        private Dictionary<GameObject, CullingGroupMemberData> cullingGroupMembers;
        private CullingGroup cullingGroup;
        public CullingGroup CullingGroup { get { return cullingGroup; } }
        public bool UseVisibilityCulling { get { return useVisibilityCulling; } }
        public int GroupMemberCount { get { return this.cullingGroupMembers.Count; } }

        [SerializeField]
        private string cullingGroupName = "Default";
        private int cullingGroupId = -1;
        [SerializeField]
        private int initialBoundingSphereArraySize = 512;
        private BoundingSphere[] boundingSpheres;
        public BoundingSphere[] BoundingSpheres { get { return boundingSpheres; } }

        private Transform distanceRefPoint = null;

        private int statePollIndex = 0;

        private List<GameObject> newAddedObjectList = new List<GameObject>();

        public int DistanceBandCount { get { return boundingDistances.Length; } }

        public void Initialise()
        {
            cullingGroupId = StringExtensions.ToHash(cullingGroupName, true);
            cullingGroup = new CullingGroup();
            boundingSpheres = new BoundingSphere[initialBoundingSphereArraySize];
            cullingGroupMembers = new Dictionary<GameObject, CullingGroupMemberData>();
            cullingGroup.SetBoundingSpheres(boundingSpheres);
            cullingGroup.SetBoundingSphereCount(0);
            cullingGroup.onStateChanged = StateChanged;

            if (boundingDistances != null && boundingDistances.Length > 0)
            {
                cullingGroup.SetBoundingDistances(boundingDistances);
            }
        }

        public void Finalise()
        {
            SetDistanceReferencePoint(null);
            if (cullingGroup != null)
            {
                cullingGroup.onStateChanged = null;
                cullingGroup.Dispose();
                cullingGroup = null;
            }
            cullingGroupMembers.Clear();
        }

        public void Clear()
        {
            cullingGroupMembers.Clear();
            cullingGroup.SetBoundingSphereCount(0);
            cullingGroup.targetCamera = null;
            cullingGroup.SetDistanceReferencePoint(null);
        }

        public void SetDistanceReferencePoint(Transform tfm)
        {
            if (cullingGroup != null)
            {
                cullingGroup.SetDistanceReferencePoint(tfm);
                distanceRefPoint = tfm;
            }
        }

        public void SetVisibilityReferencePoint(Camera camera)
        {
            if (cullingGroup != null)
            {
                cullingGroup.targetCamera = camera;
            }
        }

        public void AddToCullingGroup(GameObject go, Vector3 boundingSpherePos, float boundingSphereRadius)
        {
            CullingGroupMemberData cgdata;

            // If we are already a member of the CullingGroup, which could happen if we were just enabled - we should check this before as we rely on the cgdata.segment
            // which may be uninitialised if we are already a member
            if (!cullingGroupMembers.TryGetValue(go, out cgdata))
            {
                if (cullingGroupMembers.Count >= boundingSpheres.Length)
                {
                    return;
                }

                ICullingGroupMember cullingGroupMember = go.GetComponent<ICullingGroupMember>();
                if (cullingGroupMember == null)
                {
                    return;
                }

                cgdata = new CullingGroupMemberData
                {
                    go = go,
                    cullingGroupMember = cullingGroupMember,
                    boundingSphereIndex = cullingGroupMembers.Count, // index is 0 based, so we can assign before we increment the count
                    timestampAdded = Time.time
                };
                cullingGroupMembers[go] = cgdata;

                cullingGroup.SetBoundingSphereCount(cullingGroupMembers.Count);

                //newly added, will update state before clearing this list
                //this is so that if cached objects are added but not in use
                //they are hidden from the start
                newAddedObjectList.Add(go);
            }

            BoundingSphere bs = boundingSpheres[cgdata.boundingSphereIndex];
            bs.position = boundingSpherePos;
            bs.radius = boundingSphereRadius;
            boundingSpheres[cgdata.boundingSphereIndex] = bs;
        }

        public void RemoveFromCullingGroup(GameObject go)
        {
            // If not our member there is nothing to un-register. This call can happen from OnDisable which it's not safe to
            // assume that the CullingGroup is registered as it could have already been removed via OnDestroy which is called before OnDisable
            // (see MonoBehavior Event Order documentation)
            CullingGroupMemberData cgdata;
            if (cullingGroupMembers.TryGetValue(go, out cgdata))
            {
                int cullingGroupMemberCount = GroupMemberCount;
                if (cgdata.boundingSphereIndex < cullingGroupMemberCount - 1)
                {
                    // Swap with last entry
                    int lastEntry = cullingGroupMemberCount - 1;
                    int indexToUse = cgdata.boundingSphereIndex;
                    boundingSpheres[indexToUse] = boundingSpheres[lastEntry];

                    // find the gameobject that is using that bounding sphere as get the current bounding sphere index on its CGD
                    CullingGroupMemberData lastcgdata = new CullingGroupMemberData();
                    GameObject lastgo = GetCullingGroupMemberObjectByIndex(lastEntry,ref lastcgdata);
                    lastcgdata.boundingSphereIndex = indexToUse;
                    cullingGroupMembers[lastgo] = lastcgdata;
                }

                cullingGroupMembers.Remove(go);
                cullingGroup.SetBoundingSphereCount(cullingGroupMembers.Count);
            }
        }

        public GameObject GetCullingGroupMemberObjectByIndex(int boundingSphereIndex, ref CullingGroupMemberData memberData)
        {
            int cullingGroupMemberCount = cullingGroupMembers.Count;
            foreach (CullingGroupMemberData cgmd in cullingGroupMembers.Values)
            {
                if (cgmd.boundingSphereIndex == boundingSphereIndex)
                {
                    memberData = cgmd;
                    return cgmd.go;
                }
            }

            return null;
        }

        public void Update()
        {
            if(newAddedObjectList.Count == 0)
            {
                return;
            }

            float timestampNow = Time.time;
            int numberOfDistanceBands = DistanceBandCount;
            int cullingGroupMemberCount = cullingGroupMembers.Count;

            CullingGroupMemberData cgdata;
            for (int addedObjIndex = newAddedObjectList.Count - 1; addedObjIndex >= 0; addedObjIndex--)
            {
                if (cullingGroupMembers.TryGetValue(newAddedObjectList[addedObjIndex], out cgdata))
                {
                    //skip if just added this frame
                    if (cgdata.timestampAdded >= timestampNow)
                    {
                        continue;
                    }

                    int currentDistanceBand = cullingGroup.GetDistance(cgdata.boundingSphereIndex);

                    bool isVisible = useVisibilityCulling ? cullingGroup.IsVisible(cgdata.boundingSphereIndex) : true;

                    //stop all non-visible objects animating
                    //NOTE this means all objects that WERE visible will continue to animate until they become invisible
                    if (!useVisibilityCulling || !isVisible)
                    {
                        cgdata.cullingGroupMember.SetState(this, currentDistanceBand, -1, isVisible, true);
                    }
                }

                //don't track
                newAddedObjectList.RemoveAt(addedObjIndex);
            }
        }

        protected void StateChanged(CullingGroupEvent evt)
        {
            CullingGroupMemberData cgdata = new CullingGroupMemberData();
            if (GetCullingGroupMemberObjectByIndex(evt.index, ref cgdata) != null)
            {
                cgdata.cullingGroupMember.SetState(this, evt.currentDistance, evt.previousDistance, evt.isVisible, evt.wasVisible);
            }
        }

        public struct CullingGroupMemberData
        {
            public GameObject go;
            public ICullingGroupMember cullingGroupMember;
            public int boundingSphereIndex;
            public float timestampAdded;
        }
    }
}
