/*
 * Runs end-to-end checks of the app's boot path through the GameTest base. Each test launches the
 * game against Server, then reads the rendered Screen dump, the saved Data, the forms recorded by
 * Sent and the files under Application.persistentDataPath. The tests cover first and later
 * launches, start-up JSON version handling, and the maintenance, forced-update, offline and
 * damaged-save branches. They also cover the title's start and repair buttons, the login panel,
 * push-token reporting and how PageController and PopupController replace their instances. Several
 * tests launch more than once in a row, so what one Launch saves (PlayerPrefs, downloaded files,
 * Server users) is what the next Launch reads.
 */
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
	/// <summary>
	/// Every test here expects Server to hold exactly one user after launching, so Single throws if
	/// a launch created none or a second one.
	/// </summary>
	User OnlyUser { get { return Server.Users.Values.Single(); } }

	[Fact]
	public void FirstLaunchReachesTheTitleWithTheServersIds()
	{
		Launch();
		// On a first launch no user id is saved yet, so the first start_up request carries an
		// empty uid, and the server-created user's Id ends up in Data.user_id.
		Assert.Equal(string.Empty, Sent("start_up")[0]["uid"]);
		Assert.Equal(OnlyUser.Id, Data.user_id);
		// A new user starts with 300 hearts and 100 extra hearts, and reaching the title reports
		// the tracking event exactly once.
		Assert.Equal(300, Data.tap_stamina);
		Assert.Equal(100, Data.extra_tap_stamina);
		Assert.Equal("arrived_at_top", Sent("tutorial_traking").Single()["tracking_id"]);
		// The album pictures are already downloaded when the title shows; a missing file fails
		// with its own name as the message.
		foreach (string album in new[] { "a201", "a201_m", "a202", "a202_m", "x201", "x201_m" }) { Assert.True(File.Exists(Application.persistentDataPath + "/resource/texture/album/" + album + ".jpg"), album); }
		// Screen is read once into a local, so all four checks look at the same dump of page,
		// label texts as "name: text" and textures as "name [texture]".
		string screen = Screen;
		Assert.Contains("page: TitlePage(Clone)", screen);
		Assert.Contains("UserIdLbl: UserID:" + OnlyUser.Uid, screen);
		Assert.Contains("AppVerLbl: Ver:1.0.0", screen);
		Assert.Contains("AppNameTexture [EnTitle]", screen);
	}

	[Fact]
	public void LaterLaunchReadsTheSaveAndOpensTitleOrTutorial()
	{
		Launch();
		// Changing the server-side heart count between launches shows that a later launch takes
		// tap_stamina from the server (120), and its start_up now sends the saved uid.
		OnlyUser.Heart = 120;
		Launch();
		Assert.Equal(OnlyUser.Id, Sent("start_up")[1]["uid"]);
		Assert.Equal(120, Data.tap_stamina);
		Assert.Contains("page: TitlePage(Clone)", Screen);

		// With the prologue saved as read, the next launch opens the tutorial page instead of the
		// title.
		Data.read_prologue = true;
		GameDataManager.SaveData();
		Launch();
		Assert.Contains("page: TutorialPage(Clone)", Screen);
		Assert.Contains("DownText: Welcome to the academy.", Screen);

		// Server is disposed before this launch, yet tap_stamina still reads 50, so the value
		// comes from the saved data and not from a server reply.
		Data.tap_stamina = 50;
		GameDataManager.SaveData();
		Server.Dispose();
		Launch();
		Assert.Equal(50, Data.tap_stamina);
	}

	[Fact]
	public void StartUpDataWithoutTheForcedVersionForcesNoUpdate()
	{
		Launch();
		// Renaming the forced-version key in a copy of the current start-up JSON removes it, and
		// ForcedUpdate must then read false.
		GameDataManager.SetStartUpJson(new JSONObject(GameDataManager.start_up_json.ToString().Replace("forced_update_bundle_version_android", "unknown")));
		Assert.False(GameDataManager.ForcedUpdate);
	}

	[Fact]
	public void RaisedRouteBuildVersionMarksTheRoutesWhoseFilesChanged()
	{
		Launch();
		// Raising route_build_version from 1 to 2 and one file's ver query from 1 to 2 starts a
		// new version check; the routes that use that file, here 2, 3 and 4, land in
		// route_version_up_list.
		string raised = GameDataManager.start_up_json.ToString().Replace("\"route_build_version\":1", "\"route_build_version\":2");
		GameDataManager.SetStartUpJson(new JSONObject(raised.Replace("bg_street.jpg?ver=1", "bg_street.jpg?ver=2")));
		// FinishVersionCheck is awaited before the list is read, because the check runs over
		// several frames.
		Until(() => GameDataManager.FinishVersionCheck);
		Assert.Equal(new[] { "2", "3", "4" }, Data.route_version_up_list.OrderBy(r => r));

		// A folder of the old layout without the current one beside it is removed.
		Assert.False(Directory.Exists(Application.persistentDataPath + "/routes/"));
		// The folder is created only after the assertion above, so it stands alone; raising the
		// build version to 3 runs another check, which then removes it.
		Directory.CreateDirectory(Application.persistentDataPath + "/route/");
		GameDataManager.SetStartUpJson(new JSONObject(raised.Replace("\"route_build_version\":2", "\"route_build_version\":3")));
		Until(() => GameDataManager.FinishVersionCheck);
		Assert.False(Directory.Exists(Application.persistentDataPath + "/route/"));
	}

	[Fact]
	public void MaintenanceOpensItsPopupOnceAndItsButtonQuits()
	{
		// The mode is set before Launch, so the first start-up reply already carries it.
		Server.Options.Mode = "maintenance";
		Launch();
		// One more second of game time must not open the popup again: exactly one
		// MaintenancePopupCtr may exist across all scene roots.
		Game.Run(1f);
		Assert.Single(Player.SceneRoots.SelectMany(r => r.GetComponentsInChildren<MaintenancePopupCtr>()));
		// The popup's button opens the maintenance page and also requests a quit.
		Tap("OnCLickBtn");
		Assert.Contains("http://elsatec.jp/otome/sweetromance/index.html", Player.OpenedUrls);
		Assert.True(Player.QuitRequested);
	}

	[Fact]
	public void ForcedUpdateShowsTheStoreMessage()
	{
		Server.Options.Mode = "forced_update";
		Launch();
		// The expected label holds a literal backslash followed by n, not a line break, and the
		// title page must never open behind the popup.
		Assert.Contains("MessageLbl: A new version is out.\\nPlease update the app from the store.", Screen);
		Assert.DoesNotContain("TitlePage", Screen);
		// OK opens the store page but, unlike the offline and maintenance popups, leaves the app
		// running.
		Tap("OnClickOKBtn");
		Assert.Contains("https://play.google.com/store/apps/details?id=jp.oblarex.c01a002", Player.OpenedUrls);
		Assert.False(Player.QuitRequested);
	}

	[Fact]
	public void UnreachableServerShowsTheMessageAndOkQuits()
	{
		// With Server gone before the first launch, start-up cannot reach it, and the
		// communication message is shown; OK then quits.
		Server.Dispose();
		Launch();
		Assert.Contains("MessageLbl: Communication with the server is unstable.", Screen);
		Tap("OnClickOKBtn");
		Assert.True(Player.QuitRequested);
	}

	[Fact]
	public void DamagedSaveShowsTheClashPopup()
	{
		Launch();
		// A single space is not valid saved data, so the next launch shows the clash popup with no
		// page under it, as the empty page name in the dump shows.
		PlayerPrefs.SetString(NoahSystemManager.GAME_DATA, " ");
		Launch();
		Assert.Contains("page:  | popups: GameDataClashPopup(Clone)", Screen);
		Assert.Contains("MessageLbl: The game data is damaged.", Screen);
		Assert.Contains("MailBtnLbl: Contact Us", Screen);
		Tap("OnClickMailBtn");
		Assert.StartsWith("mailto:support_en@mail.example?subject=", Player.OpenedUrls.Last());
		Tap("OnClickQuitBtn");
		Assert.True(Player.QuitRequested);
	}

	[Fact]
	public void TitleStartPlaysThePrologueOrOpensHome()
	{
		// Game.Start is used instead of Launch so frames can be stepped by hand: BootProcess is
		// still true on the title, and the start tap reaches the Home scene one frame later.
		Game.Start();
		Until(() => Screen.Contains("TitlePage(Clone)"));
		Player.Frame();
		Assert.True(GameManager.BootProcess);
		Assert.Null(Game.Tap("OnClickStartBtn"));
		Player.Frame();
		Assert.Equal("Home", Player.ActiveScene);

		// Once the Home scene settles, the next start tap enters Adventure, and route 1's English
		// chapter 1 scenario has been downloaded by then.
		Game.Settle();
		Tap("OnClickStartBtn");
		Assert.Equal("Adventure", Player.ActiveScene);
		Assert.True(File.Exists(Application.persistentDataPath + "/routes/1/chapters/1/en/scenario_1.txt"));

		// With both the prologue and the tutorial saved as read, a new launch's start tap goes
		// straight to the home page.
		Data.read_prologue = true;
		Data.read_tutorial = true;
		GameDataManager.SaveData();
		Launch();
		Tap("OnClickStartBtn");
		Assert.Contains("page: HomePage(Clone)", Screen);
	}

	[Fact]
	public void ResourceRepairDeletesTheDownloadsAndReloadsHome()
	{
		// The repair button first asks for confirmation; cancelling closes AppQuitPopup without
		// deleting anything.
		Launch();
		Tap("OnResourceRepairBtn");
		Assert.Contains("popups: AppQuitPopup(Clone)", Screen);
		Tap("OnCLickCancelBtn");
		Assert.DoesNotContain("AppQuitPopup", Screen);

		Tap("OnResourceRepairBtn");
		string album = Application.persistentDataPath + "/resource/texture/album/a201.jpg";
		Player.Frame();
		// Confirming deletes the downloaded album file at once, while the saved game data in
		// PlayerPrefs is kept.
		Assert.True(Game.Tap("OnClickOKBtn") == null && !File.Exists(album));
		Assert.NotEqual(string.Empty, PlayerPrefs.GetString(NoahSystemManager.GAME_DATA));
		// After settling, the title is back with no popup, and the next start downloads resources
		// again, the adventure background bg_room.jpg among them.
		Game.Settle();
		Assert.Contains("page: TitlePage(Clone) | popups: \n", Screen);
		Tap("OnClickStartBtn");
		Assert.True(File.Exists(Application.persistentDataPath + "/resource/texture/adventure/background/bg_room.jpg"));
	}

	[Fact]
	public void LoginPanelSwitchesItsPanelsAndCloses()
	{
		Launch();
		// The login popup shows the user's Uid; the select, sign-up and sign-in panels are looked
		// up once, and the checks follow only their active flags.
		Tap("OnClickUserLoginBtn");
		Assert.Contains("UserSelectPopObj/UserIdLbl: User ID : " + OnlyUser.Uid, Screen);
		GameObject select = Game.FindObject("UserSelectPopObj"), signUp = Game.FindObject("SignUpPopObj"), signIn = Game.FindObject("SignInPopObj");
		Tap("OnClickSignUpBtn");
		Assert.True(signUp.activeSelf && !select.activeSelf);
		// The second word of the tap picks the panel whose button is pressed, since more than one
		// panel has a back or OK button.
		Tap("OnClickBackBtn SignUpPopObj");
		Assert.True(!signUp.activeSelf && select.activeSelf);
		Tap("OnClickSignInBtn");
		Assert.True(signIn.activeSelf);
		Tap("OnClickOkBtn SignInPopObj");
		Assert.False(signIn.activeSelf);
		Tap("OnClickCloseBtn");
		Assert.DoesNotContain("UserLoginPopup", Screen);
	}

	[Fact]
	public void PushTokenSendsTheProfile()
	{
		Launch();
		// A new push token sends a user_update form that carries the token together with the
		// profile names, the uid and the current route id, here "1".
		Tap("SetRegistrationToken token-1");
		var form = Sent("user_update").Single();
		Assert.Equal("token-1", form["registration_id"]);
		Assert.Equal("Smith", form["last_name"]);
		Assert.Equal("Alex", form["first_name"]);
		Assert.Equal(OnlyUser.Id, form["uid"]);
		Assert.Equal("1", form["route_id"]);
	}

	[Fact]
	public void PagesAndPopupsOpenFromPrefabsAndReplaceThePreviousOne()
	{
		Launch();
		// Asking for the same page twice builds a second instance and destroys the first, which
		// compares equal to null after the frame, as destroyed Unity objects do.
		LorvitiaBasePage first = PageController.CallPage(PageController.ePage.TitlePage);
		LorvitiaBasePage second = PageController.CallPage(PageController.ePage.TitlePage);
		// Likewise, AppQuitPopup replaces the MessagePopup opened just before it and becomes
		// CurrentPopup.
		LorvitiaBasePopup message = PopupController.CallPopup(PopupController.ePopup.MessagePopup, new System.Collections.Hashtable { { "message_text", "hi" } });
		LorvitiaBasePopup quit = PopupController.CallPopup(PopupController.ePopup.AppQuitPopup);
		Player.Frame();
		Assert.True(first == null && second != null && message == null && quit != null);
		Assert.Same(quit, PopupController.CurrentPopup);
		// While that popup is current, a request for SharePopup returns null, and the dump still
		// shows only the quit popup over the title.
		Assert.Null(PopupController.CallPopup(PopupController.ePopup.SharePopup));
		Assert.Contains("page: TitlePage(Clone) | popups: AppQuitPopup(Clone)", Screen);
	}
}
