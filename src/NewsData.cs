/// <summary>
/// Holds one news item's id, title, body and read flag, all stored as strings exactly as passed to
/// the constructor.
/// </summary>
public  class NewsData {

    public string id;				/// 0:ID
    public string title;			/// 1:タイトル
    public string description;	/// 2:本文
    public string is_read;        /// 既読フラグ

    public NewsData(string id, string title, string description, string is_read)
    {
        this.id = id;
        this.title = title;
        this.description = description;
        this.is_read = is_read;
    }

}
