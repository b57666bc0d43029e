/*
 * Keeps a registry of contracts and assigns user behaviours to them. An owner behaviour creates
 * each contract under a contract type, and that type must first be registered with
 * AddContractType. Contracts are indexed four ways: by type data, by id, by owner and by assigned
 * user. The Add and Delete methods keep these four indexes in step. Every delayed update ticks
 * each type's data. UpdateContractAssignmentsBestFirst scores every user/contract pair of a type,
 * sorts the pairs best first, and greedily keeps pairs within the per-contract and per-user caps.
 * It then removes current assignments that were not kept and adds the new ones, firing the type's
 * add and delete delegates. The scratch lists for a pass come from two pools that are reset at the
 * start of each pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Briteto
{
    public class BritetoContractManager : Singleton<BritetoContractManager>
    {
        public struct ContractScore
        {
            public Contract contract;
            public BritetoBehaviour user;
            public float score;
        }

        /// <summary>
        /// A pair scoring exactly this value is dropped. The comparison is exact equality, so any
        /// other negative score is still kept and sorted.
        /// </summary>
        protected const float UnselectableScore = -1;

        private Dictionary<ContractType, ContractTypeData> contractDataByType = new Dictionary<ContractType, ContractTypeData>();
        private Dictionary<ContractId, Contract> contractsById = new Dictionary<ContractId, Contract>();
        /// <summary>
        /// Maps each owner to the contracts it created. Its entries are created on first use and
        /// stay even after their lists empty.
        /// </summary>
        private Dictionary<BritetoBehaviour, List<Contract>> contractsByOwner = new Dictionary<BritetoBehaviour, List<Contract>>();
        /// <summary>
        /// Maps each user to the contracts it is currently assigned to. Only AddUserToContract adds
        /// entries, and the delete paths remove contracts from these lists.
        /// </summary>
        private Dictionary<BritetoBehaviour, List<Contract>> contractsByUser = new Dictionary<BritetoBehaviour, List<Contract>>();

        [SerializeField, Tooltip("For contract assignment evaluation")]
        private int contractScoreListPoolSize = 128;
        [SerializeField, Tooltip("For contract assignment evaluation")]
        private int contractUserListPoolSize = 16;
        [SerializeField, Tooltip("For contract assignment evaluation")]
        private int contractListPoolSize = 16;

        /// <summary>
        /// Next id to hand out. After passing int.MaxValue it wraps negative and is reset to 0.
        /// </summary>
        private int contractIdCounter;

        public const int InvalidId = -1;

        /// <summary>
        /// Reused by every assignment pass, so only one pass can run at a time. Its initial
        /// capacity comes from contractScoreListPoolSize.
        /// </summary>
        protected List<ContractScore> contractScores;
        /// <summary>
        /// Tentative results of one pass, kept in two views: users per contract, and contracts per
        /// user below. Both are cleared at the start of each pass, and their lists are borrowed
        /// from the pools.
        /// </summary>
        protected Dictionary<Contract, List<BritetoBehaviour>> pendingContractUserDict = new Dictionary<Contract, List<BritetoBehaviour>>();
        protected Dictionary<BritetoBehaviour, List<Contract>> pendingUserContractDict = new Dictionary<BritetoBehaviour, List<Contract>>();

        protected ObjectPool<List<BritetoBehaviour>> contractUserListPool;
        protected ObjectPool<List<Contract>> contractListPool;

        protected override void Awake()
        {
            // The pools are sized from the serialized fields, which Unity has already applied by
            // the time Awake runs.
            contractScores = new List<ContractScore>(contractScoreListPoolSize);

            contractUserListPool = new ObjectPool<List<BritetoBehaviour>>(contractUserListPoolSize);
            contractListPool = new ObjectPool<List<Contract>>(contractListPoolSize);

            base.Awake();
        }

        protected override void OnEnable()
        {
            // While enabled, UpdateScript runs on the manager's delayed-update tick and forwards
            // the frame delta to every contract type's data.
            BritetoBehaviourManager.AddUpdate(this, BritetoBehaviourUpdateTypes.DelayedUpdate);
        }

        protected override void OnDisable()
        {
            BritetoBehaviourManager.RemoveUpdate(this);
        }

        public override void UpdateScript()
        {
            var dictEnumerator = contractDataByType.GetEnumerator();
            while (dictEnumerator.MoveNext())
            {
                dictEnumerator.Current.Value.Update(Time.deltaTime);
            }
        }

        public void AddContractType(ContractType contractType, int maxUsersPerContract, int maxContractAssignmentsPerUser, UpdateContractAssignmentsDelegate onUpdateContractAssignmentsDelegate, EvaluateContractAssignmentDelegate evaluateContractAssignmentDelegate, OnUserAddedToContractDelegate onUserAddedDelegate, OnUserDeletedFromContractDelegate onUserDeletedDelegate, float newUpdateDelayTime = 0)
        {
            // Registering a type twice logs an error and keeps the first registration.
            if (contractDataByType.ContainsKey(contractType))
            {
                Debug.LogErrorFormat("ContractManager : trying to add contract of type that already exists : {0}", contractType.TypeString);
                return;
            }

            ContractTypeData data = new ContractTypeData(contractType, maxUsersPerContract, maxContractAssignmentsPerUser, onUpdateContractAssignmentsDelegate, evaluateContractAssignmentDelegate, onUserAddedDelegate, onUserDeletedDelegate, newUpdateDelayTime);

            contractDataByType[contractType] = data;
        }

        public ContractId AddContract(BritetoBehaviour owner, ContractType contractType)
        {
            // The id is drawn before the type check, so a rejected call still advances the
            // counter.
            Contract newContract = new Contract(GetNewContractId(), contractType, owner);

            if (!contractDataByType.ContainsKey(contractType))
            {
                Debug.LogErrorFormat("ContractManager : trying to add contract of type that doesn't exist : {0}", contractType.TypeString);
                // The caller gets InvalidId (-1), and nothing is stored in any index.
                return new ContractId(InvalidId);
            }

            contractDataByType[contractType].AddContract(newContract);

            contractsById[newContract.Id] = newContract;

            if (!contractsByOwner.ContainsKey(owner))
            {
                contractsByOwner[owner] = new List<Contract>();
            }

            contractsByOwner[owner].Add(newContract);

            return newContract.Id;
        }

        public Contract GetContractById(ContractId id)
        {
            Contract c = null;
            contractsById.TryGetValue(id, out c);
            return c;
        }

        /// <summary>
        /// First removes every user, which fires the delete callback for each one. It then drops
        /// the contract from its type data, the id index and its owner's list. The owner's key
        /// stays in contractsByOwner.
        /// </summary>
        public void DeleteContract(Contract contract)
        {
            // remove all users
            for (int i = contract.UserCount - 1; i >= 0; i--)
            {
                BritetoBehaviour user = contract.GetUser(i);
                DeleteUserFromContract(user, contract);
            }

            if (contractDataByType.ContainsKey(contract.ContractType))
            {
                contractDataByType[contract.ContractType].RemoveContract(contract);
            }

            contractsById.Remove(contract.Id);

            if (contractsByOwner.ContainsKey(contract.Owner))
            {
                contractsByOwner[contract.Owner].Remove(contract);
            }
        }

        public void DeleteAllOwnerContractsOfType(BritetoBehaviour owner, ContractType contractType)
        {
            List<Contract> ownerContracts = null;
            contractsByOwner.TryGetValue(owner, out ownerContracts);

            if (ownerContracts == null)
            {
                return;
            }

            // Walks backwards because DeleteContract removes entries from this same list, the one
            // stored in contractsByOwner.
            for (int i = ownerContracts.Count - 1; i >= 0; i--)
            {
                if (ownerContracts[i].ContractType == contractType)
                {
                    DeleteContract(ownerContracts[i]);
                }
            }
        }

        public void DeleteAllOwnerContracts(BritetoBehaviour owner)
        {
            List<Contract> ownerContracts = null;
            contractsByOwner.TryGetValue(owner, out ownerContracts);

            if (ownerContracts == null)
            {
                return;
            }

            for (int i = ownerContracts.Count - 1; i >= 0; i--)
            {
                DeleteContract(ownerContracts[i]);
            }
        }

        public void AddUserToContractType(BritetoBehaviour user, ContractType contractType)
        {
            // Uses the indexer directly, so an unregistered type throws KeyNotFoundException. The
            // delete methods instead log and return.
            contractDataByType[contractType].AddUser(user);
        }

        public bool IsUserAddedToContractType(BritetoBehaviour user, ContractType contractType)
        {
            return contractDataByType[contractType].ContainsUser(user);
        }

        public void DeleteUserFromContractType(BritetoBehaviour user, ContractType contractType)
        {
            ContractTypeData typeData = GetContractTypeData(contractType);
            if (typeData == null) return;

            // Takes the user out of the type's candidate set, then out of each contract of that
            // type it is assigned to.
            typeData.RemoveUser(user);

            List<Contract> userContracts = GetUserContracts(user);
            if (userContracts != null)
            {
                // Walks backwards because DeleteUserFromContract removes the contract from this
                // same list in contractsByUser.
                for (int i = userContracts.Count - 1; i >= 0; i--)
                {
                    Contract userContract = userContracts[i];
                    if (userContract.ContractType == contractType)
                    {
                        DeleteUserFromContract(user, userContract);
                    }
                }
            }
        }

        public void DeleteUserFromAllContractTypes(BritetoBehaviour user)
        {
            var dictEnumerator = contractDataByType.GetEnumerator();

            // process all contract types and remove user
            while (dictEnumerator.MoveNext())
            {
                // DeleteUserFromContractType does not add or remove types, so this enumeration
                // stays valid.
                DeleteUserFromContractType(user, dictEnumerator.Current.Key);
            }
        }

        /// <summary>
        /// Unlike DeleteUserFromContractType, this leaves the user in the type's candidate set, so
        /// a later assignment pass can assign it again.
        /// </summary>
        public void DeleteUserFromContractsOfType(BritetoBehaviour user, ContractType contractType)
        {
            List<Contract> userContracts = GetUserContracts(user);

            if (userContracts != null)
            {
                for (int i = userContracts.Count - 1; i >= 0; i--)
                {
                    Contract userContract = userContracts[i];
                    if (userContract.ContractType == contractType)
                    {
                        DeleteUserFromContract(user, userContract);
                    }
                }
            }
        }

        public void DeleteUserFromContract(BritetoBehaviour user, Contract contract)
        {
            ContractTypeData typeData = GetContractTypeData(contract.ContractType);

            if (typeData == null)
            {
                return;
            }

            // The user-side list is updated before the IsUser check, so a stale entry on the user
            // side is cleared even when the contract no longer lists that user.
            if (contractsByUser.ContainsKey(user))
            {
                contractsByUser[user].Remove(contract);
            }

            if (!contract.IsUser(user))
            {
                Debug.LogWarningFormat("ContractManager : Trying to remove user who is not assigned to contract {0} : {1}", contract.ContractType.TypeString, user);
                return;
            }

            contract.RemoveUser(user);

            // The callback runs only after both the user's list and the contract have dropped the
            // pair.
            if (typeData.OnUserDeletedFromContract != null)
            {
                typeData.OnUserDeletedFromContract(user, contract);
            }
        }

        /// <summary>
        /// Returns the manager's own list rather than a copy, or null if the owner never created a
        /// contract.
        /// </summary>
        public List<Contract> GetOwnerContracts(BritetoBehaviour owner)
        {
            List<Contract> contracts = null;
            contractsByOwner.TryGetValue(owner, out contracts);
            return contracts;
        }

        /// <summary>
        /// Returns the first contract of that type in creation order, or null.
        /// </summary>
        public Contract GetOwnerContract(BritetoBehaviour owner, ContractType contractType)
        {
            List<Contract> contracts = null;
            contractsByOwner.TryGetValue(owner, out contracts);

            if (contracts != null)
            {
                for (int i = 0; i < contracts.Count; i++)
                {
                    if (contracts[i].ContractType == contractType)
                    {
                        return contracts[i];
                    }
                }
            }

            return null;
        }

        public List<Contract> GetUserContracts(BritetoBehaviour user)
        {
            List<Contract> contracts = null;
            contractsByUser.TryGetValue(user, out contracts);
            return contracts;
        }

        public Contract GetUserContract(BritetoBehaviour user, ContractType contractType)
        {
            List<Contract> contracts = null;
            contractsByUser.TryGetValue(user, out contracts);

            if (contracts != null)
            {
                for (int i = 0; i < contracts.Count; i++)
                {
                    if (contracts[i].ContractType == contractType)
                    {
                        return contracts[i];
                    }
                }
            }

            return null;
        }

        public bool IsUserAssignedToContract(BritetoBehaviour user, Contract contract)
        {
            List<Contract> userContracts = GetUserContracts(user);

            if (userContracts != null && userContracts.Contains(contract))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does not check for duplicates or caps. The assignment pass calls it only for pairs that
        /// passed the caps and where contract.IsUser was false.
        /// </summary>
        protected void AddUserToContract(BritetoBehaviour user, Contract contract)
        {
            if (!contractsByUser.ContainsKey(user))
            {
                contractsByUser[user] = new List<Contract>();
            }

            contractsByUser[user].Add(contract);
            contract.AddUser(user);

            ContractTypeData typeData = GetContractTypeData(contract.ContractType);

            if (typeData != null && typeData.OnUserAddedToContract != null)
            {
                typeData.OnUserAddedToContract(user, contract);
            }
        }

        protected List<Contract> GetContractList(ContractType contractType)
        {
            // An unregistered type logs an error in GetContractTypeData and then throws
            // NullReferenceException here.
            return GetContractTypeData(contractType).GetContractList();
        }

        ContractTypeData GetContractTypeData(ContractType contractType)
        {
            ContractTypeData typeData = null;
            contractDataByType.TryGetValue(contractType, out typeData);

            // Every miss logs an error, including misses on the delete paths.
            if (typeData == null)
            {
                Debug.LogErrorFormat("ContractManager : trying to access contract type data of type that doesn't exist : {0}", contractType.TypeString);
            }

            return typeData;
        }

        protected ContractId GetNewContractId()
        {
            // The counter wraps to int.MinValue after int.MaxValue, because C# arithmetic is
            // unchecked by default. The id sequence then restarts at 0.
            if (contractIdCounter < 0) // account for overflow
            {
                contractIdCounter = 0;
            }

            return new ContractId(contractIdCounter++);
        }

        /// <summary>
        /// Example with one user per contract and one contract per user: scores A-X 5, B-X 4, B-Y
        /// 3, A-Y 2. After sorting, A-X is kept, B-X is skipped because X is full, B-Y is kept, and
        /// A-Y is skipped because A is full. The result is A on X and B on Y.
        /// </summary>
        public void UpdateContractAssignmentsBestFirst(ContractTypeData contractTypeData)
        {
            List < BritetoBehaviour > contractUsers = contractTypeData.GetUserList();

            // With no candidate users the pass returns before the removal step, so existing
            // assignments stay as they are.
            if (contractUsers.Count == 0)
            {
                return;
            }

            List<Contract> contracts = contractTypeData.GetContractList();

            contractScores.Clear();

            for (int i = 0; i < contractUsers.Count; i++)
            {
                for (int j = 0; j < contracts.Count; j++)
                {
                    BritetoBehaviour user = contractUsers[i];
                    Contract contract = contracts[j];
                    
                    // The evaluate delegate runs once for every user/contract pair, so the cost
                    // grows with users times contracts.
                    float score = contractTypeData.EvaluteContractAssignment(user, contract);
                    if (score != UnselectableScore)
                    {
                        ContractScore cs;
                        cs.user = user;
                        cs.contract = contract;
                        cs.score = score;
                        contractScores.Add(cs);
                    }
                }
            }

            if (contractScores.Count > 1)
            {
                // The comparer puts the highest score first. List.Sort is not stable, so pairs
                // with equal scores may come out in any order.
                contractScores.Sort((ContractScore x, ContractScore y) => { return y.score.CompareTo(x.score); });
            }

            pendingContractUserDict.Clear();
            pendingUserContractDict.Clear();

            // Rewinds both pools and empties every list, so the lists filled by the previous pass
            // are reused.
            contractUserListPool.Reset();
            contractListPool.Reset();

            int maxUsersPerContract = contractTypeData.MaxUsersPerContract;
            int maxContractAssignmentsPerUser = contractTypeData.MaxContractAssignmentsPerUser;

            for (int i = 0; i < contractScores.Count; i++)
            {
                ContractScore s = contractScores[i];
                Contract contract = s.contract;

                // pending contract assignment
                if (!pendingContractUserDict.ContainsKey(contract))
                {
                    // A contract gets a pending list as soon as it appears in any scored pair,
                    // even if it ends up with no users.
                    pendingContractUserDict[contract] = contractUserListPool.Allocate();
                }

                // A pair rejected by either cap is simply skipped. A user turned away from a full
                // contract can still take a lower-scored contract.
                if (pendingContractUserDict[contract].Count < maxUsersPerContract)
                {
                    BritetoBehaviour user = s.user;

                    // pending user assignment
                    if (!pendingUserContractDict.ContainsKey(user))
                    {
                        pendingUserContractDict[user] = contractListPool.Allocate();
                    }

                    if (pendingUserContractDict[user].Count < maxContractAssignmentsPerUser)
                    {
                        pendingContractUserDict[contract].Add(user);
                        pendingUserContractDict[user].Add(contract);
                    }
                }
            }

            // remove overlimit assignments
            for (int c = 0; c < contracts.Count; c++)
            {
                Contract contract = contracts[c];
                // Removal pass: each current user that the pending result does not pair with this
                // contract is deleted. That includes every user of a contract that had no scored
                // pair at all.
                int assignedUsers = contract.UserCount;

                for (int u = 0; u < assignedUsers; u++)
                {
                    BritetoBehaviour user = contract.GetUser(u);

                    if (!pendingUserContractDict.ContainsKey(user) || !pendingUserContractDict[user].Contains(contract))
                    {
                        DeleteUserFromContract(user, contract);
                        assignedUsers--;
                        // Decrementing u and assignedUsers revisits the same index, because the
                        // removal shifts the later users down by one.
                        u--;
                    }
                }
            }

            // add new assignments
            var dictEnumerator = pendingContractUserDict.GetEnumerator();
            while (dictEnumerator.MoveNext())
            {
                Contract contract = dictEnumerator.Current.Key;
                List<BritetoBehaviour> assignedUsers = dictEnumerator.Current.Value;

                for (int i = 0; i < assignedUsers.Count; i++)
                {
                    BritetoBehaviour user = assignedUsers[i];

                    // Pairs that already exist are left alone, so only new assignments fire the
                    // add callback.
                    if (!contract.IsUser(user))
                    {
                        AddUserToContract(user, contract);
                    }
                }
            }
        }

        /// <summary>
        /// Pool of reusable list instances. Allocate hands them out in order, and Reset empties
        /// them all and starts handing out from the first again.
        /// </summary>
        protected class ObjectPool<T> where T : IList, new()
        {
            List<T> pool;
            int poolIndex = 0;

            public ObjectPool(int poolSize, bool isGrowable = true)
            {
                pool = new List<T>(poolSize);

                for (int i = 0; i < poolSize; i++)
                {
                    pool.Add(new T());
                }
            }

            public void Reset()
            {
                poolIndex = 0;

                for (int i = 0; i < pool.Count; i++)
                {
                    // This also empties lists that the pending dictionaries still hold, so those
                    // dictionaries must be cleared as well, as the assignment pass does.
                    pool[i].Clear();
                }
            }

            public T Allocate()
            {
                if (poolIndex >= pool.Count)
                {
                    Debug.LogWarningFormat("ObjectPool : pool exhausted, allocating new item of type {0}", typeof(T));
                    // An item added when the pool runs out is kept, so the pool grows to the peak
                    // number of lists one pass needs.
                    pool.Add(new T());
                }

                return pool[poolIndex++];
            }
        }
    }
}
