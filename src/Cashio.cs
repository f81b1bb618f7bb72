/*
 * Turns an amount picked on a slider into deposit, withdrawal or transfer requests sent through
 * serverRequestManager, and shows that amount with its value in the selected currency. Initialize
 * must run first. It pulls the shared services from UBuild.ServiceLocator and subscribes to
 * balance-change events, so the slider's upper bound follows the user's balance. OnLogin fetches
 * the currency list; its callback fills both the dropdown and the currencies array, which the
 * click handlers and Referesh index by currency.value. A deposit response is parsed into an
 * Operation and handed to payU.Checkout, a withdrawal response opens a confirmation layer, and a
 * transfer response shows a notification.
 */
using UnityEngine;
using BestHTTP;
using UnityEngine.UI;
using Assets.Brareto.Scripts.DataTypes;

public class Cashio : MonoBehaviour  {

	public Dropdown currency;
	public Currency[] currencies;
	public Slider slider;
	public Text bitcoinWallet;
	public Text tsValue;
	public Text valuteValue;
	public UIManagerEventHelper withdrawOkLayer;
	/// <summary>
	/// Composite format for tsValue; {0:0} prints the slider value with no decimals, so 12.6 shows
	/// as 13.
	/// </summary>
	public string format = "{0:0} <size=42>TS</size>";
	/// <summary>
	/// Receiver used by OnSendTSClick instead of the current user's uid; it is set from the
	/// inspector.
	/// </summary>
	public int tsRecivierUid;

	private User user;
	private ServerRequestManager serverRequestManager;
	private ServerEventHandler serverEventHandler;
	private PayU payU;
	private NotificationOverlay notification;

	public void Initialize() {
		user = UBuild.ServiceLocator.GetInstance().user;
		serverRequestManager = UBuild.ServiceLocator.GetInstance().serverRequestManager;
		payU = UBuild.ServiceLocator.GetInstance().payU;
		serverEventHandler = UBuild.ServiceLocator.GetInstance().serverEventHandler;
		notification = UBuild.ServiceLocator.GetInstance().notificationOverlay;
		serverEventHandler.onUserChangeBalance += UpdateMinMaxSlider;
    }

    public void OnLogin() {
        serverRequestManager.Payment_GetCurrency(CompleteGetCurrency);
        UpdateMinMaxSlider();
    }

    public void UpdateMinMaxSlider() {
        slider.minValue = 1;
        slider.maxValue = user.balance;
    }

    /// <summary>
    /// Balance events for other users are ignored; the maximum moves only when data.user_id equals
    /// user.uid.
    /// </summary>
    public void UpdateMinMaxSlider(UserChangeBalanceData data) {
        if(data.user_id == user.uid) {
            slider.minValue = 1;
            slider.maxValue = data.balance;
        }
    }

    public void OnDepositClick() {
        // The slider value is floored to an int, so 7.9 sends 7. The currency name is read from
        // currencies at the dropdown index, so the currency list must be loaded before this click.
        serverRequestManager.Payment_Create(OnPaymentCreate, user.uid, 0, Mathf.FloorToInt(slider.value), 0, bitcoinWallet.text, currencies[currency.value].currency_name);
    }

    public void OnWithdrawClick() {
        // Same request as a deposit, except both numeric codes that OnDepositClick passes as 0 are
        // 1 here.
        serverRequestManager.Payment_Create(OnWithdrawCreate, user.uid, 1, Mathf.FloorToInt(slider.value), 1, bitcoinWallet.text, currencies[currency.value].currency_name);
    }

    public void OnSendTSClick() {
        // Addressed to tsRecivierUid with empty wallet and currency strings and -1 in the fourth
        // position, so it does not depend on the currency list.
        serverRequestManager.Payment_Create(OnSendTsCreate, tsRecivierUid, 2, Mathf.FloorToInt(slider.value), -1, "", "");
    }

    public void OnSendTsCreate(HTTPRequest request, HTTPResponse response) {
        Debug.Log("Send ts result " + response.DataAsText);
        notification.Show("TS доставлено");
    }

    public void OnWithdrawCreate(HTTPRequest request, HTTPResponse response)
    {
        withdrawOkLayer.EnableLayer();
    }

    public void OnPaymentCreate(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("Payment info: " + response.DataAsText);
        // The result field of the parsed OperationJSON is passed to payU.Checkout to continue the
        // deposit.
        Operation op = JsonUtility.FromJson<OperationJSON>(response.DataAsText).result;
        payU.Checkout(op);
    }

    public void CompleteGetCurrency(HTTPRequest request, HTTPResponse response) {
        Debug.Log("Currency: " + response.DataAsText);
        Currency[] result = JsonUtility.FromJson<CurrencyJSON>(response.DataAsText).result;
        // The array is replaced as a whole; RefreshCurrencies then rebuilds the dropdown and
        // resets the selection to 0 before Referesh reads it.
        currencies = result;
        RefreshCurrencies();
        Referesh();
    }

    public void OnSliderValueChanged() {
        // Keeps Referesh from indexing an unloaded or empty currencies array when the slider moves
        // before CompleteGetCurrency has run.
        if(currencies == null || currencies.Length < 1) {
            Debug.LogWarning("Currency error");
            return;
        }
        Referesh();
    }

    private void Referesh() {
        tsValue.text = string.Format(format, slider.value);
        if(currency != null && currencies != null && valuteValue != null) {
            // Converted value is the slider value times the selected currency's setting_value; for
            // example, 10 with a setting_value of 0.5 gives 5.
            valuteValue.text = System.Convert.ToString(slider.value * currencies[currency.value].setting_value);
        }
    }

    private void RefreshCurrencies() {
        currency.ClearOptions();
        for (int i = 0; i < currencies.Length; i++) {
            currency.options.Add(new Dropdown.OptionData(currencies[i].currency_name));
        }
        // Resetting the index to 0 keeps currency.value inside the new list even if the list got
        // shorter.
        currency.value = 0;
        currency.RefreshShownValue();
    }
}
