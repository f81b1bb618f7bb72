/*
 * Sets up the Facebook SDK in Awake and signs the user in. FacebookLogin asks for profile, email
 * and friends read permissions. A result that carries an access token passes the token string to
 * SignWithFB, whose response goes to login.WriteUserInfo.
 */
using BestHTTP;
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FacebookLoginPage : MonoBehaviour {

	private ServerRequestManager serverRequestManager;
	private Login login;

	private void Awake() {
		serverRequestManager = UBuild.ServiceLocator.GetInstance().serverRequestManager;
		login = UBuild.ServiceLocator.GetInstance().login;
		if (!FB.IsInitialized) {
			InitDelegate InitCallback = delegate {
				if (FB.IsInitialized) {
					FB.ActivateApp();
				} else {
					Debug.LogError("Facebook couldn't initialize");
				}
			};
			// While the Facebook overlay hides the game, timeScale is set to 0, which pauses
			// time-based updates until the game is shown again.
			HideUnityDelegate OnHideUnity = delegate (bool isGameShown) {
				Time.timeScale = isGameShown ? 1 : 0;
			};
			FB.Init(InitCallback, OnHideUnity);
		} else {
			FB.ActivateApp();
		}
	}

	public void FacebookLogin() {
		var perms = new List<string>() { "public_profile", "email", "user_friends" };
		FB.LogInWithReadPermissions(perms, OnFacebookLoginFinish);
	}

	private void OnFacebookLoginFinish(ILoginResult result) {
		// A result without a token, such as after a cancelled or failed login, stops here without
		// calling the server.
		if (result.AccessToken == null) {
			Debug.Log("Facebook login finished without access token");
			return;
		}
		Debug.Log("Facebook login finished");
		serverRequestManager.SignWithFB(login.WriteUserInfo, result.AccessToken.TokenString);
	}

	private void OnBraretoLoginFinished(HTTPRequest request, HTTPResponse response) {
		Debug.Log("Fb login brareto info: " + response.DataAsText);
	}

	public void FacebookLogout() {
		FB.LogOut();
	}
}
