/*
 * Show puts the message into its Text and activates the overlay.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationOverlay : MonoBehaviour
{
    public Text text;

    public void Show(string text)
    {
        this.text.text = text;
        gameObject.SetActive(true);
    }
}
