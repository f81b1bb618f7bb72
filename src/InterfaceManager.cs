using UnityEngine;

/// <summary>
/// Shows one UI layer at a time. The scene gives it the layer objects; a layer's id is its index.
/// </summary>
public class InterfaceManager : MonoBehaviour
{
    public GameObject[] layers;
    public int currentLayer = -1;

    public void EnableLayer(int id)
    {
        for (int i = 0; i < layers.Length; i++)
        {
            if (i != id) layers[i].SetActive(false);
        }
        layers[id].SetActive(true);
        currentLayer = id;
    }
}
