/*
 * Sends a Facebook mobile app invite built from two inspector-set strings, inviteAppUrl and
 * inviteAppPreview; the Uri constructor throws if either is not an absolute URI.
 */
using System;
using UnityEngine;
using Facebook.Unity;

public class FacebookInviteToApp : MonoBehaviour {

	public string inviteAppUrl = "https://play.google.com/store/apps/details?id=net.nullsum.freedoom";
	public string inviteAppPreview = "http://studio.example/wp-content/uploads/2017/11/541.png";

	public void OnInviteClick() {
		FB.Mobile.AppInvite(new Uri(inviteAppUrl), new Uri(inviteAppPreview), null);
	}
	
	private void OnInviteResult(IAppInviteResult result) {
		Debug.Log("Invite FB result: " + result.RawResult);
	}
}
