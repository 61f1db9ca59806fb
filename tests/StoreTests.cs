/*
 * Plays the home shop, a paid route branch with its extra scenario, video ads and Facebook sign-in
 * through taps. It then checks screen text, the saved Data fields and the requests logged by Sent.
 * GoogleIAB.TestPays decides whether a purchase goes through, so each test sets it before the step
 * that must be paid.
 */
using System.Linq;
using Prime31;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>Purchases, video ads and Facebook sign-in on their stand-ins.</summary>
public class StoreTests : GameTest
{
	[Fact]
	public void ShopIsRefusedByTheStoreAndPaysOnlyWhenATestSaysSo()
	{
		ToHome();
		Tap("StaminaAround");
		Tap("OnClickMini");
		// While purchases are refused, the loading popup is closed again, the 100 extra hearts
		// stay unchanged and no purchase request goes out.
		Assert.False(Game.FindObject("LoadingPopObj").activeSelf);
		Assert.Equal(100, Data.extra_tap_stamina);
		Assert.Empty(Sent("user_purchase"));
		Tap("Consume");
		Assert.Equal(100, Data.extra_tap_stamina);
		Assert.Empty(Sent("user_purchase_complete"));
		Assert.Equal("no active component has OnPurchaseComplete()", Game.Command("OnPurchaseComplete"));

		GoogleIAB.TestPays = true;
		Tap("OnClickMini");
		Assert.Equal("heart_potion_mini", Sent("user_purchase").Single()["purchase_product_id"]);
		// A paid mini potion adds 50 hearts, so 100 becomes 150.
		Assert.Equal(150, Data.extra_tap_stamina);
		Assert.Contains("MessageLbl: 50 hearts have been added.", Screen);
		Assert.Single(Sent("user_purchase_complete"));
	}

	[Fact]
	public void PaidBranchAndExtraScenarioUnlockTheirContent()
	{
		EnterRoute("2", 1, "2");
		GoogleIAB.TestPays = true;
		// Taps are capped at 20, so the test ends even if the popup never appears.
		for (int i = 0; i < 20 && !Screen.Contains("NameInputPopup(Clone)"); i++) { Tap("OnPress true"); }
		Tap("OnClickDecideBtn");
		for (int i = 0; i < 20 && !Screen.Contains("TurningPointPopup_Portrait(Clone)"); i++) { Tap("OnPress true"); }
		Tap("OnClickSpcialRouteBtn");
		var open = Sent("branch_open").Single();
		Assert.Equal(("ren_heart", "1"), (open["branch_id"], open["is_purchased"]));
		Assert.Contains("I'm glad I met you.", Screen);

		for (int i = 0; i < 20 && !Screen.Contains("ExtraScenarioBuyPopup(Clone)"); i++) { Tap("OnPress true"); }
		Tap("YesBuy");
		Assert.Equal("c01a002.extra_senario_tier150", Sent("user_purchase").Last()["purchase_product_id"]);
		Assert.True(Data.extra_scenario_on);
		Assert.Contains("A quiet evening, just for us.", Screen);
	}

	[Fact]
	public void VideoAdLeadsToMoveAdPopupWhileAdsRemain()
	{
		ToHome();
		Tap("PresentBoxBtn");
		Assert.Contains("AdTitleLbl: Video bonus", Screen);
		Assert.Equal(2, Data.video_ad_count);
		Tap("OnClickAdPlayBtn");
		Assert.Contains("popups: MoveAdPopup(Clone)", Screen);
		Assert.True(Game.FindObject("OneMoreBtnObj").activeSelf);
		Tap("OnClickOneMoreBtn");
		// Playing one ad and then one more uses both of the 2 ads, which hides the one-more
		// button.
		Assert.Equal(0, Data.video_ad_count);
		Assert.False(Game.FindObject("OneMoreBtnObj").activeSelf);
		Tap("OnClickReceiveBtn");
		Assert.Contains("popups: PresentPopup(Clone)", Screen);
	}

	[Fact]
	public void FacebookSignInLinksMergesOrKeepsTheAccount()
	{
		ToHome();
		Tap("OptionBtn");
		Tap("OnClickInheritanceBtn");
		Tap("OnClickFBLoginBtn");
		User first = Server.Users.Values.Single();
		Assert.Equal("100000000000001", first.FacebookId);
		Assert.Contains("MessageLbl: Signed in with Facebook.", Screen);

		// Clearing saved prefs makes the next launch a new user, so Facebook sign-in now finds the
		// linked account and offers a merge.
		PlayerPrefs.DeleteAll();
		ToHome();
		Assert.NotEqual(first.Id, Data.user_id);
		Tap("FaceBookBtn");
		Assert.Contains("popups: UserDataMergePopup(Clone)", Screen);
		Tap("OnClickNoBtn");
		Assert.Contains("MessageLbl: The account was not carried over.", Screen);
		Tap("FaceBookBtn");
		Tap("OnClickYesBtn");
		Assert.Single(Sent("users_merge_account"));
		// All three Facebook logins send the same permission list.
		Assert.Equal(Enumerable.Repeat("email,public_profile,user_friends", 3), Sent("users_login_facebook").Select(f => f["permissions"]));
		Assert.Equal(first.Uid, Data.user_id);
		Assert.Equal(first.Uid, Sent("start_up").Last()["uid"]);
		Assert.Equal("Home", UnityEngine.Player.ActiveScene);

		Server.Options.FacebookSignedOut = true;
		Tap("OnClickStartBtn");
		Tap("OnClickOKBtn");
		Tap("OnClickCloseBtn");
		// With the Facebook session signed out, the last user_update sends
		// disabled_connnect_facebook as false.
		Assert.Equal("false", Sent("user_update").Last()["disabled_connnect_facebook"]);
	}
}
