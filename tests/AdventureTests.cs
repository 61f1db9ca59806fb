using System.IO;
using System.Linq;
using Alleren.Adventure;
using Alleren.Lib;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>The Adventure scene on the server stand-in's scenarios (routes 2-4 in English).</summary>
public class AdventureTests : GameTest
{
	/// <summary>
	/// The object is looked up by name on every access. After a scene change the test therefore
	/// reads the TalkSystem that is now in the scene, not an earlier one.
	/// </summary>
	static TalkSystem Talk { get { return GameObject.Find("TalkSystem").GetComponent<TalkSystem>(); } }

	static string Line { get { return Talk.GetComponent<TextController>().TextField.text; } }

	User Player1 { get { return Server.Users.Values.Single(); } }

	/// <summary>Taps the story until the line or the popup shows.</summary>
	static void ReadUntil(string text)
	{
		// Screen here is a text dump searched alongside the line, not UnityEngine.Screen. After 40
		// taps the assert fails with that dump in its message.
		for (int i = 0; i < 40 && !Line.Contains(text) && !Screen.Contains(text); i++) { Tap("OnPress true"); }
		Assert.True(Line.Contains(text) || Screen.Contains(text), "never reached " + text + "\n" + Screen);
	}

	[Fact]
	public void ScenarioPlaysAndTapsCostHearts()
	{
		EnterRoute("2");
		ReadUntil("After school, the street was quiet.");
		// Reaching the opening line leaves the 300 hearts untouched.
		Assert.Equal(300, Data.tap_stamina);
		Assert.Equal("bgm_daily", SoundManager.Instance.gameObject.GetComponents<AudioSource>()[0].clip.name);

		// Each tap is followed by only two frames instead of going through the Tap helper. This
		// lets the test check the state between the taps: after the first, the next line is not
		// shown yet.
		Game.Tap("OnPress", "true");
		UnityEngine.Player.Frame();
		UnityEngine.Player.Frame();
		Assert.DoesNotContain("drink?", Line);
		Game.Tap("OnPress", "true");
		UnityEngine.Player.Frame();
		UnityEngine.Player.Frame();
		Assert.StartsWith("Hey, Alex. Want something to drink?", Line);
		// Together, the two taps took the hearts from 300 to 290.
		Assert.Equal(290, Data.tap_stamina);
		Assert.Equal("Ren", Talk.GetComponent<TextController>().NameField.text);
		Assert.Equal("bg_street.jpg", Talk.BackgourndTex.mainTexture.name);
		Assert.Equal("chara_ren.png", Talk.CharacterImag_C.mainTexture.name);
		Assert.Contains("TalkSystem/StaminaLbl: 290", Screen);

		// With 10 hearts left, two taps end at 0 normal and 100 extra hearts. The choice tap
		// afterwards takes the extra pool from 100 to 90.
		Data.tap_stamina = 10;
		Tap("OnPress true");
		Tap("OnPress true");
		Assert.Equal(0, Data.tap_stamina);
		Assert.Equal(100, Data.extra_tap_stamina);
		// The saved action_index trails the TalkSystem's current action by one.
		Assert.Equal(Talk.m_sCurAction, Data.action_index + 1);
		Assert.Equal("door", SoundManager.Instance.gameObject.GetComponents<AudioSource>()[3].clip.name);
		Tap("OnClickSelectBtn SelectBtn1");
		Assert.Equal(90, Data.extra_tap_stamina);
	}

	[Fact]
	public void ResumeRestoresPositionBackgroundCharacterAndBgm()
	{
		EnterRoute("2");
		ReadUntil("Want something to drink?");
		// This is the position saved before going home. On resume the TalkSystem must be one
		// action past it.
		int position = Data.action_index;
		Tap("OnClickHomeBtn");
		Assert.Contains("page: HomePage(Clone)", Screen);
		Assert.Equal("2", Sent("route_update").Last()["route_id"]);

		Tap("OnClickStartBtn");
		Assert.Equal("Adventure", UnityEngine.Player.ActiveScene);
		Assert.Equal(position + 1, Talk.m_sCurAction);
		// Either a placeholder texture name or the real file name is accepted for the restored
		// background and character.
		Assert.Contains(Talk.BackgourndTex.mainTexture.name, new[] { "ReLoadBg", "bg_street.jpg" });
		Assert.Contains(Talk.CharacterImag_C.mainTexture.name, new[] { "ReLoadChara", "chara_ren.png" });
		AudioSource bgm = SoundManager.Instance.gameObject.GetComponents<AudioSource>()[0];
		Assert.True(bgm.isPlaying && bgm.clip.name == "bgm_daily");
	}

	[Fact]
	public void ChoiceJumpsAddsAffectionAndReports()
	{
		EnterRoute("2");
		// Both options arrive in one line, so a two-option choice shows SelectBtn2 and hides
		// SelectBtn3.
		ReadUntil("[1] Tea, please.\n[2] Coffee, please.");
		Assert.True(Game.FindObject("SelectBtn2").activeSelf);
		Assert.False(Game.FindObject("SelectBtn3").activeSelf);
		Tap("OnClickSelectBtn SelectBtn1");
		ReadUntil("Tea it is. Good choice.");
		// Option 1 is recorded as special_branch 1. It is also reported once as chapter_select for
		// ren_drink and counted as enjoyment 1 in the last route_update.
		Assert.Equal(1, Data.special_branch);
		var select = Sent("chapter_select").Single();
		Assert.Equal("ren_drink", select["choice_id"]);
		Assert.Equal("1", select["choice_answer_id"]);
		Assert.Equal("1", Sent("route_update").Last()["enjoyment"]);
		Assert.False(Talk.SelectWindowCtrlCom.gameObject.activeSelf);
	}

	/// <summary>Route 2, scenario 2: past the name input to the affection turning point.</summary>
	static void ToLoveSelect()
	{
		// Enters the second scenario directly and accepts the name popup without typing, so the
		// turning point comes next.
		EnterRoute("2", 1, "2");
		ReadUntil("NameInputPopup(Clone)");
		Tap("OnClickDecideBtn");
		ReadUntil("TurningPointPopup_Portrait(Clone)");
	}

	[Fact]
	public void LockedTurningPointRefusesThePurchaseAndAdvancesNormally()
	{
		ToLoveSelect();
		// Without the ren_heart branch on the server, the popup reports too little affection. Its
		// special route button then sends no purchase and shows no loading.
		Assert.Contains("MessageLbl: Not enough affection.", Screen);
		Tap("OnClickSpcialRouteBtn");
		Assert.Empty(Sent("user_purchase"));
		Assert.False(Game.FindObject("LoadingObj").activeSelf);
		Assert.Contains("TurningPointPopup_Portrait(Clone)", Screen);
		Tap("OnClickToAdvanceBtn");
		ReadUntil("Well, see you around.");
		Assert.Empty(Sent("branch_open"));
	}

	[Fact]
	public void UnlockedTurningPointTakesTheSpecialRouteForFree()
	{
		Launch();
		// The branch is granted on the server after Launch and before the route is entered.
		Server.Users.Values.Single().Branches.Add("ren_heart");
		ToLoveSelect();
		Assert.Contains("MessageLbl: Your feelings have reached him.", Screen);
		Tap("OnClickSpcialRouteBtn");
		ReadUntil("I'm glad I met you.");
		var open = Sent("branch_open").Single();
		Assert.Equal("ren_heart", open["branch_id"]);
		// An already owned branch is opened with is_purchased 0.
		Assert.Equal("0", open["is_purchased"]);
	}

	[Fact]
	public void FinalChapterTurningPointSumsTheChaptersAffection()
	{
		EnterRoute("2", 2);
		// Chapter 1 carries 12 affection and chapter 2 carries 8, 20 in all. This route replaces
		// the server's copy after EnterRoute, before the story reaches the final turning point.
		var route = new System.Text.Json.Nodes.JsonObject
		{
			["id"] = 2, ["route_id"] = "2", ["chapter_id"] = "2", ["line"] = "0", ["special_branch"] = "0",
			["chapters"] = new System.Text.Json.Nodes.JsonArray(
				new System.Text.Json.Nodes.JsonObject { ["id"] = 1, ["max_good_feeling"] = 12, ["line"] = 0, ["is_finished"] = 1 },
				new System.Text.Json.Nodes.JsonObject { ["id"] = 2, ["max_good_feeling"] = 8, ["line"] = 0, ["is_finished"] = 0 }),
		};
		Player1.Routes["2"] = route;
		ReadUntil("FinalChapterTurningPointPopup(Clone)");
		Assert.Contains("MessageLbl: Your bond is strong enough.", Screen);
		Tap("OnClickSpcialRouteBtn");
		ReadUntil("Stay with me, Alex.");
		var open = Sent("branch_open").Single();
		Assert.Equal("ren_end", open["branch_id"]);
		Assert.Equal("1", open["is_route_branch"]);
	}

	[Fact]
	public void NameInputSavesTheNamesAndTheStoryGoesOn()
	{
		EnterRoute("2", 1, "2");
		ReadUntil("NameInputPopup(Clone)");
		Tap("type LastNameLbl Doe");
		Tap("type FirstNameLbl Jane");
		Tap("OnClickDecideBtn");
		Assert.Equal("Doe", Data.user_last_name);
		Assert.Equal("Jane", Data.user_first_name);
		Assert.Equal("Jane", Sent("user_update").Last()["first_name"]);
		ReadUntil("Doe Jane... I'll remember that.");
	}

	[Fact]
	public void AlbumTagOpensTheAlbum()
	{
		EnterRoute("2");
		ReadUntil("[1] Tea, please.");
		// When the button is hidden, Command returns a message instead of tapping. That is how the
		// missing third option is checked.
		Assert.Equal("SelectBtn3 is not shown", Game.Command("OnClickSelectBtn SelectBtn3"));
		Tap("OnClickSelectBtn SelectBtn2");
		ReadUntil("See you tomorrow.");
		// Option 2 passes an album tag: album a201 is reported once and added to the server user's
		// albums.
		Assert.Equal("a201", Sent("album_open").Single()["album_id"]);
		Assert.Contains("a201", Player1.Albums);
	}

	/// <summary>Route 2, scenario 2, past the turning point to the extra scenario popup.</summary>
	static void ToExtraScenario()
	{
		ToLoveSelect();
		Tap("OnClickToAdvanceBtn");
		ReadUntil("ExtraScenarioBuyPopup(Clone)");
		Assert.Contains("TitleLbl: A quiet evening", Screen);
	}

	[Fact]
	public void OwnedExtraScenarioPlaysAndReturnsOneStepOn()
	{
		Launch();
		Server.Users.Values.Single().ExtraScenarios.Add("201");
		ToExtraScenario();
		// This is where the story parked for the popup. After the extra scenario's last two taps,
		// the main story resumes one action past it, with its background restored.
		int parked = Data.action_index;
		Tap("YesBuy");
		Assert.Equal("extra_scenario_201", Data.extra_scenario_path);
		ReadUntil("A quiet evening, just for us.");
		ReadUntil("Thank you for staying.");
		Tap("OnPress true");
		Tap("OnPress true");
		Assert.False(Data.extra_scenario_on);
		Assert.Equal(parked + 1, Data.action_index);
		ReadUntil("The first chapter ends here.");
		Assert.Equal("bg_street.jpg", Talk.BackgourndTex.mainTexture.name);
	}

	[Fact]
	public void ExtraScenarioNotOwnedIsRefusedAndTheStoryGoesOn()
	{
		ToExtraScenario();
		// When the scenario is not owned, YesBuy closes the popup and leaves extra_scenario_go set
		// but extra_scenario_on clear. The main story then continues.
		Tap("YesBuy");
		Assert.DoesNotContain("ExtraScenarioBuyPopup", Screen);
		Assert.True(Data.extra_scenario_go);
		Assert.False(Data.extra_scenario_on);
		ReadUntil("The first chapter ends here.");
	}

	[Fact]
	public void EpilogueIsPlayedWhenOwnedAndNoGoesHome()
	{
		Launch();
		// Owning ren_end and extra scenario 202 lets the special route lead to the epilogue popup,
		// and lets YesBuy play it.
		Server.Users.Values.Single().RouteBranches.Add("ren_end");
		Server.Users.Values.Single().ExtraScenarios.Add("202");
		EnterRoute("2", 2);
		ReadUntil("FinalChapterTurningPointPopup(Clone)");
		Tap("OnClickSpcialRouteBtn");
		ReadUntil("EpiloguePopup(Clone)");
		Assert.Contains("TitleLbl: After the rain", Screen);
		Tap("YesBuy");
		ReadUntil("After the rain, the sky was clear.");

		// A second pass through the same turning point checks NoBuy: it returns to Home with
		// action_index reset to 0.
		EnterRoute("2", 2);
		ReadUntil("FinalChapterTurningPointPopup(Clone)");
		Tap("OnClickSpcialRouteBtn");
		ReadUntil("EpiloguePopup(Clone)");
		Tap("NoBuy");
		Assert.Equal("Home", UnityEngine.Player.ActiveScene);
		Assert.Equal(0, Data.action_index);
	}

	[Fact]
	public void NormalEndRestartsOrGoesHome()
	{
		EnterRoute("2", 2);
		ReadUntil("FinalChapterTurningPointPopup(Clone)");
		Tap("OnClickToAdvanceBtn");
		ReadUntil("NormalEndPopup(Clone)");
		Tap("OnClickYesBtn");
		Assert.Equal("0", Sent("route_update").Last()["line"]);
		Assert.Equal("Adventure", UnityEngine.Player.ActiveScene);
		Assert.StartsWith("The festival is tonight.", Line);

		ReadUntil("FinalChapterTurningPointPopup(Clone)");
		Tap("OnClickToAdvanceBtn");
		ReadUntil("NormalEndPopup(Clone)");
		Tap("OnClickNoBtn");
		Assert.Equal("Home", UnityEngine.Player.ActiveScene);
		Assert.Contains("page: HomePage(Clone)", Screen);
	}

	[Fact]
	public void KaisInStoryHomeReportsRouteFour()
	{
		EnterRoute("4");
		// Route 4 is stored as route_id 8 in Data, yet the home button reports it as route 4.
		Assert.Equal("8", Data.route_id);
		Tap("OnClickHomeBtn");
		Assert.Equal("4", Sent("route_update").Single()["route_id"]);
	}

	[Fact]
	public void ScenarioEndsLeadToTheNextFileChapterOrHome()
	{
		// Three ends are checked in turn. The end of scenario 1 leads to scenario 2. The end of
		// chapter 1 leads to chapter 2 and reports chapter 1 finished. The end of route 4 shows
		// the coming-soon message, and OK goes home.
		EnterRoute("2");
		ReadUntil("[1] Tea, please.");
		Tap("OnClickSelectBtn SelectBtn1");
		ReadUntil("By the way, what should I call you?");
		Assert.Equal("2", Data.scenario_id);

		EnterRoute("2", 1, "2");
		ReadUntil("NameInputPopup(Clone)");
		Tap("OnClickDecideBtn");
		ReadUntil("TurningPointPopup_Portrait(Clone)");
		Tap("OnClickToAdvanceBtn");
		ReadUntil("ExtraScenarioBuyPopup(Clone)");
		Tap("NoBuy");
		ReadUntil("The festival is tonight.");
		Assert.Equal(2, Data.chapter_index);
		Assert.Contains(Sent("route_update"), f => f.ContainsKey("is_finished") && f["is_finished"] == "1" && f["chapter_id"] == "1");

		EnterRoute("4");
		ReadUntil("You chose me? Then let's begin.");
		ReadUntil("MessageLbl: The next chapter is coming soon.");
		Tap("OnClickOKBtn");
		Assert.Contains("page: HomePage(Clone)", Screen);
	}

	[Fact]
	public void PrologueEndSetsReadPrologueAndMovesToRouteTwo()
	{
		Launch();
		Tap("OnClickStartBtn");
		// Prologue taps are free: the hearts after the prologue equal those before it.
		int hearts = Data.tap_stamina;
		ReadUntil("That was how it all began.");
		Tap("OnPress true");
		Tap("OnPress true");
		Assert.Equal("Home", UnityEngine.Player.ActiveScene);
		Assert.True(Data.read_prologue);
		Assert.Equal("2", Data.route_id);
		Assert.Equal(hearts, Data.tap_stamina);
	}

	[Fact]
	public void GoChapterJumpsToTheLabelAndRouteEndGoesHome()
	{
		EnterRoute("3");
		ReadUntil("Let's skip ahead.");
		ReadUntil("We jumped to chapter two.");
		Assert.Equal(2, Data.chapter_index);
		Assert.DoesNotContain("This line is skipped.", Line);
		// Taps at most three times, stopping as soon as the scene is no longer Adventure.
		for (int i = 0; i < 3 && UnityEngine.Player.ActiveScene == "Adventure"; i++) { Tap("OnPress true"); }
		Assert.Equal("Home", UnityEngine.Player.ActiveScene);
		Assert.True(Data.read_route);
	}

	[Fact]
	public void OutOfHeartsShowsTheTeaserCountdownAndShop()
	{
		EnterRoute("2");
		// Ten hearts and no extra hearts mean that one story tap spends the last 10.
		Data.tap_stamina = 10;
		Data.extra_tap_stamina = 0;
		ReadUntil("After school, the street was quiet.");
		Tap("OnPress true");
		Assert.Equal(0, Data.tap_stamina);
		// The teaser holds the next line but stays inactive while the out-of-hearts popup shows.
		// The BGM keeps playing, and the countdown must read 23:59 with any seconds.
		NextStoryEffectCtrl teaser = Talk.NextStoryEffectCtrlCom;
		Assert.StartsWith("Hey, Alex.", teaser.TextLbl1.text);
		Assert.False(teaser.gameObject.activeSelf);
		Assert.Equal("bgm_daily", SoundManager.Instance.gameObject.GetComponents<AudioSource>()[0].clip.name);
		Assert.Contains("popups: heartDisappearedPopup(Clone)", Screen);
		Assert.Matches("AtTimeLbl: 23:59:[0-9][0-9]", Screen);
		Assert.True(Talk.CommandPnl.activeSelf);
		Tap("OnClickGoShopBtn");
		Assert.Contains("popups: ShopPopup_Portrait(Clone)", Screen);
		Tap("OnClickCloseBtn");
		// Once the shop is closed, another story tap with no hearts opens the shop again.
		Tap("OnPress true");
		Assert.Contains("popups: ShopPopup_Portrait(Clone)", Screen);
	}

	[Fact]
	public void OutOfHeartsBeforeAnyBgmOpensTheCountdown()
	{
		EnterRoute("2", 1, "2");
		Data.tap_stamina = 10;
		Data.extra_tap_stamina = 0;
		ReadUntil("heartDisappearedPopup(Clone)");
		Assert.Matches("AtTimeLbl: 23:59:[0-9][0-9]", Screen);
	}

	[Fact]
	public void ResumeAfterTheLastLineGoesOnToTheNextScenario()
	{
		EnterRoute("2");
		ReadUntil("[1] Tea, please.");
		Tap("OnClickSelectBtn SelectBtn1");
		ReadUntil("See you tomorrow.");
		// One tap past the last line of scenario 1 before going home, so the resume must start
		// scenario 2.
		Tap("OnPress true");
		Tap("OnClickHomeBtn");
		Tap("OnClickStartBtn");
		ReadUntil("By the way, what should I call you?");
		Assert.Equal("2", Data.scenario_id);
	}

	[Fact]
	public void InStoryMenuOpensClosesByItselfAndOpensItsPopups()
	{
		EnterRoute("2");
		// The menu shows both heart pools: 300 normal and +100 extra.
		Assert.Contains("MenuContents/StaminaLbl: 300", Screen);
		Assert.Contains("MenuContents/ExHeartLbl: +100", Screen);
		Transform window = GameObject.Find("MenuContents").GetComponent<MenuContentsCtrl>().MenuWindowTra;
		Tap("OnClickMenuBtn");
		// Tapping the menu moves the window to y -300. After five seconds of game time it is back
		// at 0 without another tap.
		Assert.Equal(-300f, window.localPosition.y);
		Game.Run(5f);
		Assert.Equal(0f, window.localPosition.y);

		foreach (var (button, popup) in new[] { ("OnClickCollectionBtn", "CollectionPopup"), ("OnClickShopBtn", "ShopPopup_Portrait"), ("OnClickSupportBtn", "SupportPopup_Portrait"), ("OnClickChapterBtn", "ChapterPopup") })
		{
			Tap(button);
			Assert.Contains("popups: " + popup + "(Clone)", Screen);
		}

		// With extra_scenario_go set, the menu's buy button opens the extra scenario popup. Once
		// epilogue_flg is also set, it opens the epilogue popup instead.
		Data.extra_scenario_go = true;
		Game.Run(0.1f);
		Tap("OnClickExtraScenarioBuy");
		Assert.Contains("popups: ExtraScenarioBuyPopup(Clone)", Screen);
		Data.epilogue_flg = true;
		Tap("OnClickExtraScenarioBuy");
		Assert.Contains("popups: EpiloguePopup(Clone)", Screen);

		// Going home from the in-story menu reports the route with is_finished 0.
		Game.Run(6f);
		Tap("OnClickHomeBtn");
		Assert.Equal("Home", UnityEngine.Player.ActiveScene);
		Assert.Equal("0", Sent("route_update").Last()["is_finished"]);
	}
}
