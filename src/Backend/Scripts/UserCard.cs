/*
 * A queued user's card. On its first frame it hands itself to MainUI.EnterGameNameQueue, and
 * placing, removing and renaming all go through MainUI.s so the screen follows.
 */
using UnityEngine;
public class UserCard : MonoBehaviour {
	public string username;
	public string gameID;
	public int index;
	public string gameName;
	void Start() {
		MainUI.s.EnterGameNameQueue(this);
	}
	public void SetCardPos(int i) {
		int n;
		transform.SetParent(MainUI.s.AnchorByIndex(i, out n));
		transform.SetSiblingIndex(n);
	}
	public void RemoveEntry() {
		MainUI.s.entries.Remove(this);
		MainUI.s.SetEntryPositions();
		Destroy(gameObject);
	}
	public void setGame(string name) {
		gameName = name;
		MainUI.s.SetGameInfo();
	}
}
