// The start: does Unity's part. Builds in code the objects that MainUI's fields name, runs frames in real
// time, and reads one typed command a line, printing the overlay after each.
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public static class Overlay {
	/// <summary>
	/// Opens the prefs file named by the first argument before Build, so the overlay that is built
	/// works on that file's saved state.
	/// </summary>
	public static void Main(string[] args) {
		if(args.Length > 0) PlayerPrefs.Open(args[0]);
		Build();
		while(true) {
			// Reads the line on a worker thread so the loop below keeps running frames, about one
			// every 20 ms, while the user types; coroutines and web requests go on meanwhile.
			Task<string> read = Task.Run(Console.ReadLine);
			do {
				Scene.Frame();
				Thread.Sleep(20);
			} while(!read.IsCompleted);
			// A null line means input has ended; that or quit stops the program.
			if(read.Result == null || read.Result == "quit") return;
			Console.WriteLine("> " + read.Result);
			// A failing command, such as ld with a non-number, is logged and the loop still prints
			// the overlay.
			try {
				Run(read.Result);
			} catch(Exception e) {
				Debug.LogError(e);
			}
			Console.WriteLine(Show());
		}
	}
	static GameObject Make(string name, Transform parent) {
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent);
		return go;
	}
	static T Add<T>(string name, Transform parent) where T : Component, new() {
		return Make(name, parent).AddComponent<T>();
	}
	/// <summary>
	/// Everything hangs under one Canvas. Scene.Load drops any earlier build and registers only
	/// MainUI's and UserList's objects. The card prefab stays out of Scene, so its behaviours run
	/// only in copies made by Instantiate.
	/// </summary>
	public static MainUI Build() {
		Transform canvas = Add<Canvas>("Canvas", null).transform;
		MainUI ui = Add<MainUI>("MainUI", canvas);
		Make("DragAnchor", ui.transform);
		ui.scoreScreen = Make("ScoreScreen", canvas);
		// Now, Next and Queue are the anchors that cards are parented to; Cards reads them back by
		// these names.
		foreach(string n in new[] { "Now", "Next", "Queue" }) Make(n, ui.scoreScreen.transform);
		ui.previousAnchor = Make("Previous", canvas).transform;
		ui.trashTrans = Add<Image>("Trash", canvas).transform;
		ui.trashTrans.GetComponent<Image>().color = Color.white;
		ui.instructionTxt = Add<Text>("Instruction", canvas);
		ui.currentGameTxt = Add<Text>("CurrentGame", canvas);
		ui.currentIsHereTxt = Add<Text>("CurrentIsHere", canvas);
		ui.previousGameInfo = Make("PreviousGameInfo", canvas);
		ui.previousGameNameTxt = Add<Text>("Name", ui.previousGameInfo.transform);
		ui.previousIsHereTxt = Add<Text>("IsHere", ui.previousGameInfo.transform);
		ui.nextGameInfo = Make("NextGameInfo", canvas);
		ui.nextGameNameTxt = Add<Text>("Name", ui.nextGameInfo.transform);
		ui.nextIsHereTxt = Add<Text>("IsHere", ui.nextGameInfo.transform);
		ui.previousButton = Add<Button>("prev", canvas);
		ui.stopButton = Add<Button>("stop", canvas);
		ui.playButton = Add<Button>("play", canvas);
		ui.nextButton = Add<Button>("next", canvas);
		ui.announceFlash = Add<Image>("AnnounceFlash", canvas);
		ui.cardPrefab = new GameObject("Card");
		ui.cardPrefab.AddComponent<UserCard>();
		ui.cardPrefab.AddComponent<Image>();
		Add<Text>("Title", ui.cardPrefab.transform);
		ui.subTrainOpen = 60;
		Scene.Load(ui.gameObject, Add<UserList>("UserList", canvas).gameObject);
		return ui;
	}
	static UserCard Card(string username) {
		// Gives null when no entry has that username.
		return MainUI.s.entries.Find(c => c.username == username);
	}
	public static void Run(string command) {
		MainUI ui = MainUI.s;
		// The two padding spaces make the split always give three parts: "add alice 25830" gives
		// add, alice and "25830  "; "add carol" gives add, carol and " "; "next" gives next, ""
		// and "". That is why w[2] is trimmed before use.
		string[] w = (command + "  ").Split(' ', 3);
		switch(w[0]) {
			case "add": ui.AddEntry(w[1], w[2].Trim()); break;
			case "test": ui.AddTestEntry(); break;
			case "next": ui.NextGame(); break;
			case "prev": ui.PreviousGame(); break;
			case "pick": ui.SetCurrent(Card(w[1])); break;
			case "back": ui.MoveCurrent(ui.currentEntry); break;
			case "stop": ui.ClearGame(); break;
			case "push": ui.PushCurrentUserDown(); break;
			case "bottom": ui.SendCurrentGameToBottom(); break;
			case "play": ui.OpenCurrentGame(); break;
			case "open": ui.OpenGame(Card(w[1])); break;
			case "remove": ui.RemoveEntry(w[1]); break;
			case "clear": ui.ClearQueue(); break;
			case "join": UserList.s.userlist.Add(w[1]); break;
			case "part": UserList.s.userlist.Remove(w[1]); break;
			case "sub": ui.SubscriberAlert(w[1], w[2].Trim()); break;
			// Rejoins the words after say, so spaces inside the message are kept.
			case "say": ui.AddAnnouncement((w[1] + " " + w[2]).Trim(), Color.black); break;
			case "ld": ui.LDNum = int.Parse(w[1]); break;
			// Any word other than on turns tossing off.
			case "toss": ui.tossing = w[1] == "on"; break;
			case "show": break;
			default: Console.WriteLine("unknown command: " + command); break;
		}
	}
	/// <summary>
	/// Lists the Title text of each card under one anchor in sibling order, such as "Next: bob"; an
	/// empty anchor gives just "Next:".
	/// </summary>
	static string Cards(string anchor) {
		return anchor + ":" + string.Concat(MainUI.s.scoreScreen.transform.Find(anchor).Cast<Transform>().Select(c => " " + c.Find("Title").GetComponent<Text>().text));
	}
	/// <summary>
	/// The tests match against this text, so its order matters. It runs from the instruction and
	/// headline through the chat lines, active panels, interactable buttons and card anchors to the
	/// trash colour.
	/// </summary>
	public static string Show() {
		MainUI ui = MainUI.s;
		StringBuilder o = new StringBuilder();
		o.AppendLine(ui.instructionTxt.text).AppendLine(ui.currentGameTxt.text);
		foreach(Text t in new[] { ui.previousIsHereTxt, ui.currentIsHereTxt, ui.nextIsHereTxt }) o.AppendLine("chat: " + t.text);
		if(ui.previousGameInfo.activeSelf) o.AppendLine("previous: " + ui.previousGameNameTxt.text);
		if(ui.nextGameInfo.activeSelf) o.AppendLine("next: " + ui.nextGameNameTxt.text);
		o.AppendLine("buttons:" + string.Concat(new[] { ui.previousButton, ui.stopButton, ui.playButton, ui.nextButton }.Where(b => b.interactable).Select(b => " " + b.name)));
		o.AppendLine(Cards("Now")).AppendLine(Cards("Next")).AppendLine(Cards("Queue"));
		return o.Append("trash: " + ui.trashTrans.GetComponent<Image>().color).ToString();
	}
}
