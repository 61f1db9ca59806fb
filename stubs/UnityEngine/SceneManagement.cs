// Stand-in for UnityEngine.SceneManagement: LoadScene asks the player loop to load the named
// scene at the end of the frame (names matched without regard to case, as Unity does); the
// scenes themselves are built by the host's registered builders.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { Player.RequestScene(sceneName); }

		public static Scene GetActiveScene() { return new Scene { name = Player.ActiveScene }; }
	}
}
