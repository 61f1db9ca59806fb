/*
 * Error popup for missing game data that shows a caller-supplied message and offers to quit or to
 * contact support by mail. Start picks the button texts, support address and subject word from the
 * device language. The mail button builds a report body with app, OS, device and language details,
 * derives a platform tag for the subject and opens a mailto link.
 */
using System.Collections;
using UnityEngine;
using Alleren.Lib;
using System;

public class GameDataClashPopupCtr : LorvitiaBasePopup
{
    public UILabel MessageLbl;
    public UILabel QuitBtnLbl;
    public UILabel MailBtnLbl;

    private string m_pMessageText;

    private string Mail_Address;
    private string Inquiry;
    private string Body;

    public override void Initialize(Hashtable args)
    {
        // message_text must be a string or absent; any other type makes the cast throw.
        m_pMessageText = (string)args["message_text"];
    }

    protected override void Start()
    {
        base.Start();

        MessageLbl.text = m_pMessageText;

        // Japanese and French get their own texts and address, and every other language falls back
        // to English.
        switch (Application.systemLanguage.ToString())
        {
            case "Japanese":
                QuitBtnLbl.text = "終了する";
                MailBtnLbl.text = "お問い合わせ";
                Mail_Address = "support_jp@mail.example";
                Inquiry = "お問い合わせ";
                break;
            case "French":
                QuitBtnLbl.text = "Quitter";
                MailBtnLbl.text = "Contactez nous";
                Mail_Address = "support_fr@mail.example";
                Inquiry = "Enquête";
                break;
            default:
                QuitBtnLbl.text = "Quit";
                MailBtnLbl.text = "Contact Us";
                Mail_Address = "support_en@mail.example";
                Inquiry = "Inquiry";
                break;
        }
    }

    public void OnClickQuitBtn()
    {
        Application.Quit();
    }

    public void OnClickMailBtn()
    {
        Body = "\n\n~ Game Data is Not Found ~\n\n";

        Body = Body + "Bundle : " + Application.productName + " / " + Application.version + "\n";
        Body = Body + "OS : " + SystemInfo.operatingSystem + "\n";
        Body = Body + "Device : " + SystemInfo.deviceModel + "\n";
        Body = Body + "DeviceLanguage : " + Application.systemLanguage.ToString() + "\n";

        string Title;

        // The platform tag comes from searching the whole body, which includes the OS and device
        // model. Android is checked first, so a body mentioning both Android and Amazon gets
        // "-and".
        if (Body.IndexOf("Android") >= 0)
        {
            Title = "【" + Application.productName + "-and】" + Inquiry + "<Game Data Crash Report>";
        }
        else if (Body.IndexOf("iPhone") >= 0)
        {
            Title = "【" + Application.productName + "-iOS】" + Inquiry + "<Game Data Crash Report>";
        }
        else if (Body.IndexOf("Amazon") >= 0)
        {
            Title = "【" + Application.productName + "-ama】" + Inquiry + "<Game Data Crash Report>";
        }
        else
        {
            Title = "【" + Application.productName + "-???】" + Inquiry + "<Game Data Crash Report>";
        }

        // Subject and body are percent-encoded separately so spaces, newlines and brackets survive
        // in the mailto URI. The address is added unencoded.
        Body = Uri.EscapeDataString(Body);
        Title = Uri.EscapeDataString(Title);

        Application.OpenURL("mailto:" + Mail_Address + "?subject=" + Title + "&body=" + Body);
    }
}
