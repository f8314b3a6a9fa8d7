using UnityEngine;

/// <summary>
/// Marks the transform where a scene group starts.
/// </summary>
public class SplitGroupTemp : MonoBehaviour
{
    public string groupName;
}
