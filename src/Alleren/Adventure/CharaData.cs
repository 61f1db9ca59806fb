/*
 * Describes a character command for one display slot and carries it out in Execute on that slot's
 * image controller and animator. A non-empty anim_name loads its texture through a ResourceLoader,
 * and OnCharaTexLoadEnd shows it once loaded. An empty name instead hides the slot, or every slot
 * for TargetChara.all. Execute keeps the target's controller, animator and texture list in fields
 * for the callback, and records the shown file per slot in GameDatas.prev_chara_file_names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Alleren.Adventure
{
	/// <summary>
	/// キャラ.
	/// </summary>
	public class CharaData : ScriptData
	{
//<chara_in:キャラ01.png:slidein_left:left>	
		public AnimType anim_type;
		public TargetChara target_chara;
		public string anim_name = null;
		/// <summary>
		/// Set true only for chara_out; Execute does not read it and goes by the empty name
		/// instead.
		/// </summary>
		public bool chara_out;

		/// <summary>
		/// Set by Execute, then read and cleared by OnCharaTexLoadEnd.
		/// </summary>
		private CharaImgCtrl	m_pCharaImgCtrl;
        private List<Texture2D> m_pImgList;
		/// <summary>
		/// Number of textures still pending; the callback finishes at zero.
		/// </summary>
		private int m_sLoadCnt;
        private Animator m_pCharaAnimator;

		/// <summary>
        /// キャラのコンストラクタ
		/// </summary>
        /// <param name="anim_name">ファイル名</param>
		/// <param name="anim_type">アニメーションの種類</param>
        /// <param name="target_chara">表示位置（左、中央、右）</param>
		public CharaData(string anim_name, AnimType anim_type, TargetChara target_chara, bool chara_out)
		{
            this.chara_out = chara_out;
            if (!chara_out) {
                TypeName = typeof(CharaData);
                this.anim_name = anim_name;
                this.anim_type = anim_type;
                this.target_chara = target_chara;
            }
            else{
                TypeName = typeof(CharaData);
                this.anim_name = anim_name;
                this.anim_type = anim_type;
                this.target_chara = target_chara;
            }
		}

		public override string ToString ()
		{
			return string.Format ("chara data:anim_type={0},anim_name={1}",anim_type,anim_name);
		}

		/// <summary>
		/// Both arrays are indexed by TargetChara as a number (center 0, left 1, right 2), so each
		/// needs an entry at every index used.
		/// </summary>
		public void Execute(CharaImgCtrl[] chara_img_ctrls, Animator[] animators) {

			this.m_pImgList = new List<Texture2D>();

			int target = (int)target_chara;
			if (anim_name != string.Empty) {
				m_pCharaImgCtrl = chara_img_ctrls [target];
				m_pCharaAnimator = animators [target];
				string[] names = null;
				// Rewrites the path in place, e.g. "texture/chara/a.png" becomes
				// "texture/animation/a.png", then "animation/a.png"; ToString afterwards shows the
				// rewritten name.
				anim_name = anim_name.Replace ("/chara/", "/animation/");
				anim_name = anim_name.Replace ("texture/", string.Empty);
				// Only names containing ".png" are loaded; other names load nothing and set no
				// textures, though the name is still recorded below.
				if (anim_name.IndexOf (".png") != -1) {
					names = new string[]{ anim_name };
				} 
				// One load a name; OnCharaTexLoadEnd sets the textures when the last one arrives.
				m_sLoadCnt = (names != null) ? names.Length : 0;
				for (int i = 0; i < m_sLoadCnt; i++) {
					// Each load gets its own new GameObject carrying a ResourceLoader.
					ResourceLoader loader = new GameObject ("CharaLoader").AddComponent<ResourceLoader> ();
					loader.TextureLoadEnd += OnCharaTexLoadEnd;
					loader.Load (ResourceLoader.eResourceType.texture, names [i]);
				}
				GameDataManager.GameDatas.prev_chara_file_names [target] = anim_name;
			Debug.Log("anim_name : "+ anim_name);
			Debug.Log("anim_type : " + anim_type);
			} else {
				// Values 1 to 18 fire the trigger with the member's name; none fires "hide".
				int anim = (int)anim_type;
				if (target_chara == TargetChara.all) {
					// Walks chara_img_ctrls.Length slots but triggers animators[i], so animators
					// must be at least as long.
					for (int i = 0; i < chara_img_ctrls.Length; i++) {
						if (anim > 0 && anim < (int)AnimType.MAX) {
							animators [i].SetTrigger (anim_type.ToString ());
						} else {
							animators [i].SetTrigger ("hide");
						}
						// Cleared so prev_chara_file_names shows the slot as empty; the
						// single-slot branch below does the same.
						GameDataManager.GameDatas.prev_chara_file_names [i] = string.Empty;
					}
				} else {
					m_pCharaImgCtrl = chara_img_ctrls [target];
					m_pCharaAnimator = animators [target];
					if (anim > 0 && anim < (int)AnimType.MAX) {
						m_pCharaAnimator.SetTrigger (anim_type.ToString ());
					} else {
						m_pCharaAnimator.SetTrigger ("hide");
					}
					GameDataManager.GameDatas.prev_chara_file_names [target] = string.Empty;
				}
			}
		}

		/// <summary>
		/// Runs once for each loaded texture; seqIndex is not used.
		/// </summary>
		private void OnCharaTexLoadEnd(int seqIndex, Texture2D tex) {
			// Clamp keeps the texture from repeating at its edges.
			tex.wrapMode = TextureWrapMode.Clamp;
			m_pImgList.Add(tex);
			m_sLoadCnt--;
			if(m_sLoadCnt <= 0) {
				int anim = (int)anim_type;
				// An entry animation with a named trigger keeps its own motion; otherwise "show"
				// fires and the image goes back to its local origin.
				if (anim > 0 && anim < (int)AnimType.MAX) {
					m_pCharaAnimator.SetTrigger (anim_type.ToString ());
				} else {
					m_pCharaAnimator.SetTrigger ("show");
					m_pCharaImgCtrl.transform.localPosition = Vector2.zero;
				}
				// 0.3f is passed to SetTextures as given.
				m_pCharaImgCtrl.SetTextures(m_pImgList, 0.3f);
				// Drops this object's references to the animator, controller and texture list
				// before Resources.UnloadUnusedAssets runs.
				m_pCharaAnimator = null;
				m_pCharaImgCtrl = null;
				m_pImgList = null;
				Resources.UnloadUnusedAssets ();
			}else {
				tex.wrapMode = TextureWrapMode.Clamp;
				m_pImgList.Add(tex);
				m_sLoadCnt--;
				if(m_sLoadCnt <= 0) {
					int anim = (int)anim_type;
					if (anim > 0 && anim < (int)AnimType.MAX) {
						m_pCharaAnimator.SetTrigger (anim_type.ToString ());
					} else {
						m_pCharaAnimator.SetTrigger ("show");
						m_pCharaImgCtrl.transform.localPosition = Vector2.zero;
					}
					m_pCharaImgCtrl.SetTextures(m_pImgList, 0.3f);
					m_pCharaAnimator = null;
					m_pCharaImgCtrl = null;
					m_pImgList = null;
					Resources.UnloadUnusedAssets ();
				}
			}
		}

		/// <summary>
		/// Member names must match animator trigger names, because Execute and the callback fire
		/// anim_type.ToString(). MAX only bounds the range check and is never fired.
		/// </summary>
		public enum AnimType
		{
			none = 0,
			slidein_left = 1,
			slidein_right = 2,
			slidein_top = 3,
			slidein_bottom = 4,
			slideout_left = 5,
			slideout_right = 6,
			slideout_top = 7,
			slideout_bottom = 8,
			scale_in = 9,
			scale_out = 10,
			shake = 11,
			pop = 12,
			nod = 13,
			question_right = 14,
			question_left = 15,
			jump = 16,
			double_jump = 17,
			swing = 18,
			MAX = 19
		}

		/// <summary>
		/// center, left and right double as indices into the slot arrays; all is handled only when
		/// the name is empty.
		/// </summary>
		public enum TargetChara
		{
			center =0,
			left = 1,
			right = 2,
			all = 3
		}
	}
}
