// The host's part of Unity: builds the Home and Adventure scenes (the root objects that the game
// looks up, wired as prefabs are), runs frames until the game is idle, delivers taps and shows the
// screen as text. Tests use the same calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using Alleren.Adventure;
using UnityEngine;

public static class Game
{
	/// <summary>Game time that Settle runs at least, and at most.</summary>
	public const float MinSettle = 2f, MaxSettle = 30f;

	/// <summary>A fresh start: the game's and the stand-ins' static state is reset, then Home loads.</summary>
	public static void Start()
	{
		Restart();
		Player.LoadScene("Home");
	}

	/// <summary>Resets every static field of the game and the stand-ins, as a new process would have them.</summary>
	public static void Restart()
	{
		ResetStatics(typeof(GameManager).Assembly);
		ResetStatics(typeof(Player).Assembly);
		Player.RegisterScene("Home", BuildHome);
		Player.RegisterScene("Adventure", BuildAdventure);
	}

	static void ResetStatics(Assembly assembly)
	{
		const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		Type[] types = assembly.GetTypes().Where(t => !t.ContainsGenericParameters).ToArray();
		foreach (Type t in types)
		{
			foreach (FieldInfo f in t.GetFields(flags))
			{
				if (f.IsLiteral || f.IsInitOnly) { continue; }
				f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
			}
		}
		// A static constructor invoked through reflection runs only once, so it is called from IL.
		foreach (Type t in types)
		{
			if (t.TypeInitializer == null) { continue; }
			var rerun = new DynamicMethod("cctor", null, Type.EmptyTypes, t.Module, true);
			ILGenerator il = rerun.GetILGenerator();
			il.Emit(OpCodes.Call, t.TypeInitializer);
			il.Emit(OpCodes.Ret);
			((Action)rerun.CreateDelegate(typeof(Action)))();
		}
	}

	// ------------------------------------------------------------------ scenes

	static GameObject Build(string json) { return Prefab.Build(json, "GameObject"); }

	static T Com<T>(GameObject root, string path)
	{
		return (path.Length == 0 ? root : root.transform.Find(path).gameObject).GetComponent<T>();
	}

	static void Place(params GameObject[] roots)
	{
		foreach (GameObject root in roots)
		{
			Prefab.Wire(root);
			Prefab.Place(root);
		}
	}

	/// <summary>The objects both scenes hold: the timer, the store and the ad objects.</summary>
	static void PlaceCommon()
	{
		Place(
			Build(@"{ ""name"": ""TimeManager"", ""components"": [""TimeManager""] }"),
			Build(@"{ ""name"": ""AndroidPurchaseMng"", ""components"": [""AndroidPurchaseMng""] }"),
			Build(@"{ ""name"": ""PurchaseMng"", ""components"": [""PurchaseMng""] }"),
			Build(@"{ ""name"": ""UnityAdsManager"", ""components"": [""UnityAdsCtr""] }"),
			Build(@"{ ""name"": ""FacebookAdsManager"", ""components"": [""FaceBookAdsCtr""] }"));
	}

	static void BuildHome()
	{
		GameObject ui = Build(@"{
			""name"": ""UI Root"", ""components"": [""UIRoot"", ""UIPanel"", ""UIRootScale""],
			""children"": [
				{ ""name"": ""PageBase"", ""components"": [""PageController""] },
				{ ""name"": ""PopupBase"", ""components"": [""PopupController"", ""SoundManager""],
				  ""children"": [ { ""name"": ""BootPopup"", ""components"": [""BootPopup"", ""UIWidget""] } ] }
			] }");
		GameObject manager = Build(@"{ ""name"": ""GameManager"", ""components"": [""GameManager""] }");
		GameObject push = Build(@"{ ""name"": ""LocalPush"", ""children"": [ { ""name"": ""LocalPushCtr"", ""active"": false } ] }");

		var gm = manager.GetComponent<GameManager>();
		gm.BootPopupCom = Com<BootPopup>(ui, "PopupBase/BootPopup");
		gm.PageControllerCom = Com<PageController>(ui, "PageBase");
		gm.PopupControllerCom = Com<PopupController>(ui, "PopupBase");
		gm.LocalPushObj = push.transform.Find("LocalPushCtr").gameObject;

		// The development tools, shown by DebugSystemCtr on the development server.
		GameObject debug = Build(@"{
			""name"": ""DebugSystem"", ""components"": [""DebugSystemCtr""],
			""children"": [
				{ ""name"": ""DebugMenu"", ""active"": false, ""components"": [""DebugMenuCtr""],
				  ""fields"": { ""angle_float"": 45, ""radius_Offset"": 60, ""SettingPopup"": ""DebugMenu/PopupTrans/SettingPopup"", ""TrelloPopup"": ""DebugMenu/PopupTrans/TrelloPopup"" },
				  ""children"": [
					{ ""name"": ""BtnsTrans"", ""children"": [
						{ ""name"": ""SettingBtn"" }, { ""name"": ""PurchaseBtn"" }, { ""name"": ""TrelloBtn"" }, { ""name"": ""SlackBtn"" },
						{ ""name"": ""PowerBtn"" }, { ""name"": ""FacebookAdsBtn"" }, { ""name"": ""UnityAdsBtn"" } ] },
					{ ""name"": ""PopupTrans"", ""children"": [
						{ ""name"": ""SettingPopup"", ""components"": [""DebugSettingCtr""], ""fields"": { ""MenuCtr"": ""DebugMenu"" } },
						{ ""name"": ""PurchasePopup"", ""active"": false, ""components"": [""ExScenarioPurchaseCtr""], ""children"": [
							{ ""name"": ""TempletObj"", ""children"": [ { ""name"": ""Image"" }, { ""name"": ""Assets"", ""children"": [
								{ ""name"": ""RouteText"", ""components"": [""Text""] }, { ""name"": ""ChapterText"", ""components"": [""Text""] },
								{ ""name"": ""TitleText"", ""components"": [""Text""] }, { ""name"": ""DiscriText"", ""components"": [""Text""] },
								{ ""name"": ""BuyBtn"", ""children"": [ { ""name"": ""Text"", ""components"": [""Text""] } ] } ] } ] } ] },
						{ ""name"": ""TrelloPopup"", ""active"": false },
						{ ""name"": ""SlackPopup"", ""active"": false, ""components"": [""SlackPopupCtr""] } ] } ] },
				{ ""name"": ""MemoryLog"", ""active"": false, ""components"": [""DebugMemoryLog""] },
				{ ""name"": ""Reporter"", ""active"": false, ""components"": [""Reporter"", ""ReporterGUI""] }
			] }");
		debug.GetComponent<DebugSystemCtr>().DebugObj = new[] { "DebugMenu", "MemoryLog", "Reporter" }.Select(n => debug.transform.Find(n).gameObject).ToArray();

		// The partner messages, opened by the scene's message button (ShowMessageContents).
		GameObject messages = Build(@"{
			""name"": ""MessageContents"", ""components"": [""MessageContentsCtrl""],
			""children"": [
				{ ""name"": ""PartnerSelectViewCom"", ""components"": [""PartnerSelectView""], ""children"": [
					{ ""name"": ""ScrollViewCom"", ""components"": [""UIScrollView""] },
					{ ""name"": ""TemplateContents"", ""children"": [
						{ ""name"": ""Thumb"", ""components"": [""UITexture""] }, { ""name"": ""Name"", ""components"": [""UILabel""] },
						{ ""name"": ""Time"", ""components"": [""UILabel""] }, { ""name"": ""NewMark"", ""components"": [""UITexture""] } ] } ] },
				{ ""name"": ""MessageViewCom"", ""components"": [""MessageView""], ""fields"": { ""ReplyLbls"": 2 }, ""children"": [
					{ ""name"": ""ScrollViewCom"", ""components"": [""UIScrollView""] },
					{ ""name"": ""TemplatePartnerBalloon"", ""children"": [
						{ ""name"": ""Bg"", ""components"": [""UITexture""] }, { ""name"": ""Message"", ""components"": [""UILabel""] }, { ""name"": ""Time"", ""components"": [""UILabel""] } ] },
					{ ""name"": ""TemplateUserBalloon"", ""children"": [
						{ ""name"": ""Bg"", ""components"": [""UITexture""] }, { ""name"": ""Message"", ""components"": [""UILabel""] }, { ""name"": ""Time"", ""components"": [""UILabel""] },
						{ ""name"": ""Read"", ""components"": [""UITexture""] } ] },
					{ ""name"": ""SelectContentsTra"", ""children"": [
						{ ""name"": ""ReplyBtn1"", ""components"": [""UIButton""], ""children"": [ { ""name"": ""ReplyLbls0"" } ] },
						{ ""name"": ""ReplyBtn2"", ""components"": [""UIButton""], ""children"": [ { ""name"": ""ReplyLbls1"" } ] } ] } ] }
			] }");

		// The new mark's art, a blank placeholder that the screen names.
		Com<UITexture>(messages, "PartnerSelectViewCom/TemplateContents/NewMark").mainTexture = new Texture2D(0, 0) { name = "NewMark" };

		Place(ui, manager, push, debug, messages);
		PlaceCommon();
	}

	static void BuildAdventure()
	{
		GameObject talk = Build(@"{
			""name"": ""TalkSystem"", ""components"": [""SoundManager"", ""TalkSystem"", ""TextController""],
			""children"": [
				{ ""name"": ""FadeTweenObj"", ""components"": [""UITexture"", ""TweenAlpha""] },
				{ ""name"": ""CameraAnim"", ""components"": [""Animator""] },
				{ ""name"": ""TextFieldAnim"", ""components"": [""Animator""] },
				{ ""name"": ""PopupControllerCom"", ""components"": [""PopupController""] },
				{ ""name"": ""NextStoryEffectCtrlCom"", ""components"": [""NextStoryEffectCtrl"", ""Animation""], ""active"": false },
				{ ""name"": ""SelectWindowCtrlCom"", ""components"": [""SelectWindowCtrl""],
				  ""children"": [ { ""name"": ""Grid"", ""components"": [""UIGrid""], ""children"": [
					{ ""name"": ""SelectBtn1"", ""components"": [""UIButton""] },
					{ ""name"": ""SelectBtn2"", ""components"": [""UIButton""] },
					{ ""name"": ""SelectBtn3"", ""components"": [""UIButton""] } ] } ] }
			] }");
		GameObject ui = Build(@"{
			""name"": ""UI Root"", ""components"": [""UIRoot"", ""UIPanel"", ""UIRootScale""],
			""children"": [ { ""name"": ""UIBase"", ""children"": [ { ""name"": ""MenuContents"", ""components"": [""MenuContentsCtrl""],
				""fields"": { ""MenuWindowOpenHeight"": -300, ""MoveSpeed"": 600 } } ] } ] }");

		var select = Com<SelectWindowCtrl>(talk, "SelectWindowCtrlCom");
		select.SelectBtnObj_1 = talk.transform.Find("SelectWindowCtrlCom/Grid/SelectBtn1").gameObject;
		select.SelectBtnObj_2 = talk.transform.Find("SelectWindowCtrlCom/Grid/SelectBtn2").gameObject;
		select.SelectBtnObj_3 = talk.transform.Find("SelectWindowCtrlCom/Grid/SelectBtn3").gameObject;
		Com<TweenAlpha>(talk, "FadeTweenObj").onFinished.Add(new EventDelegate(talk.GetComponent<TalkSystem>(), "OnFinFade"));

		Place(ui, talk);
		PlaceCommon();
	}

	// ------------------------------------------------------------------ frames

	/// <summary>Runs frames for the given game time.</summary>
	public static void Run(float seconds)
	{
		float end = UnityEngine.Time.time + seconds - UnityEngine.Time.Step / 2;
		while (UnityEngine.Time.time < end && !Player.QuitRequested) { Player.Frame(); }
	}

	/// <summary>
	/// Runs frames until the game is idle (nothing downloading, no scene load, no timer due and no
	/// widget fading in or out), at least MinSettle and at most MaxSettle seconds of game time.
	/// </summary>
	public static void Settle()
	{
		float start = UnityEngine.Time.time;
		while (!Player.QuitRequested)
		{
			Player.Frame();
			float elapsed = UnityEngine.Time.time - start;
			if (elapsed >= MaxSettle) { break; }
			if (elapsed < MinSettle) { continue; }
			float? wake = Player.NextWake;
			bool fading = Player.SceneRoots.SelectMany(r => r.GetComponentsInChildren<UIRect>()).Any(w => w.alpha > 0f && w.alpha < 1f);
			if (!fading && (wake == null || wake > start + MaxSettle)) { break; }
		}
	}

	// ------------------------------------------------------------------ taps

	/// <summary>
	/// One line of input: "wait &lt;seconds&gt;", "gui &lt;text&gt;", "type &lt;object&gt; [text]", "pause",
	/// "resume", or "&lt;Method&gt; [argument]" (see Tap). Runs the frames that follow it and returns
	/// what went wrong, or null.
	/// </summary>
	public static string Command(string line)
	{
		line = line.Trim();
		int space = line.IndexOf(' ');
		string head = space < 0 ? line : line.Substring(0, space);
		string rest = space < 0 ? null : line.Substring(space + 1).Trim();
		string problem = null;
		switch (head)
		{
			case "wait":
				Run(float.Parse(rest, CultureInfo.InvariantCulture));
				return null;
			case "gui":
				UnityEngine.GUI.Tap(rest);
				break;
			case "type":
				problem = TypeText(rest ?? string.Empty);
				break;
			case "pause":
			case "resume":
				Player.ApplicationPause(head == "pause");
				break;
			default:
				problem = Tap(head, rest);
				break;
		}
		Settle();
		return problem;
	}

	/// <summary>NGUI's touch notifications, which it sends to the touched object whatever their access.</summary>
	static readonly string[] Touches = { "OnHover", "OnPress", "OnSelect", "OnClick", "OnDoubleClick", "OnDragStart", "OnDrag", "OnDragOver", "OnDragOut", "OnDragEnd", "OnDrop", "OnKey", "OnScroll" };

	/// <summary>
	/// Calls the method on the topmost active component that has it, as a touch would: a public
	/// method that is no property accessor (NGUI's buttons call public handlers), or one of NGUI's
	/// touch notifications. Popups come first (the newest first), then the page, then the rest of
	/// the scene. The argument is an object path (for a GameObject or component parameter; a
	/// button that is not shown is refused), a number or a word. Returns what went wrong, or null.
	/// </summary>
	public static string Tap(string method, string argument = null)
	{
		int count = argument == null ? 0 : 1;
		foreach (Component c in TapOrder())
		{
			MethodInfo m = FindMethod(c.GetType(), method, count);
			if (m == null) { continue; }
			object[] args;
			try
			{
				args = count == 0 ? new object[0] : new[] { Argument(argument, m.GetParameters()[0].ParameterType, c) };
			}
			catch (ArgumentException ex)
			{
				return ex.Message;
			}
			try
			{
				m.Invoke(c, args);
			}
			catch (TargetInvocationException ex)
			{
				Console.Error.WriteLine("[exception] " + ex.InnerException);
				return method + " threw " + ex.InnerException.GetType().Name + ": " + ex.InnerException.Message;
			}
			return null;
		}
		return "no active component has " + method + (count == 0 ? "()" : "(argument)");
	}

	static MethodInfo FindMethod(Type type, string name, int parameters)
	{
		for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
				.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameters && (x.IsPublic && !x.IsSpecialName || Touches.Contains(name)));
			if (m != null) { return m; }
		}
		return null;
	}

	static IEnumerable<Component> TapOrder()
	{
		GameObject[] roots = Player.SceneRoots;
		var holders = new List<Transform>();
		holders.AddRange(roots.SelectMany(r => r.GetComponentsInChildren<PopupController>()).Select(p => p.transform));
		holders.AddRange(roots.SelectMany(r => r.GetComponentsInChildren<PageController>()).Select(p => p.transform));
		foreach (Transform holder in holders)
		{
			for (int i = holder.childCount - 1; i >= 0; i--)
			{
				foreach (MonoBehaviour c in holder.GetChild(i).GetComponentsInChildren<MonoBehaviour>()) { yield return c; }
			}
		}
		foreach (GameObject root in roots)
		{
			foreach (MonoBehaviour c in root.GetComponentsInChildren<MonoBehaviour>()) { yield return c; }
		}
	}

	static object Argument(string text, Type type, Component context)
	{
		if (type == typeof(string)) { return text; }
		if (type == typeof(bool)) { return bool.Parse(text); }
		if (type.IsPrimitive) { return Convert.ChangeType(double.Parse(text, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture); }
		GameObject go = Shown(text, context, true);
		if (type == typeof(GameObject)) { return go; }
		if (type == typeof(Transform)) { return go.transform; }
		return go.GetComponent(type);
	}

	/// <summary>
	/// The object that a line names, if it is shown: a hidden one can't be touched. With buttonsOnly,
	/// only a button must be shown; an object that a button hands to its handler passes whatever its state.
	/// </summary>
	static GameObject Shown(string path, Component context = null, bool buttonsOnly = false)
	{
		GameObject go = FindObject(path, context);
		if (go == null) { throw new ArgumentException("no object " + path); }
		if (!go.activeInHierarchy && (!buttonsOnly || go.GetComponent<UIButton>() != null)) { throw new ArgumentException(path + " is not shown"); }
		return go;
	}

	/// <summary>Puts the text into the InputField, else the UILabel, on the object, as typing does.</summary>
	static string TypeText(string line)
	{
		int space = line.IndexOf(' ');
		GameObject go;
		try
		{
			go = Shown(space < 0 ? line : line.Substring(0, space));
		}
		catch (ArgumentException ex)
		{
			return ex.Message;
		}
		string text = space < 0 ? string.Empty : line.Substring(space + 1);
		var field = go.GetComponent<UnityEngine.UI.InputField>();
		if (field != null) { field.text = text; return null; }
		var label = go.GetComponent<UILabel>();
		if (label == null) { return go.name + " takes no typing"; }
		label.text = text;
		return null;
	}

	/// <summary>An object by a path below the component, by a path from a root, or by name anywhere.</summary>
	public static GameObject FindObject(string path, Component context = null)
	{
		Transform below = context == null ? null : context.transform.Find(path);
		if (below != null) { return below.gameObject; }
		GameObject found = GameObject.Find(path);
		if (found != null) { return found; }
		return Player.SceneRoots.SelectMany(r => r.GetComponentsInChildren<Transform>(true))
			.Where(t => t.name == path || t.GetPath().EndsWith("/" + path)).Select(t => t.gameObject).FirstOrDefault();
	}

	// ------------------------------------------------------------------ screen

	/// <summary>False below a widget or panel whose alpha has faded to zero.</summary>
	static bool Visible(Transform t)
	{
		for (; t != null; t = t.parent)
		{
			UIRect r = t.GetComponent<UIRect>();
			if (r != null && r.alpha <= 0f) { return false; }
		}
		return true;
	}

	/// <summary>The screen as text: the scene, the open page and popups, the active labels and textures, the OnGUI items.</summary>
	public static string Screen()
	{
		var sb = new StringBuilder();
		GameObject[] roots = Player.SceneRoots;
		string Open<T>() where T : Component
		{
			var names = roots.SelectMany(r => r.GetComponentsInChildren<T>())
				.SelectMany(h => Enumerable.Range(0, h.transform.childCount).Select(i => h.transform.GetChild(i).gameObject))
				.Where(g => g.activeInHierarchy && Visible(g.transform)).Select(g => g.name);
			return string.Join(", ", names);
		}
		sb.Append("== ").Append(Player.ActiveScene).Append(" | page: ").Append(Open<PageController>())
			.Append(" | popups: ").Append(Open<PopupController>()).Append('\n');
		foreach (GameObject root in roots)
		{
			foreach (UILabel l in root.GetComponentsInChildren<UILabel>())
			{
				if (l.enabled && !string.IsNullOrEmpty(l.text) && Visible(l.transform)) { sb.Append(l.transform.GetPath()).Append(": ").Append(l.text.Replace("\n", "\\n")).Append('\n'); }
			}
			foreach (UnityEngine.UI.Text t in root.GetComponentsInChildren<UnityEngine.UI.Text>())
			{
				if (t.enabled && !string.IsNullOrEmpty(t.text)) { sb.Append(t.transform.GetPath()).Append(": ").Append(t.text.Replace("\n", "\\n")).Append('\n'); }
			}
			foreach (UITexture t in root.GetComponentsInChildren<UITexture>())
			{
				if (t.enabled && t.mainTexture != null && t.mainTexture.name != "mTexture" && Visible(t.transform)) { sb.Append(t.transform.GetPath()).Append(" [").Append(t.mainTexture.name).Append("]\n"); }
			}
		}
		foreach (string g in UnityEngine.GUI.Drawn) { sb.Append("[gui] ").Append(g.Replace("\n", "\\n")).Append('\n'); }
		return sb.ToString();
	}
}
