using UnityEngine;
/// <summary>
/// Base class for defining Toykind-specific Behaviours
/// Inherits from MonoBehaviour so that it can be attached to a toy behaviour
/// Can be used in conjunction with the ToySpawnManager to perform automated 
/// toy-specific behaviours
/// ToydIds of the toy behaviour class should be added to the appropriate collection
/// type on the ToySpawnManager object
/// 
/// </summary>
public abstract class NFCToyBase : MonoBehaviour
{
    /// <summary>
    /// If the toy is re-scanned this callback method will be invoked on the specific toy class
    /// </summary>
    public abstract void OnToyScanned();
}
