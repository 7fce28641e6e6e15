using System.Linq;

namespace WelmeTor.Util
{
    /// <summary>
    /// Numbering starts at 1, and each later member takes the previous value plus one, so
    /// MSG03010012 is 12; insert new members only at the end to keep existing values.
    /// </summary>
    internal enum MessageId
    {
        /// <summary>
        /// MSG03010001	検索ワードが入力されていません。
        ///             Search word was not entered.
        /// </summary>
        MSG03010001 = 1,

        /// <summary>
        /// MSG03010002	指定の条件でプロジェクタの検索決行
        ///             Projector search is performed under specified conditions.
        /// </summary>
        MSG03010002,

        /// <summary>
        /// MSG03010003	既にグループを選択しています。選択しているグループからプロジェクタを検索しますか？
        ///             The group has already been selected. Search for projectors from the selected group?
        /// </summary>
        MSG03010003,

        /// <summary>
        /// MSG03010004	削除しますか？
        ///             Do you want to delete?
        /// </summary>
        MSG03010004,

        /// <summary>
        /// MSG03010005	登録しますか？
        ///             Is it registered?
        /// </summary>
        MSG03010005,

        /// <summary>
        /// MSG01010006	データベースに接続できません。
        ///             Cannot connect to the database.
        /// </summary>
        MSG01010006,

        /// <summary>
        /// Lampのみのチャレンジのパスワード入力エラー(ViewModelからMainWindowViewModelへ渡す)
        /// </summary>
        MSG03010007,

        /// <summary>
        /// Lampをチャレンジモードに変更(ViewModelからMainWindowViewModelへ渡す)
        /// </summary>
        MSG03010008,

        /// <summary>
        /// Lampをもとの時間に戻す(ViewModelからMainWindowViewModelへ渡す)
        /// </summary>
        MSG03010009,

        /// <summary>
        /// Lampのみのチャレンジのパスワード入力確認(ViewModelからMainWindowViewModelへ渡す)
        /// </summary>
        MSG03010010,

        /// <summary>
        /// Challenge機能のパスワード入力エラー(ViewModelからMainWindowViewModelへ渡す)
        /// </summary>
        MSG03010011,

        /// <summary>
        /// Challenge機能のパスワード入力確認(ViewModelからMainWindowViewModelへ渡す)
        /// </summary>
        MSG03010012,
    }
}
