/*
 * Holds the contracts on offer for one ContractType, the users who may take them, per-type limits
 * and the callbacks that assign and score them. A caller drives it by calling Update with the
 * frame time, and once enough time has built up it hands itself to the assignment callback. That
 * callback reads the live lists from GetContractList and GetUserList and scores pairs through
 * EvaluteContractAssignment. The limits and the add and delete callbacks are only stored and
 * exposed here, for that callback to use.
 */
using System.Collections.Generic;

namespace Briteto
{
    /// <summary>
    /// The contracts and candidate users of one ContractType, with its limits and callbacks.
    /// Assignments are updated every updateDelayTime seconds (every frame when 0).
    /// </summary>
    public class ContractTypeData
    {
        private List<Contract> contracts = new List<Contract>();
        private List<BritetoBehaviour> users = new List<BritetoBehaviour>();

        private UpdateContractAssignmentsDelegate onUpdateContractAssignments;
        private EvaluateContractAssignmentDelegate evaluateContractAssignment;
        private float updateDelayTime;
        /// <summary>
        /// Seconds gathered since the last assignment pass. It is reset to 0 rather than reduced,
        /// so time beyond updateDelayTime is dropped: with a delay of 0.5 and frames of 0.3, passes
        /// run at 0.6 and 1.2 seconds.
        /// </summary>
        private float updateTimer;

        public ContractType ContractType { get; private set; }
        public int MaxUsersPerContract { get; private set; }
        public int MaxContractAssignmentsPerUser { get; private set; }
        public OnUserAddedToContractDelegate OnUserAddedToContract { get; private set; }
        public OnUserDeletedFromContractDelegate OnUserDeletedFromContract { get; private set; }

        public ContractTypeData(ContractType contractType, int maxUsersPerContract, int maxContractAssignmentsPerUser, UpdateContractAssignmentsDelegate onUpdateContractAssignmentsDelegate, EvaluateContractAssignmentDelegate evaluateContractAssignmentDelegate, OnUserAddedToContractDelegate onUserAddedDelegate, OnUserDeletedFromContractDelegate onUserDeletedDelegate, float newUpdateDelayTime)
        {
            ContractType = contractType;
            MaxUsersPerContract = maxUsersPerContract;
            MaxContractAssignmentsPerUser = maxContractAssignmentsPerUser;
            onUpdateContractAssignments = onUpdateContractAssignmentsDelegate;
            evaluateContractAssignment = evaluateContractAssignmentDelegate;
            OnUserAddedToContract = onUserAddedDelegate;
            OnUserDeletedFromContract = onUserDeletedDelegate;
            updateDelayTime = newUpdateDelayTime;
        }

        public void Update(float deltaTime)
        {
            updateTimer += deltaTime;
            if (updateTimer < updateDelayTime)
            {
                return;
            }

            updateTimer = 0;
            if (onUpdateContractAssignments != null)
            {
                onUpdateContractAssignments(this);
            }
        }

        public float EvaluteContractAssignment(BritetoBehaviour user, Contract contract)
        {
            // With no scoring callback every pair scores 0, which is not UnselectableScore, so by
            // default no pair is left out.
            return evaluateContractAssignment != null ? evaluateContractAssignment(user, contract) : 0;
        }

        public void AddContract(Contract contract)
        {
            contracts.Add(contract);
        }

        public void RemoveContract(Contract contract)
        {
            // Only drops the contract from this list: its users are not cleared and
            // OnUserDeletedFromContract is not called here.
            contracts.Remove(contract);
        }

        public List<Contract> GetContractList()
        {
            // Returns the list itself, not a copy, so a caller's changes go straight into this
            // data.
            return contracts;
        }

        public void AddUser(BritetoBehaviour user)
        {
            // Duplicates are ignored, so each user appears once and RemoveUser's single removal
            // takes it out fully.
            if (!users.Contains(user))
            {
                users.Add(user);
            }
        }

        public bool ContainsUser(BritetoBehaviour user)
        {
            return users.Contains(user);
        }

        public void RemoveUser(BritetoBehaviour user)
        {
            users.Remove(user);
        }

        public List<BritetoBehaviour> GetUserList()
        {
            return users;
        }
    }
}
