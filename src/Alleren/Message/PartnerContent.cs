/*
 * Builds one row of the partner list from that partner's JSON. The constructor finds the Thumb,
 * Name, Time and NewMark children and sets the name in the selected language. It fills in the time
 * label but hides it, hides the new mark, and starts a thumbnail download. The load callback then
 * shows the image at its own size.
 */
using UnityEngine;
using Alleren.Lib;

namespace Alleren.Message
{
	public class PartnerContent
	{
		public GameObject			Content;
		public UITexture			ThumbTex;
		public UILabel				NameLbl;
		public UILabel				TimeLbl;
		public UITexture			NewTex;
		public int					PartnerId;
		public JSONObject			JsonData;

		/// <summary>
		/// メッセージコンテンツ
		/// </summary>
		/// <param name="content">画面上のオブジェクト</param>
		/// <param name="pData">１パートナー分のデータ</param>
		public PartnerContent(GameObject content, JSONObject pData)
		{
			Content						= content;
			JsonData					= pData;
			var tra						= content.transform;

			ThumbTex					= tra.Find("Thumb"		).GetComponent<UITexture>();
			NameLbl						= tra.Find("Name"		).GetComponent<UILabel>();
			NameLbl.text				= pData["partner_name"][GameDataManager.GameDatas.select_lang].str;
			TimeLbl						= tra.Find("Time"		).GetComponent<UILabel>();
			TimeLbl.text				= TimeManager.Instance.GetRecoveryTimeStr();
			// PartnerSelectView may turn NewTex back on, but the time label stays off here.
			TimeLbl.enabled				= false;
			
			NewTex						= tra.Find("NewMark"	).GetComponent<UITexture>();
			NewTex.enabled				= false;

			string imgUrl				= pData["partner_thumb"].str;

			// サムネのリソースロード
			// ※「?」が入ったままロードできないらしいので切る！
			int urlSplitPos = imgUrl.IndexOf("?");
			if(urlSplitPos != -1)
			{
				imgUrl = imgUrl.Substring(0, urlSplitPos);
			}
			// Each row creates its own loader object. OnTextureLoadEnd fills the thumbnail when
			// the download ends and only logs a warning if the image is null.
			var loaderObj = new GameObject("ThumbLoader");
			var loader = loaderObj.AddComponent<ResourceLoader>();
			loader.TextureLoadEnd += OnTextureLoadEnd;
			loader.DownLoad(ResourceLoader.eResourceType.texture, imgUrl);
		}

		/// <summary>
		/// サムネのロード完了
		/// </summary>
		/// <param name="seqId">シーケンス番号</param>
		/// <param name="thumbImg">サムネ画像</param>
		private void OnTextureLoadEnd(int seqId, Texture2D thumbImg)
		{
			if(thumbImg == null)
			{
				Debug.LogWarning("thumb img is null!");
				return;
			}

			ThumbTex.mainTexture	= thumbImg;
			ThumbTex.width			= thumbImg.width;
			ThumbTex.height			= thumbImg.height;
		}
	}
}
