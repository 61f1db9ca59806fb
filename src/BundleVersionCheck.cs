/*
 * Keeps the app version that Initialize reads; BundleVersion stays empty until Initialize has been
 * called.
 */
using UnityEngine;

/// <summary>
/// 起動時のバンドルバージョン(Application.version)を記録する
/// </summary>
public static class BundleVersionCheck
{
	private static string s_pBundleVersion = string.Empty;

	public static string BundleVersion { get { return s_pBundleVersion; } }

	public static void Initialize()
	{
		s_pBundleVersion = Application.version;
	}
}
