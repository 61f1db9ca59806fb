// Stand-in for the Facebook SDK (Facebook.Unity): initialising succeeds at once; signing in
// succeeds as the stand-in's user, whose id is a setting.
//
// Settings (environment variables):
//   ALLEREN_FB_USER_ID  the Facebook user id that signs in; default 100000000000001
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result);

	public interface ILoginResult { }

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; internal set; }

		public string UserId { get; internal set; }

		public DateTime ExpirationTime { get; internal set; }

		public DateTime? LastRefresh { get; internal set; }

		public IEnumerable<string> Permissions { get; internal set; }
	}

	public static class FB
	{
		sealed class LoginResult : ILoginResult { }

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
		{
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		public static void ActivateApp() { }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			string id = Environment.GetEnvironmentVariable("ALLEREN_FB_USER_ID");
			AccessToken.CurrentAccessToken = new AccessToken
			{
				UserId = string.IsNullOrEmpty(id) ? "100000000000001" : id,
				TokenString = "stand-in-token",
				ExpirationTime = DateTime.UtcNow.AddDays(60),
				LastRefresh = DateTime.UtcNow,
				Permissions = new List<string>(permissions),
			};
			callback?.Invoke(new LoginResult());
		}
	}
}
