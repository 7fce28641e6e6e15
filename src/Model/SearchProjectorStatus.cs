namespace WelmeTor.Model
{
    /// <summary>
    /// Search screen states; values are implicit, so inserting a member shifts every later number.
    /// </summary>
    public enum SearchProjectorStatus
    {
        /// <summary>
        /// 未読込
        /// </summary>
        NoGroups,

        /// <summary>
        /// 読み込み完了
        /// </summary>
        Ready,

        /// <summary>
        /// 検索開始
        /// </summary>
        NotFound,

        /// <summary>
        /// 検索結果あり
        /// </summary>
        ResultsFound,

        /// <summary>
        /// グループ登録画面へ遷移
        /// </summary>
        ReadyToEntry,

        /// <summary>
        /// グループ情報クリア
        /// </summary>
        Clear
    }
}
