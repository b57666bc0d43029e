using System.Collections.Generic;

namespace Briteto
{
    public delegate void UpdateContractAssignmentsDelegate(ContractTypeData contractTypeData);
    /// <summary>Scores a user for a contract, higher is better; BritetoContractManager's UnselectableScore (-1) leaves the pair out.</summary>
    public delegate float EvaluateContractAssignmentDelegate(BritetoBehaviour user, Contract contract);
    public delegate void OnUserAddedToContractDelegate(BritetoBehaviour user, Contract contract);
    public delegate void OnUserDeletedFromContractDelegate(BritetoBehaviour user, Contract contract);

    /// <summary>
    /// A kind of contract, e.g. a place to attack or to guard; a key for its ContractTypeData.
    /// </summary>
    public class ContractType
    {
        public string TypeString { get; private set; }

        public ContractType(string typeString)
        {
            TypeString = typeString;
        }
    }

    public struct ContractId
    {
        public int Id { get; private set; }

        public ContractId(int id)
        {
            Id = id;
        }
    }

    /// <summary>
    /// Work an owner offers, taken on by the users assigned to it.
    /// </summary>
    public class Contract
    {
        private List<BritetoBehaviour> users = new List<BritetoBehaviour>();

        public ContractId Id { get; private set; }
        public ContractType ContractType { get; private set; }
        public BritetoBehaviour Owner { get; private set; }
        public int UserCount { get { return users.Count; } }

        public Contract(ContractId id, ContractType contractType, BritetoBehaviour owner)
        {
            Id = id;
            ContractType = contractType;
            Owner = owner;
        }

        public BritetoBehaviour GetUser(int index)
        {
            return users[index];
        }

        public bool IsUser(BritetoBehaviour user)
        {
            return users.Contains(user);
        }

        public void AddUser(BritetoBehaviour user)
        {
            if (!users.Contains(user))
            {
                users.Add(user);
            }
        }

        public void RemoveUser(BritetoBehaviour user)
        {
            users.Remove(user);
        }
    }
}
