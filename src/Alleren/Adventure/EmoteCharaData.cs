/*
 * Script step that plays a character emote once its files arrive. Execute looks up head, body and
 * timeline file names for anim_name in the start-up JSON, strips any version query, and starts
 * three separate downloads. Every download completes into OnDataLoadEnd. When the third result
 * arrives, that callback fires an Animator trigger on the chosen character. Execute must run
 * first, because it sets the animator and image controller that the callback uses.
 */
using Alleren.Lib;
using System.Collections.Generic;
using UnityEngine;

namespace Alleren.Adventure
{
    /// <summary>
    /// 表情エモートパネルオブジェクト生成用データクラス
    /// </summary>
    public class EmoteCharaData : ScriptData
    {

        /// <summary>
        /// Numeric order matters: OnDataLoadEnd treats only values strictly between none (0) and
        /// MAX as named Animator triggers, so new trigger types belong before MAX.
        /// </summary>
        public enum AnimType
        {
            none = 0,

            //--- SLIDE IN -----
            slidein_left,
            slidein_right,
            slidein_top,
            slidein_bottom,

            //--- SLIDE OUT -----
            slideout_left,
            slideout_right,
            slideout_top,
            slideout_bottom,

            //--- SCALE -----
            scale_in,
            scale_out,

            //--- SHAKE -----
            shake,

            //----- SOO -----
            pop,
            nod,
            question_right,
            question_left,
            jump,
            double_jump,
            swing,

            MAX,
        }

        /// <summary>
        /// Cast to int and used as an index into the arrays passed to Execute: center 0, left 1,
        /// right 2, all 3.
        /// </summary>
        public enum TargetChara
        {
            center = 0,
            left,
            right,
            all,
        }

        //--- アニメタイプ -----
        public AnimType anim_type;

        //--- ターゲットキャラ -----
        public TargetChara target_chara;

        //--- アニメーションパターン -----
        public string anim_name;

        //--- ボディ名 -----
        public string body_name;

        //--- 表情ファイル名 -----
        public string head_file_name;

        //--- ボディファイル名 -----
        public string body_file_name;

        //--- タイムラインファイル名 -----
        public string timeline_file_name;

        public string state;

        CharaImgCtrl m_pCharaImgCtrl;
        int m_sLoadCnt = 0;
        Animator m_pCharaAnimator;
        /// <summary>
        /// Collects each downloaded byte array; only its count is read, as the signal that all
        /// three files have arrived.
        /// </summary>
        List<byte[]> m_pDataList;

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="anim_name"></param>
        /// <param name="anim_type"></param>
        public EmoteCharaData(string anim_name, AnimType anim_type, TargetChara target_chara, string body_name,string state)
        {
            TypeName = typeof(EmoteCharaData);
            this.anim_name = anim_name;
            this.body_name = body_name;
            this.state = state;
            this.anim_type = anim_type;
            this.target_chara = target_chara;
            m_pDataList = new List<byte[]> ();
        }

        /// <summary>
        /// エモートデータ読み込み
        /// </summary>
        /// <param name="chara_img_ctrls"></param>
        /// <param name="animators"></param>
        public void Execute(CharaImgCtrl[] chara_img_ctrls, Animator[] animators)
        {
            int charaIndex = (int)target_chara;
            // An empty anim_name skips the whole step, so no loaders are created and no trigger
            // fires.
            if (anim_name!= string.Empty)
            {
                m_pCharaImgCtrl = chara_img_ctrls[charaIndex];
                m_pCharaAnimator = animators[charaIndex];
                JSONObject reObj = GameDataManager.start_up_json["route"]["emote"];
                string[] splitKey = new string[] { "?ver=" };
                // If the emote entry is missing, the three file names keep their earlier values
                // (null on a fresh instance), and the downloads below still start with them.
                if (reObj != null && reObj[anim_name] != null)
                {
                    this.head_file_name = reObj[anim_name]["head"].str;
                    // Split keeps the text before the first "?ver=", e.g. "a.bytes?ver=3" becomes
                    // "a.bytes"; a name without the marker is returned whole.
                    this.head_file_name = head_file_name.Split(splitKey, System.StringSplitOptions.None)[0];

                    // The body file is looked up under the body_name value rather than a fixed
                    // key, so each body variant maps to its own file.
                    this.body_file_name = reObj[anim_name][body_name].str;
                    this.body_file_name = body_file_name.Split(splitKey, System.StringSplitOptions.None)[0];

                    this.timeline_file_name = reObj[anim_name]["timeline"].str;
                    this.timeline_file_name = timeline_file_name.Split(splitKey, System.StringSplitOptions.None)[0];
                }
                // Each loader gets its own GameObject and subscribes to the same callback; the
                // three downloads may finish in any order.
                GameObject obj = new GameObject("EmoteLoader");
                ResourceLoader loader = obj.AddComponent<ResourceLoader>();
                loader.BytesLoadEnd += OnDataLoadEnd;
                loader.DownLoad(ResourceLoader.eResourceType.bytes, head_file_name);

                obj = new GameObject("EmoteLoader");
                loader = obj.AddComponent<ResourceLoader>();
                loader.BytesLoadEnd += OnDataLoadEnd;
                loader.DownLoad(ResourceLoader.eResourceType.bytes, body_file_name);

                obj = new GameObject("EmoteLoader");
                loader = obj.AddComponent<ResourceLoader>();
                loader.BytesLoadEnd += OnDataLoadEnd;
                loader.DownLoad(ResourceLoader.eResourceType.bytes,timeline_file_name);

            }
               
        }

        /// <summary>
        /// seqIndex and the byte contents are not read; only the number of arrivals decides when
        /// the emote plays.
        /// </summary>
        private void OnDataLoadEnd(int seqIndex, byte[] data)
        {
            m_pDataList.Add(data);

            if (m_pDataList.Count >= 3)
            {
                int animTypeInt = (int)anim_type;

                //--- パターンAnimation -----
                if (0 < animTypeInt && animTypeInt < (int)AnimType.MAX)
                {
                    // For example, anim_type nod fires the trigger "nod", so Animator trigger
                    // names must match the enum member names.
                    m_pCharaAnimator.SetTrigger(anim_type.ToString());
                }
                //--- 顔のみAnimation -----
                else
                {
                    // none or MAX lands here: the character is simply shown and its image is put
                    // back at the local origin.
                    m_pCharaAnimator.SetTrigger("show");
                    m_pCharaImgCtrl.transform.localPosition = Vector2.zero;
                }

                m_pCharaAnimator = null;
                m_pCharaImgCtrl = null;
                Resources.UnloadUnusedAssets();
            }
        }
    }
}
