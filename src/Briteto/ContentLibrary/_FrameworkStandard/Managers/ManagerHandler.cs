using System.Collections;
using System.Collections.Generic;
using Briteto.ContentLibrary.Audio;
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public class ManagerHandler : BritetoBehaviour
    {
        [Header("Managers")]
        [SerializeField]
        private List<GameObject> managerPrefabs = new List<GameObject>();

        private GameObject managerParent;
        private bool isManagersParent = true;
        private List<GameObject> spawnedManagers;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        // Update is called once per frame
        public override void UpdateScript()
        {
            if (enabled)
            {
                if (gameObject.activeInHierarchy)
                {
                }
            }
        }

        public IEnumerator SpawnManagers()
        {
            //spawn managers
            SpawnManagersInstant();

            yield return null;
        }

        public void InitialiseManagers()
        {
            //tell the BritetoAudioManager the number of sources in its object pool
            BritetoAudioManager.Instance.Initialise(32);

            //Handle audio
            BritetoAudioManager.Instance.LoadAudioMixer("Master");
        }

        private void SpawnManagersInstant()
        {
            //set manager parent to handle or child transform "Managers"
            managerParent = gameObject;
            if (isManagersParent)
            {
                Transform managerParentTransform = transform.FindChildTransformByName("Managers");
                if (managerParentTransform)
                {
                    GameObject managersParentGO = managerParentTransform.gameObject;
                    managerParent = managersParentGO.gameObject;
                }
                else
                {
                    //no "Managers" found as child, create a "Managers" parent object
                    //this is to avoid adding objects to the scene root
                    GameObject managersParentGO = new GameObject("Managers");
                    managerParent = managersParentGO;
                    managerParent.transform.parent = transform;
                }
            }

            //spawn manager GameObjects
            spawnedManagers = SpawnManagersFromPrefabs(managerPrefabs);
            managerPrefabs.Clear();
        }

        private List<GameObject> SpawnManagersFromPrefabs(List<GameObject> myPrefabs)
        {
            //spawn any managers from prefabs
            List<GameObject> spawnedManagers = new List<GameObject>();
            for (int i = 0; i < myPrefabs.Count; i++)
            {
                GameObject managerPrefab = myPrefabs[i];
                if (managerPrefab)
                {
                    //instantiate the gameobject
                    GameObject spawnedManager = UtilityGameObject.Instantiate(managerPrefab, managerParent.transform);
                    spawnedManager.name = managerPrefab.name;

                    //add to return List
                    spawnedManagers.Add(spawnedManager);
                }
                else
                {
                    Debug.LogWarning("Null Manager at: " + i);
                }
            }
            return spawnedManagers;
        }

        public List<GameObject> GetSpawnedManagers()
        {
            return spawnedManagers;
        }
    }
}
