/*
 * Opens the checkout page for a payment operation in the browser.
 */
using BestHTTP;
using Assets.Brareto.Scripts.DataTypes;

using UnityEngine;
using UnityEngine.UI;

using UBuild;

public class PayU : MonoBehaviour
{
    #region Editor Fields

    [Header("PayU")]
    [SerializeField]
    private string checkoutUri = "http://shop.example/payu/checkout/";

    #endregion

    public void Checkout(Operation operation)
    {
        // The operation id is appended directly after the base address.
        Application.OpenURL(checkoutUri + operation.id);
    }
}
