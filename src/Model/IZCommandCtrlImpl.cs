/*
 * Declares three operations that each take a Zprojector, and KindOfTrace names two trace scopes.
 */
namespace WelmeTor.Model
{
    public interface IZCommandCtrlImpl
    {
        void GetDetailInfos(Zprojector pj);
        /// <summary>
        /// ALL 情報をトレースする
        /// </summary>
        void TraceAll(Zprojector pj);

        /// <summary>
        /// 詳細情報のみトレースする
        /// </summary>
        void TraceOnlyDetail(Zprojector pj);

    }

    /// <summary>
    /// All is 63 and DetailOnly is 60, both explicit, so reordering keeps them.
    /// </summary>
    public enum KindOfTrace
    {
        All = 63,
        DetailOnly = 60
    }
}
