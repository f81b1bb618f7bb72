/*
 * Shares a link to Facebook, and after a share that was not cancelled asks the server to grant the
 * user's share bonus if the user does not have it yet.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using System;
using BestHTTP;
using Assets.Brareto.Scripts.DataTypes;

public class FacebookShare : MonoBehaviour {

	public string shareUrl = "http://studio.example/";
	public string photoUrl = "http://studio.example/wp-content/uploads/2017/11/541.png";

	private bool isCanTakeTS;
	private User user;
	private ServerRequestManager serverRequestManager;

	public void Initialize() {
		user = UBuild.ServiceLocator.GetInstance().user;
		serverRequestManager = UBuild.ServiceLocator.GetInstance().serverRequestManager;
		isCanTakeTS = true;
    }

	public void OnShareClick() {
		FB.ShareLink(new Uri(shareUrl), "Крутая игра жи", "Реально крутая игра для тех кто в теме", new Uri(photoUrl), OnShareComplete);
	}

	private void OnShareComplete(IShareResult result) {
		Debug.Log("Sharing FB Result: " + result.RawResult);
		if (isCanTakeTS == false) {
			return;
		}
		// The request is made only for an uncancelled share while the local has_bonus is false;
		// the callback then sets has_bonus, so later shares skip the request.
		if(result.Cancelled == false && user.userInfo.has_bonus == false) {
			serverRequestManager.SetBonus(delegate (HTTPRequest request, HTTPResponse response) {
				user.userInfo.has_bonus = true;
			}, user.uid);
		}
	}

	public void ShareStatistic() {
		int score = 10000;
		Dictionary<string, string> info = new Dictionary<string, string>() { { "score", score.ToString() } };
		info.Add("Процент побед", "42");
		info.Add("Процент проигрышей", "34");
		// Posts the score dictionary to the Graph API /me/scores path and only logs the result.
		FB.API("/me/scores", HttpMethod.POST, (delegate (IGraphResult result) {
			Debug.Log("Share stat result: " + result.RawResult);
		}), info);
	}
}
