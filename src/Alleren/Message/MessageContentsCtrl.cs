/*
 * Drives the message screen. A request for the message list is sent, and its reply opens the
 * partner-selection view. From that view a single message view can be opened and left again. The
 * orientation in effect when the reply arrived is remembered, so closing the screen switches back
 * to landscape only if the device was landscape before it opened. m_bIsPortrait is set only by the
 * reply, so CloseMessageContents relies on ShowMessageContents having completed first.
 */
using UnityEngine;
using Alleren.Lib;

namespace Alleren.Message
{
    /// <summary>
    /// Message contents controller.
    /// </summary>
    public class MessageContentsCtrl : MonoBehaviour
    {
        // scenes \\
        public PartnerSelectView PartnerSelectViewCom;
        public MessageView MessageViewCom;

        // logic \\
        private bool    m_bIsPortrait;
        private JSONObject m_pMessageData;

        // Use this for initialization
        void Start ()
        {
            // Both views start hidden, and nothing is shown until the message list reply arrives.
            PartnerSelectViewCom.gameObject.SetActive (false);
            MessageViewCom.gameObject.SetActive (false);
        }

        public void ShowMessageContents()
        {
            // Each request gets its own new GameObject carrying a ServerRequest, and the reply is
            // routed to OnCallbackGetMessageApi.
            GameObject pApiObj = new GameObject("MESSAGES_LIST");
            ServerRequest pSr = pApiObj.AddComponent<ServerRequest>();
            pSr.ApiCallback += OnCallbackGetMessageApi;

            WWWForm param = new WWWForm();
            param.AddField("uid", GameDataManager.GameDatas.user_id);
            param.AddField("language", GameDataManager.GameDatas.select_lang);
            param.AddField("os", SystemInfo.operatingSystem);
            param.AddField("app_id", GameDataManager.GameDatas.app_number);
            param.AddField("version", Application.version);

            pSr.SetParam(ServerRequest.eApi.messages_list, param);
        }

        void OnCallbackGetMessageApi(ServerRequest.eApi apiType, JSONObject json)
        {
            // The current orientation is saved before portrait is forced, so that
            // CloseMessageContents knows whether to restore landscape.
            m_bIsPortrait = GameDataManager.GameDatas.screen_portrait;
            if (!m_bIsPortrait)
            {
                GameDataManager.SetScreenOrientation (true);
            }
            PartnerSelectViewCom.gameObject.SetActive (true);
            // Only the message_data node of the reply is kept, and the same node is handed to the
            // partner list.
            m_pMessageData = json["message_data"];
            PartnerSelectViewCom.Initialize (m_pMessageData);
        }
        
        public void CloseMessageContents()
        {
            PartnerSelectViewCom.gameObject.SetActive (false);
            MessageViewCom.gameObject.SetActive (false);
            // Landscape is restored only when it was the orientation at open time; a screen opened
            // in portrait stays portrait.
            if (!m_bIsPortrait)
            {
                GameDataManager.SetScreenOrientation (false);
            }
        }

        public void ShowMessageView (int partnerId, JSONObject data)
        {
            PartnerSelectViewCom.gameObject.SetActive (false);
            MessageViewCom.gameObject.SetActive (true);
            // The partner list is hidden before the message view is initialized with the chosen
            // partner id and that partner's data.
            MessageViewCom.Initialize (partnerId, data);
        }

        public void ShowPartnerSelectView()
        {
            PartnerSelectViewCom.gameObject.SetActive (true);
            MessageViewCom.gameObject.SetActive (false);

            // The list re-checks its read state each time it is shown again after a message view.
            PartnerSelectViewCom.CheckReadState();
        }
    }
}
