/*
 * Drives the home page and everything opened from it through the GameTest base: heart and route
 * display, and the heart-recovery and expired-sign-in checks made on resume. It also covers
 * starting or choosing a route, the main and settings menus, sound, language, chapter select,
 * collection, news, support, the present box, the review prompt, the tutorial, messages and the
 * banner. Most tests call ToHome, tap by handler name, and read the results from Screen, Data,
 * Sent forms, PlayerPrefs, opened URLs and the files under persistentDataPath. Player1 and Home
 * are looked up on every read, so they follow a rebuilt page or a new launch.
 */
using System.IO;
using System.Linq;
using Alleren.Lib;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>The home page (HomePageCtr), its menus and popups.</summary>
public class HomeTests : GameTest
{
	User Player1 { get { return Server.Users.Values.Single(); } }

	static HomePageCtr Home { get { return GameObject.Find("HomePage(Clone)").GetComponent<HomePageCtr>(); } }

	[Fact]
	public void HomePageShowsHeartsRouteProgressAndBadges()
	{
		ToHome();
		string screen = Screen;
		// A new user shows 300 hearts plus 100 extra hearts, route 1's character at chapter 1,
		// three unclaimed presents and unread news.
		Assert.Contains("HomePage(Clone)/Heart: 300", screen);
		Assert.Contains("HomePage(Clone)/ExHeart: +100", screen);
		Assert.Contains("HomePage(Clone)/MaxHeartLbl: 300", screen);
		Assert.Contains("HomePage(Clone)/RouteNameLbl: Ren", screen);
		Assert.Contains("HomePage(Clone)/RouteCharaTex [RouteChara1]", screen);
		Assert.Contains("HomePage(Clone)/BurnerTex [Burners2]", screen);
		Assert.Contains("HomePage(Clone)/ChapterProgress_Lbl: Chapter 1", screen);
		Assert.Contains("PresentBtn/Notifier/Label: 3", screen);
		Assert.True(Home.NewsNewMarkObj.activeSelf);
		Assert.Equal(0.025f, Home.ChapterProgress_BarTex.fillAmount);
		Assert.True(Home.FacebookLoginBtnObj.activeSelf);

		// The heart label follows Data within 0.1 s of game time, without the page being reopened.
		Data.tap_stamina = 250;
		Game.Run(0.1f);
		Assert.Contains("HomePage(Clone)/Heart: 250", Screen);

		// With the server-side user marked as signed in, a pause and resume followed by rebuilding
		// the page hides the sign-in button.
		Player1.FacebookId = "fb";
		Player1.FacebookSignedIn = true;
		Tap("pause");
		Tap("resume");
		PageController.CallPage(PageController.ePage.HomePage);
		Game.Settle();
		Assert.False(Home.FacebookLoginBtnObj.activeSelf);
	}

	[Fact]
	public void HeartRecoveryCheckTakesTheServersHeartsAndApologises()
	{
		ToHome();
		// ForceHeart makes the resume check return the server's counts. The client adopts 280 and
		// 80, reports its own 300 as heart_before and 280 as heart_after, and shows the apology.
		Server.Options.ForceHeart = true;
		Player1.Heart = 280;
		Player1.ExtraHeart = 80;
		Tap("pause");
		Tap("resume");
		Assert.Equal((280, 80), (Data.tap_stamina, Data.extra_tap_stamina));
		Assert.Equal(("300", "280"), (Sent("users_report_recover_heart").Single()["heart_before"], Sent("users_report_recover_heart").Single()["heart_after"]));
		Assert.Contains("MessageLbl: We are sorry for the trouble.\\nYour hearts have been restored.", Screen);
	}

	[Fact]
	public void SignedOutFacebookAccountAsksToSignInAgain()
	{
		ToHome();
		// An account with a Facebook id but a signed-out session sets facebook_token_out on
		// resume; OK clears the flag and opens the data-inheritance popup.
		Player1.FacebookId = "fb";
		Server.Options.FacebookSignedOut = true;
		Tap("pause");
		Tap("resume");
		Assert.True(Data.facebook_token_out);
		Assert.Contains("MessageLbl: Your Facebook sign-in has expired.", Screen);
		Tap("OnClickOKBtn");
		Assert.Contains("popups: DataInheritancePopup(Clone)", Screen);
		Assert.False(Data.facebook_token_out);
	}

	[Fact]
	public void StartBtnDownloadsTheRouteAndContinuesAtTheSavedPosition()
	{
		ToHome();
		// With action_index 4 saved, the start tap adds exactly one LoadEnd handler, downloads
		// route 2's chapter 1 scenario and resumes the talk at action 5, one past the saved index.
		Data.action_index = 4;
		Assert.Null(Game.Tap("OnClickStartBtn"));
		Assert.Single(AdditionalResourceLoader.Instance.LoadEnd.GetInvocationList());
		Game.Settle();
		Assert.Equal("Adventure", UnityEngine.Player.ActiveScene);
		Assert.True(File.Exists(Application.persistentDataPath + "/routes/2/chapters/1/en/scenario_1.txt"));
		Assert.Equal(5, GameObject.Find("TalkSystem").GetComponent<Alleren.Adventure.TalkSystem>().m_sCurAction);
	}

	[Fact]
	public void RouteChoiceStoresTheRouteAndTheHomePageFollows()
	{
		ToHome();
		// The arrows cycle the routes: one left tap from the current route shows route 1, and
		// three right taps reach route 4. OK saves "4", resets action_index from 7 to 0, and the
		// home page shows the new route.
		Data.action_index = 7;
		Tap("ChooseRouteBtn");
		Tap("OnCLickLeftArrowBtn");
		Assert.Contains("RouteNameLbl: Ren", Screen);
		Tap("OnCLickRightArrowBtn");
		Tap("OnCLickRightArrowBtn");
		Tap("OnCLickRightArrowBtn");
		Assert.Contains("RouteChoicePopup(Clone)/RouteNameLbl: Kai", Screen);
		Assert.Contains("SelifLbl: Don't get in my way.", Screen);
		Tap("OnClickOkBtn");
		Assert.Equal("4", Data.route_id);
		Assert.Equal(0, Data.action_index);
		Assert.Contains("HomePage(Clone)/RouteNameLbl: Kai", Screen);
		Assert.Contains("HomePage(Clone)/RouteCharaTex [RouteChara3]", Screen);

		// Confirming the route that is already chosen keeps the progress, so action_index stays 2.
		Data.action_index = 2;
		Tap("ChooseRouteBtn");
		Tap("OnClickOkBtn");
		Assert.Equal(2, Data.action_index);
	}

	[Fact]
	public void MainMenuShowsTheIdsAndOpensEachPopup()
	{
		ToHome();
		Tap("OptionBtn");
		Assert.Contains("MainMenuPopup(Clone)/UserIdLbl: UserID : " + Player1.Uid, Screen);
		Assert.Contains("MainMenuPopup(Clone)/VersionLbl: Ver : 1.0.0", Screen);
		// Each pair is a main-menu button and the popup it must open; OptionBtn is tapped again
		// after each one, because the opened popup replaces the menu.
		var opens = new[]
		{
			("OnClickChapterBtn", "ChapterPopup"), ("OnClickCllectionBtn", "CollectionPopup"), ("OnClickShopBtn", "ShopPopup_Portrait"),
			("OnClickChangeNameBtn", "NameInputPopup"), ("OnClickLanguageBtn", "LanguagePopup"), ("OnClickSupportBtn", "SupportPopup_Portrait"),
			("OnClickInheritanceBtn", "DataInheritancePopup"),
		};
		foreach (var (button, popup) in opens)
		{
			Tap(button);
			Assert.Contains("popups: " + popup + "(Clone)", Screen);
			Tap("OptionBtn");
		}
		// The privacy button opens its page, and Top returns to the title.
		Tap("OnClickPrivacyPolicy");
		Assert.Contains("http://elsatec.jp/otome/sweetromance/privacy.html", UnityEngine.Player.OpenedUrls);
		Tap("OnClickTop");
		Assert.Contains("page: TitlePage(Clone)", Screen);
	}

	[Fact]
	public void SettingsMenuTurnsTheScreenAndOpensItsPopups()
	{
		ToHome();
		Tap("OnClickMenuBtn");
		Assert.Contains("MenuPopup_Portrait(Clone)/LanguageBtnLbl: English", Screen);
		// Landscape turns the screen to LandscapeRight, saves screen_portrait as false at once and
		// widens the UI root to 2374; from then on the menu and setting popups open in their
		// landscape variants.
		Tap("OnClickSO_LandscapeBtn");
		Assert.Equal(ScreenOrientation.LandscapeRight, UnityEngine.Screen.orientation);
		Assert.False(Data.screen_portrait);
		Assert.Contains("\"screen_portrait\":false", PlayerPrefs.GetString(NoahSystemManager.GAME_DATA));
		Assert.Equal(2374, GameObject.Find("UI Root").GetComponent<UIRootScale>().manualWidth);
		Tap("OnClickMenuBtn");
		Assert.Contains("popups: MenuPopup_Landscape(Clone)", Screen);
		Tap("OnClickHelpBtn");
		Assert.Contains("popups: TestViewPopup(Clone)", Screen);
		Tap("OnClickCloseBtn");
		Tap("OnClickMenuBtn");
		Tap("OnClickSettingBtn");
		Assert.Contains("popups: SettingPopup_Landscape(Clone)", Screen);
		Tap("OnClickMenuBtn");
		// In this menu the name-edit button opens NameInputPopup and the app-info button opens
		// LanguagePopup.
		Tap("OnClickdNameEditBtn");
		Assert.Contains("popups: NameInputPopup(Clone)", Screen);
		Tap("OnClickMenuBtn");
		Tap("OnClickAppInfoBtn");
		Assert.Contains("popups: LanguagePopup(Clone)", Screen);
	}

	[Fact]
	public void SoundSettingsSetTheVolumesAndCloseSaves()
	{
		ToHome();
		Tap("OnClickMenuBtn");
		Tap("OnClickSettingBtn");
		// Slider values go to the three AudioSources in the order BGM, SE, voice, and into Data;
		// closing writes them to the save and plays the cancel clip on the SE source.
		Tap("OnChangeBgmValue 0.8");
		Tap("OnChangeSeValue 0.25");
		Tap("OnChangeVoiceValue 0.1");
		AudioSource[] sources = SoundManager.Instance.gameObject.GetComponents<AudioSource>();
		Assert.Equal(0.8f, sources[0].volume);
		Assert.Equal(0.25f, sources[1].volume);
		Assert.Equal(0.1f, sources[2].volume);
		Assert.Equal(0.8, Data.bgm_volume);
		Tap("OnClickCloseBtn");
		Assert.Contains("\"se_volume\":0.25", PlayerPrefs.GetString(NoahSystemManager.GAME_DATA));
		Assert.Equal("cancel", sources[1].clip.name);
	}

	[Fact]
	public void LanguageChoiceShowsTheTitleInThatLanguage()
	{
		ToHome();
		// The first language button sets select_lang to ja, sends a new start_up in that language
		// and returns to the title with the Japanese title texture; the home and story texts are
		// then Japanese too.
		Tap("OptionBtn");
		Tap("OnClickLanguageBtn");
		Assert.Contains("LangBtn0/Label: 日本語", Screen);
		Tap("OnClickLangBtn LangBtn0");
		Assert.Equal("ja", Data.select_lang);
		Assert.Equal("ja", Sent("start_up").Last()["language"]);
		Assert.Contains("page: TitlePage(Clone)", Screen);
		Assert.Contains("AppNameTexture [JaTitle]", Screen);
		Tap("OnClickStartBtn");
		Assert.Contains("HomePage(Clone)/RouteNameLbl: 蓮", Screen);
		Assert.Contains("HomePage(Clone)/ChapterProgress_Lbl: 1章", Screen);
		Tap("OnClickStartBtn");
		Tap("OnPress true");
		Assert.Contains("TextField: 放課後の通りは静かだった。", Screen);
	}

	[Fact]
	public void LanguageChoiceWithoutTheServerShowsTheError()
	{
		ToHome();
		Tap("OptionBtn");
		Tap("OnClickLanguageBtn");
		// Server is disposed only after the language popup is open, so the language request itself
		// fails and shows the network error.
		Server.Dispose();
		Tap("OnClickLangBtn LangBtn0");
		Assert.Contains("popups: MessagePopup(Clone)", Screen);
		Assert.Contains("MessageLbl: Network communication error...", Screen);
	}

	[Fact]
	public void ChapterSelectLocksLaterChaptersAndPlaysTheChosenOne()
	{
		ToHome();
		// With chapter_index 2, the Chapter1 button is enabled and Chapter2 is not. Replaying
		// chapter 1 sets chapter_index to 1 and starts the talk at action 2, not at the saved
		// action 5.
		Data.chapter_index = 2;
		Data.action_index = 5;
		Tap("OptionBtn");
		Tap("OnClickChapterBtn");
		Assert.Contains("GridTrans/Chapter1/Lbl: Chapter 1", Screen);
		Assert.True(GameObject.Find("Chapter1").GetComponent<UIButton>().isEnabled);
		Assert.False(GameObject.Find("Chapter2").GetComponent<UIButton>().isEnabled);
		Tap("OnClickChapterBtn Chapter1");
		Assert.Null(Game.Tap("ClearChapterButton"));
		Assert.Single(AdditionalResourceLoader.Instance.LoadEnd.GetInvocationList());
		Game.Settle();
		Assert.Equal("Adventure", UnityEngine.Player.ActiveScene);
		Assert.Equal(1, Data.chapter_index);
		Assert.Equal(2, GameObject.Find("TalkSystem").GetComponent<Alleren.Adventure.TalkSystem>().m_sCurAction);
	}

	[Fact]
	public void CollectionShowsUnlockedPicturesAndReadsOwnedBonusStories()
	{
		// The album and the bonus story are granted on the server before ToHome, so the home visit
		// picks them up. Deleting a201.jpg shows that opening the collection downloads it again,
		// which leaves all six pictures.
		Launch();
		Player1.Albums.Add("a201");
		Player1.ExtraScenarios.Add("201");
		ToHome();
		Data.action_index = 3;
		string albums = Application.persistentDataPath + "/resource/texture/album/";
		File.Delete(albums + "a201.jpg");
		Tap("AlbunBtn");
		Assert.Equal(6, Directory.GetFiles(albums).Length);
		Assert.True(File.Exists(albums + "a201.jpg"));
		var popup = GameObject.Find("CollectionPopup(Clone)").GetComponent<CollectionPopup>();
		// Moza covers a picture until it is unlocked: a201 shows, and a202 stays covered.
		Assert.False(popup.ImgGridTrans.Find("a201/Moza").gameObject.activeSelf);
		Assert.True(popup.ImgGridTrans.Find("a202/Moza").gameObject.activeSelf);
		Tap("OnClickScaleUpBtn " + popup.ImgGridTrans.Find("a201/Img").GetPath());
		Assert.True(popup.ScaleUpObj.activeSelf);
		Tap("OnCLickCancelBtn");
		Assert.False(popup.ScaleUpObj.activeSelf);
		// The bonus tab swaps the grids, and only the owned 201 can be read.
		Tap("OnClickExCategoryBtn");
		Assert.True(popup.ExGridTrans.gameObject.activeSelf && !popup.ImgGridTrans.gameObject.activeSelf);
		Assert.True(popup.ExGridTrans.Find("201/ReadBtn").GetComponent<UIButton>().isEnabled);
		Assert.False(popup.ExGridTrans.Find("202/ReadBtn").GetComponent<UIButton>().isEnabled);
		// Reading 201 adds one LoadEnd handler and enters Adventure with both extra flags set. Up
		// to six presses finish the story, and back home the saved action_index is still 3.
		Assert.Null(Game.Tap("OnClickReadBtn", popup.ExGridTrans.Find("201").GetPath()));
		Assert.Single(AdditionalResourceLoader.Instance.LoadEnd.GetInvocationList());
		Game.Settle();
		Assert.Equal("Adventure", UnityEngine.Player.ActiveScene);
		Assert.True(Data.extra_scenario_on && Data.extra_collection_start);
		Assert.Contains("A quiet evening, just for us.", Screen);
		for (int i = 0; i < 6 && UnityEngine.Player.ActiveScene == "Adventure"; i++) { Tap("OnPress true"); }
		Assert.Equal("Home", UnityEngine.Player.ActiveScene);
		Assert.Equal(3, Data.action_index);
	}

	[Fact]
	public void NewsMarksAPostReadAndClosingRefreshesTheMark()
	{
		ToHome();
		Tap("NewsBtn");
		// The title's colour code changes once the post is read, and reading it sends users_news
		// with id 1.
		Assert.Contains("GridTrans/Welcome/TItleLbl: [F54DA4FF]Welcome", Screen);
		Tap("OnClickReadMore Welcome");
		Assert.Contains("NewsDiscrilbl: Thank you for playing.\\nA new route arrives next month.", Screen);
		Assert.Equal("1", Sent("users_news").Single()["news_id"]);
		Tap("OnClickReadMoreCloseBtn");
		Assert.DoesNotContain("NewsDiscrilbl", Screen);
		Assert.Contains("GridTrans/Welcome/TItleLbl: [BB65FDFF]Welcome", Screen);
		Tap("OnClickReadMore " + "Maintenance notice");
		Assert.Contains("NewsDiscrilbl: The servers are maintained every Tuesday.", Screen);
		Tap("OnClickReadMoreCloseBtn");
		// The third post is opened by calling the handler directly with its grid child; after
		// closing, the home page's news mark is cleared.
		var news = GameObject.Find("NewsPopup_Portrait(Clone)").GetComponent<NewsPopup>();
		news.OnClickReadMore(news.GridTrans.GetChild(2).gameObject);
		Assert.Contains("NewsDiscrilbl: This Tuesday the servers stay up.", Screen);
		Tap("OnClickReadMoreCloseBtn");
		Tap("OnClickCloseBtn");
		Assert.False(Home.NewsNewMarkObj.activeSelf);
	}

	[Fact]
	public void SupportShowsItsEntriesAndContactOpensTheMail()
	{
		ToHome();
		Tap("OptionBtn");
		Tap("OnClickSupportBtn");
		// Support entries expand and collapse; contact opens a mail draft whose escaped body
		// carries the user's Id and the bundle and version.
		Tap("OnClickReadMoreBtn Hearts");
		Assert.Contains("DiscriLbl: Hearts come back every day.", Screen);
		Tap("OnClickReadMoreCloseBtn");
		Assert.DoesNotContain("DiscriLbl", Screen);
		Tap("OnClickContactBtn");
		string mail = UnityEngine.Player.OpenedUrls.Last();
		Assert.StartsWith("mailto:support_en@mail.example?subject=", mail);
		Assert.Contains(System.Uri.EscapeDataString("ID : [" + Player1.Id + "]"), mail);
		Assert.Contains(System.Uri.EscapeDataString("Bundle : c01a002 / 1.0.0"), mail);
	}

	[Fact]
	public void PresentBoxReceivesPresentsAndRefreshesTheBadge()
	{
		ToHome();
		// From 150 hearts, present 0 adds 100 to reach 250 and is sent as [1]. All-get then claims
		// only the extra-heart present, raising 100 to 150. A second all-get changes nothing, and
		// one present stays, as the badge shows.
		Data.tap_stamina = 150;
		Tap("PresentBoxBtn");
		Assert.Contains("GridTrans/0/PresentTitle/TitleLbl: Welcome hearts +100", Screen);
		Assert.Contains("GridTrans/1/UseDay/Expiredlbl: Expires in 5 h", Screen);
		Tap("OnClickGetBtn 0");
		Assert.Equal(250, Data.tap_stamina);
		Assert.Equal("[1]", Sent("presents_receive").Single()["presents"]);
		Assert.Contains("GetResultLbl: Heart recovered 100", Screen);
		Tap("OnClickGetOkBtn");
		Assert.DoesNotContain("GetResultLbl", Screen);
		Tap("OnClickAllGetBtn");
		Assert.Equal(150, Data.extra_tap_stamina);
		Assert.Contains("AllGetResultLbl: I recovered 50 special hearts.", Screen);
		Tap("OnClickOkBtn");
		Assert.DoesNotContain("AllGetResultLbl", Screen);
		Tap("OnClickAllGetBtn");
		Assert.Equal((250, 150), (Data.tap_stamina, Data.extra_tap_stamina));
		Tap("OnClickOkBtn");
		Tap("OnClickCloseBtn");
		Assert.Contains("PresentBtn/Notifier/Label: 1", Screen);
	}

	[Fact]
	public void AllGetOverTheMaximumLeavesTheHeartsToClaimLater()
	{
		ToHome();
		// At 250 of 300, all-get leaves the 100-heart present, since 350 would pass the maximum,
		// and takes only the 50 extra hearts; after the count drops to 100, the same present gives
		// 200.
		Data.tap_stamina = 250;
		Tap("PresentBoxBtn");
		Tap("OnClickAllGetBtn");
		Assert.Equal((250, 150), (Data.tap_stamina, Data.extra_tap_stamina));
		Tap("OnClickOkBtn");
		Data.tap_stamina = 100;
		Tap("OnClickGetBtn 0");
		Assert.Equal(200, Data.tap_stamina);
		Assert.Equal("[1]", Sent("presents_receive").Last()["presents"]);
	}

	[Fact]
	public void PresentOverTheMaximumAsksFirst()
	{
		ToHome();
		// At 250 a 100-heart present would overflow, so the over-recovery prompt shows and nothing
		// is sent until OK, which caps the hearts at 300.
		Data.tap_stamina = 250;
		Tap("PresentBoxBtn");
		Tap("OnClickGetBtn 0");
		var popup = GameObject.Find("PresentPopup(Clone)").GetComponent<PresentPopupCtr>();
		Assert.True(popup.OverRecoveryObj.activeSelf);
		Assert.Empty(Sent("presents_receive"));
		Tap("OnClickOverRecoveryOkBtn");
		Assert.Equal(300, Data.tap_stamina);
		Assert.Single(Sent("presents_receive"));
	}

	/// <summary>On the install day, the hearts run out and the player comes back to the home page from the title.</summary>
	static void SpendTheHeartsAndComeHome()
	{
		// Both counts are zeroed, so coming home from the title happens with no hearts left, which
		// is when the review prompt is checked.
		Data.tap_stamina = 0;
		Data.extra_tap_stamina = 0;
		Tap("OptionBtn");
		Tap("OnClickTop");
		Tap("OnClickStartBtn");
	}

	[Fact]
	public void ReviewPromptWalksItsStatesAndStopsAfterSeven()
	{
		ToHome();
		// With review_counts at 6 the prompt appears; two right taps go from the question to the
		// rating request and open the store, and nothing disables the review yet.
		Data.review_counts = 6;
		SpendTheHeartsAndComeHome();
		Assert.Contains("MessageLbl: Are you enjoying the story?", Screen);
		Assert.Empty(Sent("users_disable_app_review"));
		Tap("OnClickRightBtn");
		Assert.Contains("MessageLbl: Would you rate the app?", Screen);
		Tap("OnClickRightBtn");
		Assert.Equal("https://play.google.com/store/apps/details?id=app.example.alleren", UnityEngine.Player.OpenedUrls.Last());
		Assert.DoesNotContain("ReviewPopup", Screen);

		// PlayerPrefs is wiped so ToHome starts a new save. With the count at 7, the left answer
		// asks for feedback, raises the count to 8, ends the review and sends
		// users_disable_app_review once.
		PlayerPrefs.DeleteAll();
		ToHome();
		Data.review_counts = 7;
		SpendTheHeartsAndComeHome();
		Tap("OnClickLeftBtn");
		Assert.Contains("MessageLbl: Would you tell us what to improve?", Screen);
		Assert.Equal(8, Data.review_counts);
		Assert.True(Data.review_end);
		Assert.Single(Sent("users_disable_app_review"));
	}

	[Fact]
	public void TutorialStepsThroughItsTextAndOpensTheRouteChoice()
	{
		Launch();
		// The tutorial opens on the launch after the prologue is saved as read.
		Data.read_prologue = true;
		GameDataManager.SaveData();
		Launch();
		var tutorial = GameObject.Find("TutorialPage(Clone)").GetComponent<TutorialPopup>();
		// Taps 1 to 9 keep the first background. Tap 10 shows the gate text with Tex0, taps 11 to
		// 16 reach the rooftop with Tex1, and two more finish the tutorial, save read_tutorial and
		// open the route choice over home.
		for (int i = 1; i < 10; i++) { Tap("ScrrenTouch"); }
		Assert.Equal("MainBgTex0", tutorial.BgTex.mainTexture.name);
		Tap("ScrrenTouch");
		Assert.Contains("DownText: This is the school gate.", Screen);
		Assert.Equal("Tex0", tutorial.BgTex.mainTexture.name);
		for (int i = 11; i < 17; i++) { Tap("ScrrenTouch"); }
		Assert.Contains("DownText: This is the rooftop.", Screen);
		Assert.Equal("Tex1", tutorial.BgTex.mainTexture.name);
		Tap("ScrrenTouch");
		Tap("ScrrenTouch");
		Assert.True(Data.read_tutorial);
		Assert.Contains("page: HomePage(Clone) | popups: RouteChoicePopup(Clone)", Screen);
	}

	[Fact]
	public void MessagesReplyOnceADayForTheirRewardAndKeepTheLog()
	{
		ToHome();
		// The messages screen shows in portrait even after landscape was chosen, and the first
		// list entry carries the new mark.
		Tap("OnClickMenuBtn");
		Tap("OnClickSO_LandscapeBtn");
		Tap("ShowMessageContents");
		Assert.Equal(ScreenOrientation.Portrait, UnityEngine.Screen.orientation);
		Assert.Contains("ScrollViewCom/1/Name: Sora", Screen);
		Assert.Contains("ScrollViewCom/0/NewMark [NewMark]", Screen);
		Tap("OnClickContent ScrollViewCom/0");
		Assert.Contains("partner_say/Message: Are you free after school?", Screen);
		// Reply 1 gets its answer after ten seconds and raises hearts from 300 to 330; a second
		// visit on the same day opens the reply panel with SelectContentsTra at y −200.
		Tap("OnClickReplyBtn");
		Tap("OnClickReply ReplyBtn1");
		Tap("wait 10");
		Assert.Contains("partner_reply/Message: Great, see you at the gate.", Screen);
		Assert.Equal(330, Data.tap_stamina);
		Tap("OnClickHeader");
		Assert.DoesNotContain("NewMark", Screen);
		Tap("OnClickContent ScrollViewCom/0");
		Tap("OnClickReplyBtn");
		Assert.Equal(-200f, Game.FindObject("SelectContentsTra").transform.localPosition.y);
		// Two header taps close the conversation and the list, which restores LandscapeRight.
		Tap("OnClickHeader");
		Tap("OnClickHeader");
		Assert.Equal(ScreenOrientation.LandscapeRight, UnityEngine.Screen.orientation);

		// Running a day of game time (86400 s) allows another reply: choice 2 sets special_branch
		// to 2, and the log for message 1 then holds two entries.
		Game.Run(86400f);
		Tap("ShowMessageContents");
		Assert.Contains("ScrollViewCom/1/Thumb [", Screen);
		Tap("OnClickContent ScrollViewCom/0");
		Assert.Contains("partner_reply/Message: Great, see you at the gate.", Screen);
		Tap("OnClickReplyBtn");
		Tap("OnClickReply ReplyBtn2");
		Tap("wait 10");
		Assert.Contains("partner_reply/Message: ...Me too.", Screen);
		Assert.Equal(2, Data.special_branch);
		Assert.Equal(2, new JSONObject(Data.message_log)["1"].Count);
	}

	[Fact]
	public void BannerOpensItsStorePage()
	{
		ToHome();
		Tap("Banner");
		Assert.Equal("https://play.google.com/store/apps/details?id=jp.oblarex.c01a003", UnityEngine.Player.OpenedUrls.Last());
	}
}
