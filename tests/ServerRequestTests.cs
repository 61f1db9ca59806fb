/*
 * Checks how ServerRequest answers when the server is down and how it shows its connecting popup,
 * through a helper that sends one timenow call and records the reply.
 */
using UnityEngine;
using Xunit;

public class ServerRequestTests : GameTest
{
	JSONObject m_pReply;

	/// <summary>
	/// Each call builds a new request component whose callback overwrites m_pReply, so the field
	/// holds only the latest reply.
	/// </summary>
	void Send(ServerRequest.eApi api, bool lastData = false, bool loading = false)
	{
		ServerRequest request = new GameObject("request").AddComponent<ServerRequest>();
		request.ApiCallback += (a, json) => { m_pReply = json; };
		var form = new WWWForm();
		form.AddField("uid", string.Empty);
		request.SetParam(api, form, true, lastData, false, loading, 0);
	}

	[Fact]
	public void FailedRequestGivesNullOrTheLastGoodReply()
	{
		Launch();
		Send(ServerRequest.eApi.timenow);
		Game.Settle();
		JSONObject good = m_pReply;
		Assert.NotNull(good);
		Server.Dispose();

		Send(ServerRequest.eApi.timenow);
		Game.Settle();
		Assert.Null(m_pReply);

		// With lastData set, the failed call hands back the earlier reply object itself, not a
		// copy.
		Send(ServerRequest.eApi.timenow, lastData: true);
		Game.Settle();
		Assert.Same(good, m_pReply);
	}

	[Fact]
	public void UseLoadingOpensAndClosesTheConnectingPopup()
	{
		Launch();
		Send(ServerRequest.eApi.timenow, loading: true);
		Assert.Contains("ConnectingPopup(Clone)", Screen);
		Game.Settle();
		Assert.DoesNotContain("ConnectingPopup", Screen);
		Assert.NotNull(m_pReply);
	}
}
