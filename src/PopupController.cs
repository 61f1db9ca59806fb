/*
 * Manages popups shown under one parent object and keeps the active instance reachable through a
 * static instance, so any script can open or close a popup without holding a reference. There are
 * two independent slots: the ordinary popup slot used by CallPopup and ClosePopup, and the
 * connecting-indicator slot used by CreateConnectingPopup and CloseConnectingPopup. Opening a
 * popup loads a prefab from Resources by the enum member's name, instantiates it under this
 * object, hands it the controller and close callback, initializes it with the args table, and then
 * disposes and destroys whatever popup held that slot before. Initialize must run first, because
 * every static entry point checks the instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class PopupController : MonoBehaviour
{
	
	/// <summary>
	/// Each member's name is used as the prefab file name, so a member only works if a prefab with
	/// exactly that name exists under the popup prefab folder.
	/// </summary>
	public enum ePopup
	{
		NONE = 0,

		AlbumPopup_Portrait,
		AlbumPopup_Landscape,
		ShopPopup_Portrait,
		ShopPopup_Landscape,
		MessagePopup,
		NameInputPopup,
		MenuPopup_Portrait,
		MenuPopup_Landscape,
		SettingPopup_Portrait,
		SettingPopup_Landscape,
		TestViewPopup,
		heartDisappearedPopup,
		ConnectingPopup,
		TurningPointPopup_Portrait,
		TurningPointPopup_Landscape,
		StillPopup,
		SharePopup,
		ReviewPopup,
		LanguagePopup,
		AppQuitPopup,
		DebugPopup,
		NewsPopup_Portrait,
		NewsPopup_Landscape,
		SupportPopup_Portrait,
		SupportPopup_Landscape,
		ProfilPopUp_Portrait,
		RouteChoicePopup,
		ExtraScenarioBuyPopup,
		MainMenuPopup,
		ChapterPopup,
		CollectionPopup,
		PresentPopup,
		UserLoginPopup,
		FinalChapterTurningPointPopup,
		LeadingPresentPopup,
		EpiloguePopup,
		NormalEndPopup,
		MaintenancePopup,
		MoveAdPopup,
		DataInheritancePopup,
		UserDataMergePopup,
		GameDataClashPopup,
	}

	public Alleren.Lib.SoundManager SoundManager;

	/**
	 * Statics
	 */
	static private PopupController s_pInstance;
	
	/**
	 * Privates
	 */
	private Transform	 m_pPopupParent;			// ポップアップオブジェクトの親
	/// <summary>
	/// Holds the popup opened by CallPopup; each new CallPopup replaces it, so at most one ordinary
	/// popup is tracked at a time.
	/// </summary>
	private LorvitiaBasePopup	 m_pCurPopup;			// 現在設定されているポップアップ
	/// <summary>
	/// Kept apart from m_pCurPopup so a connecting indicator can be open alongside an ordinary
	/// popup without either replacing the other.
	/// </summary>
	private LorvitiaBasePopup	 m_pConnectingPopup;	// 現在設定されている通信中ポップアップ
	
	/**
	 * Constants
	 */
	public string PrefabDirPathFormat = "Prefabs/Popup/{0}";
	
	/**
	 * Properties
	 */
	public Alleren.Lib.SoundManager SoundMng { get { return SoundManager == null ? null : SoundManager; } }
	public static bool IsCurrentPopup { get { return s_pInstance != null && s_pInstance.m_pCurPopup != null; } }
	public static LorvitiaBasePopup CurrentPopup { get { return s_pInstance == null || s_pInstance.m_pCurPopup == null ? null : s_pInstance.m_pCurPopup; } }

	/**
	 * Initialize
	 */
	public void Initialize( GameManager gameMng = null )
	{
		// Until this runs, s_pInstance is null and every static method either returns null with a
		// warning or does nothing.
		s_pInstance = this;
		m_pPopupParent = transform;
	}
	
	/**
	 * CallPopup
	 */
	public static LorvitiaBasePopup CallPopup( PopupController.ePopup popupType, Hashtable args = null, Action closeCallback = null )
	{
		if ( s_pInstance == null )
		{
			Debug.LogWarning("PopupController is null.");
			return null;
		}
		
		// Prefab読み込み
		string path = string.Format( s_pInstance.PrefabDirPathFormat, popupType );
		// The enum is formatted by its name, so ePopup.ShopPopup_Portrait loads
		// "Prefabs/Popup/ShopPopup_Portrait"; Resources.Load returns null when no asset is at that
		// path.
		GameObject popupObj = Resources.Load( path ) as GameObject;
		if ( popupObj == null )
		{
			Debug.LogWarning( string.Format( "popup is undefind... path={0}", path ) );
			return null;
		}
		
		GameObject setObj = Instantiate<GameObject>( popupObj );
		// Assigning transform.parent keeps the world transform, so the prefab's local position and
		// scale are copied back afterwards to place it relative to the parent.
		setObj.transform.parent = s_pInstance.m_pPopupParent;
		setObj.transform.localPosition = popupObj.transform.localPosition;
		setObj.transform.localScale = popupObj.transform.localScale;
		
		LorvitiaBasePopup popupScript = setObj.GetComponent<LorvitiaBasePopup>();
		if ( popupScript != null )
		{
			// The controller and close callback are given to the popup before Initialize receives
			// the args table.
			popupScript.SetParentScript( s_pInstance, closeCallback );
			popupScript.Initialize( args );
		}
		
		// The previous popup is disposed and destroyed only after the new one is instantiated and
		// initialized, so both exist for the rest of this call; Destroy itself takes effect at the
		// end of the frame.
		if ( s_pInstance.m_pCurPopup != null )
		{
			s_pInstance.m_pCurPopup.PopupDispose();
			Destroy( s_pInstance.m_pCurPopup.gameObject );
		}
		
		// If the prefab has no LorvitiaBasePopup this becomes null, so the object stays in the scene
		// untracked.
		s_pInstance.m_pCurPopup = popupScript;
		
		return popupScript;
	}


	public static void ClosePopup()
	{
		if ( s_pInstance == null )
		{
			return;
		}
		
		if ( s_pInstance.m_pCurPopup != null )
		{
			// Unlike the replacement path in CallPopup, this calls neither PopupDispose nor
			// Destroy; it calls Close and drops the reference.
			s_pInstance.m_pCurPopup.Close();
			s_pInstance.m_pCurPopup = null;
		}
	}

	/// <summary>
	/// Follows the same load, place, initialize and replace steps as CallPopup, but always uses the
	/// ConnectingPopup prefab and the separate connecting slot.
	/// </summary>
	public static LorvitiaBasePopup CreateConnectingPopup( Hashtable args = null, Action closeCallback = null )
	{
		if ( s_pInstance == null )
		{
			Debug.LogWarning("PopupController is null.");
			return null;
		}
		
		// Prefab読み込み
		string path = string.Format( s_pInstance.PrefabDirPathFormat, PopupController.ePopup.ConnectingPopup );
		GameObject popupObj = Resources.Load( path ) as GameObject;
		if ( popupObj == null )
		{
			Debug.LogWarning( string.Format( "popup is undefind... path={0}", path ) );
			return null;
		}
		
		GameObject setObj = Instantiate<GameObject>( popupObj );
		setObj.transform.parent = s_pInstance.m_pPopupParent;
		setObj.transform.localPosition = popupObj.transform.localPosition;
		setObj.transform.localScale = popupObj.transform.localScale;
		
		LorvitiaBasePopup popupScript = setObj.GetComponent<LorvitiaBasePopup>();
		if ( popupScript != null )
		{
			popupScript.SetParentScript( s_pInstance, closeCallback );
			popupScript.Initialize( args );
		}
		
		if ( s_pInstance.m_pConnectingPopup != null )
		{
			s_pInstance.m_pConnectingPopup.PopupDispose();
			Destroy( s_pInstance.m_pConnectingPopup.gameObject );
		}
		
		s_pInstance.m_pConnectingPopup = popupScript;
		
		return popupScript;
	}

	public static void CloseConnectingPopup()
	{
		if ( s_pInstance == null )
		{
			return;
		}
		
		if ( s_pInstance.m_pConnectingPopup != null )
		{
			s_pInstance.m_pConnectingPopup.Close();
			s_pInstance.m_pConnectingPopup = null;
		}
	}
}
