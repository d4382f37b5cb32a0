/*
 * Wraps a short user id that comes from a ShortUserIDOverride entry in JSON, which wins when
 * present, or is derived from a HA_DataID. An empty string means unset, and ToString throws rather
 * than return it.
 */
using System;
using UnityEngine;
using TMPro;
using LitJson;
using static GlobalConst;

public class ShortUserID { 
	private string data;
	public bool IsSet() { return !string.IsNullOrEmpty(data); }
	public bool IsUnset() { return string.IsNullOrEmpty(data); }
	public ShortUserID() { 
		data = string.Empty; // thou shalt not leave this null ("" != null)
	}
	public void InitializeFromJSON(JsonData json) {
		if (json.Keys.Contains("ShortUserIDOverride")) {
			data = (string) json["ShortUserIDOverride"];
		} else {
			data = new HA_DataID(json, "UserID").GetShortUserID();
		}
	}
	public void InitializeFromNewUserID(HA_DataID newID) {
		data = newID.GetShortUserID();
	}
	public override string ToString() {
		if (IsUnset()) {
			throw new Exception("usage of ininitialized ShortID");
		}
		return data;
	}
}
