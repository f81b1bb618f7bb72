/*
 * On Start, posts a room search for uid 1 with credentials attached. The reply is parsed into
 * data, and the raw text, the JSON shape of an empty RoomInfoArrayJSON, and any server error
 * message are logged.
 */
using System;
using BestHTTP;
using BestHTTP.Authentication;
using UnityEngine;

using Assets.Brareto.Scripts.DataTypes;

public class TestGetRooms : MonoBehaviour {

    public string baseUrl = "http://203.0.113.10:8485";
    private HTTPRequest getRoomsRequest;
    public RoomInfoArrayJSON data;

    private void Start() {
        FindAndInitAwailableRooms();
    }

    public void FindAndInitAwailableRooms() {
        getRoomsRequest = new HTTPRequest(new Uri(baseUrl + "/fight/find-rooms/1"), 
        HTTPMethods.Post, InstantiateRoomArray);
        getRoomsRequest.AddField("uid", 1.ToString());
        getRoomsRequest.Credentials = new Credentials("LOGIN_PLACEHOLDER", "PASSWORD_PLACEHOLDER");
        getRoomsRequest.Send();
    }

    public void InstantiateRoomArray(HTTPRequest request, HTTPResponse response) {
        // A null response means the request failed without a reply, so data keeps its previous
        // value.
        if (response == null) return;
        data = JsonUtility.FromJson<RoomInfoArrayJSON>(response.DataAsText);
        Debug.Log(response.DataAsText);
        Debug.Log(JsonUtility.ToJson(new RoomInfoArrayJSON()));
        // Any nonzero error_code counts as a failure.
        if (data.error_code != 0) {
            Debug.LogError(data.error_msg);
            return;
        }
    }

    [Serializable] public class RoomInfoArrayJSON {
        public RoomInfo[] result;
        public int error_code;
        public string error_msg;
    }
}
