/*
 * Singleton list of usernames in chat, set in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
public class UserList : MonoBehaviour {
	public static UserList s; //singleton
	public List<string> userlist = new List<string>();
	void Awake() {
		s = this;
	}
}
