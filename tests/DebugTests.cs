/*
 * Exercises the debug tools that appear on the development server: the fanned-out debug menu and
 * its panels, the debug popup's heart, affection and jump controls, and the settings panel's save
 * and delete. It also covers unlocking bonus scenarios, the memory readouts, the story-scene debug
 * overlay, the log viewer and the ad button. Every test runs with the BeforeHome hook from the
 * constructor, so the server choice and debug flags are in place before the game reaches home.
 * Menu looks up the DebugMenuCtr again each time it is read.
 */
using System;
using System.IO;
using System.Linq;
using AudienceNetwork;
using Alleren.Adventure;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The development server's debug tools.</summary>
public class DebugTests : GameTest
{
	static DebugMenuCtr Menu { get { return Game.FindObject("DebugMenu").GetComponent<DebugMenuCtr>(); } }

	/// <summary>The tools show only on the development server, which these tests select themselves.</summary>
	public DebugTests()
	{
		// xUnit builds a new class instance for every test, so this hook is set again for each
		// one.
		BeforeHome = () =>
		{
			NoahSystemManager.CurrentServer = NoahSystemManager.eServer.DEV_SERVER;
			NoahSystemManager.SetDebugFlag(NoahSystemManager.FlagType.HOME, true);
			NoahSystemManager.SetDebugFlag(NoahSystemManager.FlagType.ADVENTURE, true);
		};
	}

	[Fact]
	public void DebugMenuFansItsButtonsAndTogglesItsPanels()
	{
		Launch();
		Tap("OnClickMainBtn");
		Assert.Contains("popups: DebugPopup(Clone)", Screen);
		// The buttons are collected in child order, so index i is the i-th button around the fan.
		Transform[] buttons = Enumerable.Range(0, Menu.BtnsTrans.childCount).Select(i => Menu.BtnsTrans.GetChild(i)).ToArray();
		// The first button's distance from the menu centre is the radius that every other button
		// must match within 0.01, and it must exceed 60.
		float radius = (float)Math.Sqrt(buttons[0].localPosition.x * buttons[0].localPosition.x + buttons[0].localPosition.y * buttons[0].localPosition.y);
		Assert.True(radius > 60f);
		for (int i = 0; i < buttons.Length; i++)
		{
			Vector3 p = buttons[i].localPosition;
			Assert.True(buttons[i].gameObject.activeSelf);
			Assert.InRange(Math.Sqrt(p.x * p.x + p.y * p.y), radius - 0.01, radius + 0.01);
			// Each button must sit i·π/4 around from button 0. IEEERemainder folds the difference
			// into −π..π, so a wrap-around such as −π/4 for i = 7 gives −π/4 − 7π/4 = −2π, which
			// folds to 0 and passes.
			double turn = Math.Atan2(p.y, p.x) - Math.Atan2(buttons[0].localPosition.y, buttons[0].localPosition.x);
			Assert.InRange(Math.IEEERemainder(turn - i * Math.PI / 4, 2 * Math.PI), -1e-3, 1e-3);
		}

		// The SettingPopup and SlackPopup panels are exclusive: opening one hides the other, and
		// tapping the same button again closes it.
		GameObject setting = Game.FindObject("SettingPopup"), slack = Game.FindObject("SlackPopup");
		Tap("OnClickSettingBtn SettingPopup");
		Assert.True(setting.activeSelf);
		Tap("OnClickSlackBtn SlackPopup");
		Assert.True(slack.activeSelf && !setting.activeSelf);
		Tap("OnClickSlackBtn SlackPopup");
		Assert.False(slack.activeSelf);

		// A second main tap closes the popup and hides the fanned buttons; the power button then
		// returns to the title.
		Tap("OnClickMainBtn");
		Assert.DoesNotContain("DebugPopup", Screen);
		Assert.False(buttons[0].gameObject.activeSelf);
		Tap("OnClickPowerBtn");
		Assert.Contains("page: TitlePage(Clone)", Screen);
	}

	[Fact]
	public void DebugPopupEditsHeartsAndAffectionAndJumps()
	{
		Launch();
		Data.route_id = "2";
		Tap("OnClickMainBtn");
		// The label starts at 300 hearts, zeroing sets tap_stamina to 0, the add button brings the
		// label back to 300, and one affection tap reads 1 after route_id was set to 2.
		Assert.Contains("DebugPopup(Clone)/heartLbl: heart : 300", Screen);
		Tap("OnClickZeroheartBtn");
		Assert.Equal(0, Data.tap_stamina);
		Tap("OnClickAddheartBtn");
		Assert.Contains("DebugPopup(Clone)/heartLbl: heart : 300", Screen);
		Tap("OnClickAddGoodFeelingBtn");
		Assert.Contains("GoodFeelingLbl: good feeling : 1", Screen);

		Tap("type InputChapterIdLbl 2");
		Tap("type InputLineIdLbl 0");
		AdditionalResourceLoader.Instance.Load("2", false);
		Game.Settle();
		Tap("OnClickUpdateBtn");
		Assert.Equal("Adventure", UnityEngine.Player.ActiveScene);
		Assert.Equal(2, Data.chapter_index);

		// Deleting resource data removes the downloaded routes folder and requests a quit.
		Tap("OnClickMainBtn");
		Tap("OnClickMainBtn");
		Tap("OnClickDeleteResourceData");
		// GetDirectoryName on the path plus a trailing slash returns the path itself, so this
		// checks persistentDataPath/routes.
		Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(Application.persistentDataPath + "/"), "routes")));
		Assert.True(UnityEngine.Player.QuitRequested);
	}

	[Fact]
	public void DebugSettingsSaveReportAndReload()
	{
		Launch();
		Tap("OnClickMainBtn");
		Tap("OnClickSettingBtn SettingPopup");
		// The setting panel is prefilled from Data. Each typed value is applied through its
		// InputField handler, and saving writes both values to Data, sends one route_update with
		// route 3 and 120 hearts, and returns to the title.
		Assert.Contains("SettingPopup/Heart_Input_Text: 300", Screen);
		Tap("type Heart_Input 120");
		Tap("InputField_Heart");
		Tap("type RouteID_Input 3");
		Tap("InputField_RouteID");
		Tap("OnClickSaveBtn");
		Assert.Equal(120, Data.tap_stamina);
		Assert.Equal("3", Data.route_id);
		var sent = Sent("route_update").Single();
		Assert.Equal(("3", "120"), (sent["route_id"], sent["heart"]));
		Assert.Contains("page: TitlePage(Clone)", Screen);

		Tap("OnClickMainBtn");
		Tap("OnClickSettingBtn SettingPopup");
		// The delete button leaves an empty string as the saved game data in PlayerPrefs.
		Tap("OnClickDeleteBtn");
		Assert.Equal(string.Empty, PlayerPrefs.GetString(NoahSystemManager.GAME_DATA));
	}

	[Fact]
	public void ExtraScenarioUnlockListsEveryExtraAndMarksItBought()
	{
		Launch();
		Tap("OnClickMainBtn");
		// The purchase panel lists each bonus scenario under its id with its title and route; the
		// bought-marker Image starts hidden for 201.
		Tap("OnClickPurchaseBtn PurchasePopup");
		Assert.Contains("PurchasePopup/SetParentTns/201/Assets/TitleText: A quiet evening", Screen);
		Assert.Contains("PurchasePopup/SetParentTns/202/Assets/RouteText: Route:2", Screen);
		Assert.False(Game.FindObject("201").transform.Find("Image").gameObject.activeSelf);
		// Buying 201 sends its id in a route_update, shows the marker, relabels the button and
		// records the purchase on the server-side user.
		Tap("OnClickBuyBtn 201");
		Assert.Equal("201", Sent("route_update").Single()["extra_scenario_id"]);
		Assert.True(Game.FindObject("201").transform.Find("Image").gameObject.activeSelf);
		Assert.Contains("201/Assets/BuyBtn/Text: 購\\n入\\n済", Screen);
		Assert.Contains("201", Server.Users.Values.Single().ExtraScenarios);
	}

	[Fact]
	public void MemoryLogShowsUsedAndTotalMemory()
	{
		Launch();
		// Both readouts must show used/total with a whole percentage, in KB for Mono and MB for
		// the total.
		Text mono = Game.FindObject("Mono").GetComponent<Text>();
		Assert.Matches(@"^Mono: \d+/\d+KB\(\d+%\)$", mono.text);
		Assert.Matches(@"^Total: \d+/\d+MB\(\d+%\)$", Game.FindObject("Total").GetComponent<Text>().text);
	}

	[Fact]
	public void StoryDebugOverlaySkipsOneStepAFramePayingHearts()
	{
		// Two presses advance the story; the step reached is kept to show that opening and closing
		// the debug popup from the overlay button leaves the story where it was.
		EnterRoute("2");
		Tap("OnPress true");
		Tap("OnPress true");
		int step = GameObject.Find("TalkSystem").GetComponent<TalkSystem>().m_sCurAction;
		Assert.Contains("[gui] [button] debug popup", Screen);
		Tap("gui debug popup");
		Assert.Contains("popups: DebugPopup(Clone)", Screen);
		Tap("OnClickCloseBtn");
		Assert.Equal(step, GameObject.Find("TalkSystem").GetComponent<TalkSystem>().m_sCurAction);
		// Turning skip on, pressing once and running four frames must advance at least two steps
		// and spend hearts, and the overlay button must then offer skip off.
		int hearts = Data.tap_stamina;
		UnityEngine.GUI.Tap("skip on");
		UnityEngine.Player.Frame();
		Game.Tap("OnPress", "true");
		for (int i = 0; i < 4; i++) { UnityEngine.Player.Frame(); }
		Assert.True(GameObject.Find("TalkSystem").GetComponent<TalkSystem>().DEBUG_SKIP);
		Assert.Contains("[gui] [button] skip off", Screen);
		Assert.True(GameObject.Find("TalkSystem").GetComponent<TalkSystem>().m_sCurAction >= step + 2);
		Assert.True(Data.tap_stamina < hearts);
	}

	[Fact]
	public void LogViewerDrawsThroughReporter()
	{
		Launch();
		// Reporter draws its log box with GUI from the first launch; the dump lists it as a gui
		// box entry.
		Assert.Contains("[gui] [box] Reporter: ", Screen);
	}

	[Fact]
	public void DebugMenuShowsAFacebookAd()
	{
		ToHome();
		// The count is compared with its value before the tap, not with 1, so earlier shows do not
		// matter.
		int shown = InterstitialAd.ShownCount;
		Tap("OnClickFaceBookAdsBtn");
		Assert.Equal(shown + 1, InterstitialAd.ShownCount);
	}
}
