using UnityEngine;

/// <summary>
/// Base node behaviour for a rail.
/// </summary>
[System.Serializable]
[ExecuteInEditMode]
public class RailNode : MonoBehaviour
{
    private Transform cachedTransform;
    private float distanceToPoint;

    /// <summary>
    /// Calculates a distance from this Node's position to a given point. 
    /// This returns the distance, for convenience.
    /// The result can subsequently be gotten with GetDistanceToPoint(). 
    /// This allows the value to be calculated once, while used many times in a sorting algorithm.
    /// </summary>
    public float CalculateDistanceToPoint(Vector3 point)
    {
        distanceToPoint = Vector3.Distance(cachedTransform.position, point);
        return distanceToPoint;
    }

    /// <summary>
    /// Gets the distance to a point
    /// </summary>
    public float GetDistanceToPoint()
    {
        return distanceToPoint;
    }

    protected void Awake()
    {
        cachedTransform = gameObject.GetComponent<Transform>();
    }

    public Vector3 GetNodePosition()
    {
        return cachedTransform.position;
    }

    public Transform GetNodeTransform()
    {
        return cachedTransform;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(cachedTransform.position, 0.25f);
    }
}
