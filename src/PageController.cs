using UnityEngine;
using System.Collections;

/// <summary>
/// ページのコントローラー.
/// </summary>
public class PageController : MonoBehaviour
{
   public enum ePage
	{
		NONE,
		HomePage,
		TitlePage,
		TutorialPage,
	}
	/// <summary>
	/// The prefab path format.
	/// </summary>
	public string PrefabDirPathFormat = "Prefabs/Page/{0}";
	/// <summary>
	/// Route, RouteName and RouteChangeFlg are public fields that other scripts can use to share
	/// the route choice.
	/// </summary>
	public int Route;
    public string RouteName;
    //routeが切り替わるか判定
    public bool RouteChangeFlg;

   private static PageController s_pInstance;

	//The current page.
	private LorvitiaBasePage m_pCurPage;

	//Page parent
	private Transform m_pPageParent;
	//The game manage.
	private GameManager m_pGameMng;

	/// <summary>
	/// Initialize with the specified game manager.
	/// </summary>
	/// <param name="gameMng">Game manager.</param>
	public void Initialize(GameManager gameMng)
	{
		//Copy initialize.
		m_pGameMng = gameMng;
		// CallPage works only after Initialize has stored this instance; before that it logs a
		// warning and returns null.
		s_pInstance = this;
		m_pPageParent = this.gameObject.transform;
	}

	/// <summary>
	/// Calls the page.
	/// </summary>
	/// <returns>The page.</returns>
	/// <param name="pageType">Page type.</param>
	/// <param name="args">Arguments.</param>
	public static LorvitiaBasePage CallPage(ePage pageType,Hashtable args = null)
	{
		//Error Check.
		if(s_pInstance == null)
		{
			Debug.LogWarning("PageController is null.");
			return null;
		}

		//Make a page name.
		string page = string.Format(s_pInstance.PrefabDirPathFormat, pageType);

		//Page load.
		GameObject pageRes = Resources.Load(page) as GameObject;

		//Error Check.
		if(pageRes == null)
		{
			//Page is undefined.
			Debug.LogWarning(string.Format("page is undefind... path={0}", page));
			return null;
		}

		//Page instance.
		GameObject pageObj = Instantiate(pageRes);
		// The new page is parented and placed before the old one is destroyed, so there is no
		// frame without a page.
		pageObj.transform.parent       = s_pInstance.m_pPageParent;
		pageObj.transform.localPosition= pageRes.transform.localPosition;
		pageObj.transform.localScale   = pageRes.transform.localScale;

		//本来欲しかったスクリプトをコンポーネントとして取得
		LorvitiaBasePage basePage = pageObj.GetComponent<LorvitiaBasePage>();
		if(basePage != null)
		{
			//Initialization.
			basePage.SetParentScript(s_pInstance);
			// A prefab without an LorvitiaBasePage is still instantiated, but the current page
			// becomes null and the next call will not dispose of it.
			basePage.Initialize(args);
		}

		//The previous page Delete.
		if(s_pInstance.m_pCurPage != null)
		{
			//Discard.
			s_pInstance.m_pCurPage.PageDispose();
			Destroy(s_pInstance.m_pCurPage.gameObject);
		}

		//Make a current page.
		s_pInstance.m_pCurPage = basePage;

		return basePage;
	}

	//現在の表示ページ.
	public LorvitiaBasePage CurrentPage
	{
		// Reads the static instance, so it reflects the last Initialize call, not this component.
		get{ return s_pInstance.m_pCurPage;}
	}
}
