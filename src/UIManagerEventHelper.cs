using UnityEngine;

/// <summary>
/// Opens one layer; buttons and pages hold one for each layer they lead to.
/// </summary>
public class UIManagerEventHelper : MonoBehaviour
{
    public int layerToEnableId;

    public void EnableLayer()
    {
        UBuild.ServiceLocator.GetInstance().interfaceManager.EnableLayer(layerToEnableId);
    }
}
