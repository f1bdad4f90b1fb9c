/*
 * Drives the overlay end to end. Each test builds it with Start on a fresh or given prefs file,
 * feeds typed commands through Overlay.Run with one Scene frame after each, and checks the text
 * Show prints or MainUI's fields. A static constructor starts the Site stub on a free loopback
 * port with sample.tsv and makes it HttpClient's default proxy, so title lookups are answered
 * locally. Tests run one at a time because Scene, PlayerPrefs and MainUI.s are static and shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class OverlayTests {
	/// <summary>
	/// Port 0 lets the system pick a free port, read back from LocalEndpoint for the proxy address.
	/// The background thread doesn't keep the test run alive.
	/// </summary>
	static OverlayTests() {
		TcpListener site = new TcpListener(IPAddress.Loopback, 0);
		site.Start();
		new Thread(() => Site.Serve(site, "sample.tsv")) { IsBackground = true }.Start();
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)site.LocalEndpoint).Port);
	}
	/// <summary>
	/// A unique file per call, so one test's saved queue never leaks into another.
	/// </summary>
	static string NewPrefs() {
		return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
	}
	/// <summary>
	/// Scene.Load inside Build drops the last test's objects. The single frame runs Awake and
	/// Start, so MainUI.s and UserList.s point at the new overlay.
	/// </summary>
	static MainUI Start(string prefs = null) {
		PlayerPrefs.Open(prefs ?? NewPrefs());
		MainUI ui = Overlay.Build();
		Scene.Frame();
		return ui;
	}
	/// <summary>
	/// A frame after each command lets new cards run Start and lets coroutines step before the next
	/// command.
	/// </summary>
	static string Run(params string[] commands) {
		foreach(string c in commands) {
			Overlay.Run(c);
			Scene.Frame();
		}
		return Overlay.Show();
	}
	static string Users(MainUI ui) {
		return string.Join(" ", ui.entries.Select(e => e.username));
	}
	/// <summary>
	/// Allows at most 500 frames with 10 ms sleeps, about five seconds, for web answers. It doesn't
	/// fail on timeout; the assertion after it does.
	/// </summary>
	static void Until(Func<bool> done) {
		for(int i = 0; i < 500 && !done(); i++) {
			Scene.Frame();
			Thread.Sleep(10);
		}
	}

	[Fact]
	public void StartShowsLudumDare37WithButtonsOff() {
		Start();
		string shown = Run("show");
		Assert.StartsWith("Paste the link to your LD37 entry", shown);
		Assert.Contains("Ludum Dare 37 Games</color>\nSubmitted by Viewers", shown);
		Assert.Contains("buttons:\n", shown);
	}

	[Fact]
	public void AddedEntryWaitsAtNextThenInQueueAndRepeatsAreRefused() {
		MainUI ui = Start();
		Assert.Contains("Next: alice\n", Run("add alice 25830"));
		// carol gives no id, alice is already queued, and dave repeats alice's game 25830, so only
		// bob is added.
		string shown = Run("add bob 56711", "add carol", "add alice 1", "add dave 25830");
		Assert.Contains("Next: alice\nQueue: bob\n", shown);
		Assert.Equal("alice bob", Users(ui));
	}

	[Fact]
	public void TestEntryComesFromAUserInChat() {
		MainUI ui = Start();
		Run("join alice", "test");
		Assert.Equal("alice", Users(ui));
		Assert.NotEmpty(ui.entries[0].gameID);
	}

	[Fact]
	public void NextAndPreviousMoveThePanelsAndButtons() {
		MainUI ui = Start();
		string shown = Run("join alice", "add alice 25830", "add bob 56711", "next");
		Assert.Contains("chat: \nchat: alice found in chat\nchat: bob not found in chat\n", shown);
		Assert.Contains("buttons: stop play next\nNow: alice\nNext: bob\n", shown);
		shown = Run("next");
		Assert.Contains("previous: ", shown);
		Assert.DoesNotContain("next: ", shown);
		Assert.Contains("buttons: prev stop play\nNow: bob\nNext:\n", shown);
		// A next at the end of the queue leaves bob playing.
		Run("next");
		Assert.Equal("bob", ui.currentEntry.username);
		Assert.Contains("Now: alice\nNext: bob\n", Run("prev"));
	}

	[Fact]
	public void PickedCardPlaysNowAndGoesBackToNext() {
		MainUI ui = Start();
		Assert.Contains("Now: carol\nNext: alice\nQueue: bob\n", Run("add alice 25830", "add bob 56711", "add carol 22774", "pick carol"));
		Assert.Contains("Now:\nNext: carol\nQueue: alice bob\n", Run("back"));
		Assert.Null(ui.currentEntry);
	}

	[Fact]
	public void StopPushAndBottomEndThePlayingGame() {
		MainUI ui = Start();
		Run("add alice 25830", "add bob 56711", "add carol 22774", "next", "stop");
		Assert.Null(ui.currentEntry);
		Assert.Equal("alice", ui.previousEntries[0].username);
		Assert.Contains("Now:\nNext: carol\nQueue: bob\n", Run("next", "push"));
		Assert.Equal("carol bob", Users(ui));
		Assert.Contains("Now:\nNext: bob\nQueue: carol\n", Run("next", "bottom"));
		Assert.Null(ui.currentEntry);
		// With nothing playing, push and bottom change neither the order nor the previous entries.
		Run("push", "bottom");
		Assert.Equal("bob carol", Users(ui));
		Assert.Equal(new[] { "alice" }, ui.previousEntries.Select(e => e.username));
	}

	[Fact]
	public void RemovedEntryAndClearedQueueLeaveTheScreen() {
		MainUI ui = Start();
		Assert.Contains("Next: alice\nQueue: carol\n", Run("add alice 25830", "add bob 56711", "add carol 22774", "remove bob"));
		Assert.Contains("Now:\nNext:\nQueue:\n", Run("next", "clear"));
		Assert.Empty(ui.entries);
		Assert.Null(ui.currentEntry);
	}

	[Fact]
	public void OpenedPagesNameTheLudumDareNumberAndUid() {
		Start();
		StringWriter printed = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(printed);
		// The game played before ld 38 still opens under 37, so the number is read when a page
		// opens.
		Run("add alice 25830", "add bob 56711", "next", "play", "ld 38", "open bob");
		Console.SetOut(console);
		Assert.Contains("OpenURL: http://ludumdare.com/compo/ludum-dare-37/?action=preview&uid=25830\n", printed.ToString());
		Assert.Contains("OpenURL: http://ludumdare.com/compo/ludum-dare-38/?action=preview&uid=56711\n", printed.ToString());
	}

	[Fact]
	public void TitlesComeFromTheLudumDareSite() {
		MainUI ui = Start();
		Run("add alice 25830", "add bob 56711", "add carol 99999");
		// The site has no title for 99999, so that card ends up with the fallback name.
		Until(() => ui.entries.All(e => e.gameName != null));
		Assert.Equal(new[] { "The Dungeon Below", "One Room Rocket", "Ludum Dare Game 99999 (Title Missing)" }, ui.entries.Select(e => e.gameName));
		Assert.Contains("Playing: <color=#FFFFFFFF>The Dungeon Below</color>", Run("next"));
	}

	[Fact]
	public void QueueAndPlayingEntrySurviveARestart() {
		string prefs = NewPrefs();
		Start(prefs);
		Run("add alice 25830", "add bob 56711", "add carol 22774", "next");
		MainUI ui = Start(prefs);
		Assert.Equal("alice", ui.currentEntry.username);
		Assert.Equal("bob carol", Users(ui));
		Assert.Contains("Now: alice\nNext: bob\nQueue: carol\n", Run("show"));
		// A restart with no commands keeps alice playing; after stop, a restart has nothing
		// playing.
		Assert.Equal("alice", Start(prefs).currentEntry.username);
		Run("stop");
		Assert.Null(Start(prefs).currentEntry);
	}

	[Fact]
	public void SubscribersAreAnnouncedInTurnAndASecondWithinTheWindowIsATrain() {
		MainUI ui = Start();
		Run("add alice 25830", "next");
		Until(() => ui.currentEntry.gameName != null);
		Run("sub bob Bob just subscribed!", "sub carol Carol too!");
		List<string> shown = new List<string>();
		// Each Run adds a frame of 0.02 s, so 800 of them cover 16 s of scene time. Only changes
		// to the second line, the headline, are recorded.
		for(int i = 0; i < 800; i++) {
			string line = Run("show").Split('\n')[1];
			if(shown.LastOrDefault() != line) shown.Add(line);
		}
		string game = "Playing: <color=#FFFFFFFF>The Dungeon Below</color>";
		Assert.Equal(new[] { game, "Bob just subscribed!", "BOB SUBSCRIBED!", "Carol too!", "CAROL STARTED A SUB-TRAIN!", game }, shown);
		// 3000 more frames move scene time 60 s on, so dave's sub comes after the window and is
		// announced alone, not as a train.
		for(int i = 0; i < 3000; i++) Scene.Frame();
		Run("sub dave Dave is here!");
		Until(() => ui.currentGameTxt.text == "DAVE SUBSCRIBED!");
		Assert.Equal("DAVE SUBSCRIBED!", ui.currentGameTxt.text);
	}

	[Fact]
	public void LudumDareNumberAndTrashFollowTheirSettings() {
		Start();
		string shown = Run("ld 38", "toss on");
		Assert.StartsWith("Paste the link to your LD38 entry", shown);
		Assert.Contains("Ludum Dare 38 Games", shown);
		Assert.EndsWith("trash: " + Color.yellow, shown);
		Assert.EndsWith("trash: " + Color.white, Run("toss off"));
	}
}
