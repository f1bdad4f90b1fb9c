/*
 * Runs a viewer-submitted game queue on a Unity canvas. Each submission becomes a UserCard that
 * sits in the "now" slot (currentEntry), the upcoming queue (entries) or a capped history
 * (previousEntries). Every reorder goes through SetEntryPositions, which lays the cards out,
 * refreshes the labels and buttons, and saves the queue to PlayerPrefs so it survives a restart.
 * Two endless coroutines started at launch do the slow work: one fetches game titles from the web
 * one card at a time, and the other shows queued announcements, which FixedUpdate then fades out.
 */
using UnityEngine; 
using System.Collections; 
using System.Collections.Generic; 
using UnityEngine.UI; 
public class MainUI : MonoBehaviour {
	
	private const string userPrefs = "usernames"; 
	private const string gamePrefs = "gameIDs";
	/// <summary>
	/// Set in Awake, so other scripts must not use it before this object has woken.
	/// </summary>
	public static MainUI s; //singleton
	/// <summary>
	/// True while an announcement owns currentGameTxt. FixedUpdate clears it only once the text has
	/// faded and no announcements are left.
	/// </summary>
	public bool announcing; 
	public bool rightPanelInUse; 
	public bool bottomPanelInUse; 
	Color txtCol; 
	Color flshCol;
	/// <summary>
	/// Time.time at which the current subscriber window closes and newSubs is emptied.
	/// </summary>
	float subTrainEnd; 
	public float subTrainOpen;
	public List<announcement> announcements = new List<announcement>();
	/// <summary>
	/// Lower-cased names of users who subscribed inside the current window. More than one name
	/// turns the message into a sub-train message.
	/// </summary>
	List<string> newSubs = new List<string>(); 
	public List<UserCard> entries = new List<UserCard>(); 
	public List<UserCard> previousEntries = new List<UserCard>(); 
	public UserCard currentEntry; 
	public List<UserCard> gameNameQueue = new List<UserCard>(); 
	public float canvasScale; 
	/// <summary>
	/// Changing LDNum through the property rewrites the instruction text at once.
	/// </summary>
	private int _LDNum = 37; 
	public int LDNum {
		get {
			return _LDNum;
		}
		set {
			_LDNum = value; 
			SetInstructionText();
		}
	}
	string LDAppend {
		get {
			return "http://ludumdare.com/compo/ludum-dare-" + LDNum.ToString()+"/?action=preview&uid=";
		}
	}
	
	string[] testEntries = { "25830", "56711", "22774", "30677", "44776", "88336", "57424", "7285", "39002", "3595", "14838", "52638", "7352", "6780", "89659", "41078", "49770", "52528", "22691", "15559", "45696", "26150", "35500", "92371", "38215", "11045" };
	bool _tossing; 
	public bool tossing {
		get {
			return _tossing; 
		}
		set {
			// The trash colour is only reassigned when the value really changes.
			if(value != _tossing) {
				_tossing = value; 
				trashImage.color = TrashCol(_tossing); 
			}
		}
	}
	/// <summary>
	/// Cap on the history list. AddToPrevious drops the oldest card before inserting past this
	/// count.
	/// </summary>
	int maxPreviousEntries = 100; 
	public Text currentGameTxt; 
	public Image announceFlash; 
	public Text currentIsHereTxt; 
	public Text previousGameNameTxt; 
	public Text previousIsHereTxt; 
	public GameObject previousGameInfo; 
	public Transform previousAnchor;
	public Text nextGameNameTxt; 
	public Text nextIsHereTxt; 
	public GameObject nextGameInfo; 
	public Button previousButton; 
	public Button stopButton;
	public Button playButton;
	public Button nextButton; 
	public Text instructionTxt; 
	public GameObject cardPrefab; 
	public GameObject scoreScreen; 
	[HideInInspector]
	public Transform nowAnchor; 
	[HideInInspector]
	public Transform nextAnchor; 
	Transform queueAnchor; 
	[HideInInspector]
	public Transform dragAnchor; 
	public Transform trashTrans; 
	Image trashImage; 
	/// <summary>
	/// Coroutines started here run for the life of the object. Start later begins the title
	/// fetcher.
	/// </summary>
	void Awake () {
		s = this; // singleton
		nowAnchor = scoreScreen.transform.Find ("Now"); 
		nextAnchor = scoreScreen.transform.Find ("Next"); 
		queueAnchor = scoreScreen.transform.Find ("Queue"); 
		dragAnchor = transform.Find ("DragAnchor"); 
		trashImage = trashTrans.GetComponent<Image> (); 
		StartCoroutine (Announce ()); 
		canvasScale = GetComponentInParent<Canvas> ().scaleFactor; 
	}
	void Start() {
		SetInstructionText(); 
		LoadEntries(); 
		StartCoroutine(GetGameName());
	}
	void SetInstructionText() {
		instructionTxt.text = "Paste the link to your LD" + LDNum.ToString() + " entry to add it to the game queue!"; 
		if(currentEntry == null) {
			currentGameTxt.text = "Playing: <color=#FFFFFFFF>Ludum Dare "+LDNum+" Games</color>" +
				"\nSubmitted by Viewers"; 
		}
	}
	/// <summary>
	/// Rebuilds the queue from the parallel username and game-ID arrays written by SaveEntries.
	/// byPassCheck skips the duplicate test and the per-card save, so one SaveEntries call at the
	/// end writes everything back.
	/// </summary>
	void LoadEntries() {
		string[] users = PlayerPrefsX.GetStringArray(userPrefs); 
		string[] games = PlayerPrefsX.GetStringArray(gamePrefs); 
		for(int u = 0; u < users.Length; u++) {
			AddEntry(users[u], games[u], true); 
		}
		if(PlayerPrefs.HasKey("currentName")) {
			string current = PlayerPrefs.GetString("currentName"); 
			string currentGame = PlayerPrefs.GetString("currentGame"); 
			if(!string.IsNullOrEmpty(current)) {
				// The saved current entry is first added through the checked path, so a null
				// result (empty or duplicate) leaves nothing playing. SetCurrent then takes the
				// card back out of entries.
				UserCard entry = AddEntry(current, currentGame, false); 
				if(entry != null) {
					entry.SetCardPos(-1); 
					SetCurrent(entry); 
				}
			}
		}
		SaveEntries(); 
		SetGameInfo(); 
	}
	/// <summary>
	/// Writes entries in queue order. An empty current entry is stored as empty strings, which
	/// LoadEntries treats as nothing playing.
	/// </summary>
	void SaveEntries() {
		int count = entries.Count; 
		string[] users = new string[count]; 
		string[] games = new string[count]; 
		for(int i = 0; i < count; i++) {
			users[i] = entries[i].username; 
			games[i] = entries[i].gameID; 
		}
		PlayerPrefsX.SetStringArray(userPrefs, users); 
		PlayerPrefsX.SetStringArray(gamePrefs, games); 
		string currUser = string.Empty; 
		string currGame = string.Empty; 
		if(currentEntry != null) {
			currUser = currentEntry.username; 
			currGame = currentEntry.gameID; 
		}
		PlayerPrefs.SetString("currentName", currUser); 
		PlayerPrefs.SetString("currentGame", currGame); 
	}
	public void AddTestEntry() {
		string user = UserList.s.userlist[Random.Range(0,UserList.s.userlist.Count)]; 
		string game = testEntries[Random.Range(0,testEntries.Length)]; 
		AddEntry(user, game, false); 
	}
	/// <summary>
	/// Adds a new entry with the given username and game id. 
	/// </summary>
	public UserCard AddEntry(string username, string gameID, bool byPassCheck = false) {
		// Without the bypass, an empty field or a username or game ID already in the queue rejects
		// the entry and returns null.
		if(!byPassCheck){
			if(string.IsNullOrEmpty(username) || string.IsNullOrEmpty(gameID))
				return null; 
			for(int i = 0; i < entries.Count; i++) {
				if(entries[i].username == username) {
					Debug.Log(username + " already in entries list"); 
					return null; 
				}
				if(entries[i].gameID == gameID) {
					Debug.Log("Game ID " + gameID + " already in entries list"); 
					return null; 
				}
			}
		}
		GameObject go = Instantiate(cardPrefab) as GameObject; 
		UserCard card = go.GetComponent<UserCard>(); 
		card.username = username; 
		card.gameID = gameID; 
		int c = entries.Count; 
		// The new card's slot is its position at the end of the queue. For example, with three
		// cards queued it gets index 3 and goes to the queue anchor at offset 2.
		card.index = c; 
		if(c == 0) {
			SetGameInfo(); 
		}
		//color
		go.GetComponent<Image>().color = Utility.RandomDarkTransColor(); 
		//name
		Text t = go.transform.Find("Title").GetComponent<Text>(); 
		t.text = username; 
		card.SetCardPos(entries.Count); 
		entries.Add(card); 
		if(!byPassCheck)SaveEntries(); 
		return card; 
	}
	/// <summary>
	/// Re-lays every card from its list position, then marks the current card with -1 for the "now"
	/// slot. Each queue change ends here so the labels and the saved prefs stay in step.
	/// </summary>
	public void SetEntryPositions() {
		for(int i = 0; i < entries.Count; i++) {
			entries[i].SetCardPos(i); 
		}
		if(currentEntry != null) {
			currentEntry.SetCardPos(-1); 
		}
		SetGameInfo();
		SaveEntries(); 
	}
	/// <summary>
	/// Maps a card index to a parent anchor. -1 gives the now slot, 0 gives the next slot, and n
	/// &gt; 0 gives the queue with offset n-1, so index 3 becomes queue offset 2.
	/// </summary>
	public Transform AnchorByIndex(int index, out int newIndex) {
		if(index == -1) {
			newIndex = 0; 
			return nowAnchor; 
		}
		if(index == 0) {
			newIndex = 0; 
			return nextAnchor; 
		}
		newIndex = index-1; 
		return queueAnchor; 
	}
	public void ClearQueue() {
		ClearGame(); 
		// Walks from the end so the remaining indices stay valid if each card takes itself out of
		// entries.
		for(int i = entries.Count-1; i >= 0; i--) {
			entries[i].RemoveEntry(); 
		}
		SaveEntries(); 
	}
	public void RemoveEntry(string username) {
		int e = -1; 
		for(int i = 0; i < entries.Count; i++) {
			if(entries[i].username == username) {
				e = i; 
				break; 
			}
		}
		if(e > -1) {
			entries[e].RemoveEntry(); 
			SaveEntries(); 
		}
	}
	public void AddAnnouncement(string ancString, Color ancColor) {
		announcement a = new announcement(); 
		a.ancString = ancString; 
		a.ancColor = ancColor; 
		announcements.Add(a); 
	}
	/// <summary>
	/// Moves the playing card into history, then promotes the head of the queue. Nothing happens
	/// when the queue is empty.
	/// </summary>
	public void NextGame() {
		if(entries.Count == 0) return; 
		if(currentEntry != null) {
			AddToPrevious(currentEntry); 
		}
		currentEntry = entries[0]; 
		entries.RemoveAt(0); 
		SetEntryPositions(); 
	}
	/// <summary>
	/// Reverse of NextGame: the playing card goes back to the front of the queue and the newest
	/// history card becomes current.
	/// </summary>
	public void PreviousGame() {
		if(previousEntries.Count == 0) return; 
		if(currentEntry != null) {
			entries.Insert(0,currentEntry); 
		}
		currentEntry = previousEntries[0]; 
		previousEntries.RemoveAt(0); 
		SetEntryPositions(); 
	}
	/// <summary>
	/// Rebuilds every label and button from the three lists. Play and stop are enabled only while
	/// something is current.
	/// </summary>
	public void SetGameInfo() {
		SetIsHere(); 
		if(currentEntry != null) {
			currentGameTxt.text = "Playing: <color=#FFFFFFFF>"+currentEntry.gameName + "</color>" +
				"\nSubmitted by: <color=#D9E7FFFF>" + currentEntry.username + "</color>"; 
			playButton.interactable = true; 
			stopButton.interactable = true; 
		} else {
			currentGameTxt.text = "Playing: <color=#FFFFFFFF>Ludum Dare "+LDNum+" Games</color>" +
				"\nSubmitted by Viewers"; 
			playButton.interactable = false; 
			stopButton.interactable = false; 
		}
		if(previousEntries.Count > 0) {
			previousGameInfo.SetActive(true); 
			previousGameNameTxt.text = "<color=#000000FF>" + previousEntries[0].gameName + "</color>" +
				"\nSubmitted by: <color=#852E2EFF>" + previousEntries[0].username + "</color>";
			previousButton.interactable = true; 
		} else {
			previousGameInfo.SetActive(false); 
			previousButton.interactable = false; 
		}
		if(entries.Count > 0) {
			nextGameInfo.SetActive(true); 
			nextGameNameTxt.text = "<color=#000000FF>"+entries[0].gameName + "</color>" +
				"\nSubmitted by: <color=#852E2EFF>"+entries[0].username + "</color>";
			nextButton.interactable = true; 
		} else {
			nextGameInfo.SetActive(false); 
			nextButton.interactable = false; 
		}
	}
	/// <summary>
	/// A card that was already playing is pushed back to the front of the queue before the new one
	/// takes its place. Removing the new card from entries keeps it from being in two places at
	/// once.
	/// </summary>
	public void SetCurrent(UserCard entry) {
		if(currentEntry != null) {
			entries.Insert(0,currentEntry); 
		}
		if(entries.Contains(entry))entries.Remove(entry); 
		currentEntry = entry; 
		entry.index = -1; 
		SetEntryPositions(); 
	}
	public void MoveCurrent(UserCard entry) {
		if(entry != currentEntry)return; 
		currentEntry = null; 
		entries.Insert(0, entry); 
		SetEntryPositions(); 
	}
	public void OpenGame(UserCard entry) {
		Application.OpenURL(LDAppend+entry.gameID); 
	}
	public void OpenGame() {
		OpenGame(currentEntry); 
	}
	public void ClearGame(bool newGame = false) {
		if(currentEntry != null) {
			AddToPrevious(currentEntry); 
			currentEntry = null; 
			SaveEntries(); 
		}
		SetGameInfo(); 
	}
	/// <summary>
	/// Newest history is at index 0, so PreviousGame and the "previous" label both read element 0.
	/// </summary>
	public void AddToPrevious(UserCard entry) {
		int c = previousEntries.Count; 
		if(c >= maxPreviousEntries) {
			previousEntries.RemoveAt(c-1); 
		}
		previousEntries.Insert(0,entry); 
		entry.transform.SetParent(previousAnchor);
		entry.transform.localPosition = Vector3.zero; 
	}
	void SetPreviousEntry() {
	}
	public void PushCurrentUserDown() {
		if(currentEntry == null)return; 
		// Mathf.Min puts the card second in line, behind the next game, or first when the queue is
		// empty.
		entries.Insert(Mathf.Min(1, entries.Count),currentEntry);
		currentEntry = null; 
		SetEntryPositions(); 
		// currentEntry is already null here, so ClearGame only refreshes the game info and adds
		// nothing to history.
		ClearGame(); 
	}
	public void SendCurrentGameToBottom() {
		if(currentEntry == null || currentEntry.username == string.Empty) {
			currentIsHereTxt.text = "???"; 
			currentIsHereTxt.color = Color.black; 
			Debug.LogError("No Current User Found"); 
			return; 
		}
		entries.Add(currentEntry); 
		currentEntry = null; 
		SetEntryPositions(); 
		ClearGame(); 
	}
	/// <summary>
	/// Assumes a current entry exists.
	/// </summary>
	public void OpenCurrentGame() {
		if(currentEntry.gameID == string.Empty) {
			Debug.LogError("No Current Game ID Found"); 
			return; 
		}
		Application.OpenURL(LDAppend+currentEntry.gameID); 
	}
	/// <summary>
	/// Compares each shown username with UserList.s.userlist using exact, case-sensitive string
	/// matching.
	/// </summary>
	public void SetIsHere() {
		if(previousEntries.Count > 0) {
			string user = previousEntries[0].username; 
			bool here = UserList.s.userlist.Contains(user); 
			previousIsHereTxt.text = user + IsHereString(here); 
			previousIsHereTxt.color = IsHereCol(here); 
		} else {
			previousIsHereTxt.text = string.Empty; 
		}
		if(currentEntry != null) {
			string user = currentEntry.username; 
			bool here = UserList.s.userlist.Contains(user); 
			currentIsHereTxt.text = user + IsHereString(here); 
			currentIsHereTxt.color = IsHereCol(here); 
		} else {
			currentIsHereTxt.text = string.Empty; 
		}
		if(entries.Count > 0) {
			string user = entries[0].username; 
			bool here = UserList.s.userlist.Contains(user); 
			nextIsHereTxt.text = user + IsHereString(here); 
			nextIsHereTxt.color = IsHereCol(here); 
		} else {
			nextIsHereTxt.text = string.Empty; 
		}
	}
	Color IsHereCol(bool here){
		if(here)return Color.blue;
		return Color.black; 
	}
	string IsHereString(bool here){
		if(here)return (" found in chat"); 
		return (" not found in chat"); 
	}
	/// <summary>
	/// Repeat requests for a card already waiting are ignored.
	/// </summary>
	public void EnterGameNameQueue(UserCard entry) {
		if(gameNameQueue.Contains(entry)) return; 
		gameNameQueue.Add(entry);
	}
	/// <summary>
	/// Polls every frame and fetches one title at a time. A card stays at the head of the queue
	/// until its page has loaded and setGame has run.
	/// </summary>
	public IEnumerator GetGameName() {
		while(true){
			if(gameNameQueue.Count > 0) {
				UserCard entry = gameNameQueue[0]; 
				string gameName = string.Empty; 
				WWW webpage = new WWW(LDAppend + entry.gameID); 
				yield return webpage; 
				string webData = webpage.text; 
				//test if the page exists
				if(!webData.Contains("Elm.innerHTML = ")) {
					gameName = "Ludum Dare Game " + entry.gameID + " (Title Missing)";   
				} else {
					// The marker is 16 characters long, so +17 also skips the character after it.
					// The second value is a length, not an end index. With the marker at 100
					// (start 117) and the closing marker at 140, the length is 140-4-117 = 19, so
					// the title is taken from characters 117 to 135.
					int startIndx = webData.IndexOf("Elm.innerHTML = ")+17; 
					int endIndx = webData.IndexOf(" + Elm.innerHTML;")-4-startIndx; 
					gameName = webData.Substring(startIndx, endIndx); 
				}
				entry.setGame(gameName); 
				gameNameQueue.RemoveAt(0); 
			}
			yield return null; 
		}
	}
	public void SetGameNameText() {
		if(currentEntry == null) return; 
		currentGameTxt.text = "Playing: <color=#FFFFFFFF>" + currentEntry.gameName + "</color>" +
		"\nSubmitted by: <color=#D9E7FFFF>" + currentEntry.username + "</color>"; 
	}
	Color TrashCol(bool tossing) {
		if(tossing)return Color.yellow; 
		return Color.white; 
	}

	/// <summary>
	/// Text alpha drops by 0.005 per fixed step (200 steps from 1 to 0), and the flash drops by 0.1
	/// (10 steps). A new announcement resets both to 1.
	/// </summary>
	void FixedUpdate () {
		if(announcing){
			if(txtCol.a > 0) {
				txtCol.a -= 0.005f; 
				currentGameTxt.color = txtCol; 
			}else if(announcements.Count < 1){
				announcing = false; 
				SetGameNameText(); 
			}
			if(flshCol.a > 0) {
				flshCol.a -= .1f; 
				announceFlash.color = flshCol; 
			}
		}
		//subscriber train
		if(Time.time >= subTrainEnd) {
			subTrainEnd = Time.time + subTrainOpen; 
			newSubs.Clear(); 
		}

	}
	/// <summary>
	/// Queues two announcements: the raw alert in magenta, then a summary in black that depends on
	/// how many subscribers are in the current window.
	/// </summary>
	public void SubscriberAlert(string usrname, string alert) {
		AddAnnouncement(alert, Color.magenta);
		//subscriber train notify
		newSubs.Add(usrname.ToLower());
		string subT = string.Empty; 
		if(newSubs.Count > 1) {
			subT = usrname.ToUpper() + " STARTED A SUB-TRAIN!";
		}else{
			subT = usrname.ToUpper() + " SUBSCRIBED!";
		}
		AddAnnouncement(subT, Color.black); 
		UnityEngine.Debug.Log("TWITCH NOTIFY: " + alert); 
	}
	/// <summary>
	/// Shows the head announcement for two seconds before removing it, then waits half a second.
	/// The fade in FixedUpdate runs alongside, so text can start fading before the next message
	/// replaces it.
	/// </summary>
	IEnumerator Announce() {
		while(true) {
			if(announcements.Count > 0) {
				announcing = true; 
				currentGameTxt.text = announcements[0].ancString; 
				currentGameTxt.color = announcements[0].ancColor; 
				txtCol = currentGameTxt.color; 
				txtCol.a = 1; 
				currentGameTxt.color = txtCol; 
				flshCol = announceFlash.color; 
				flshCol.a = 1; 
				announceFlash.color = flshCol; 
				yield return new WaitForSeconds(2); 
				announcements.Remove(announcements[0]); 
			}
			yield return new WaitForSeconds(.5f); 
		}
	}
}
