/*
 * Lists three user-interface actions: selecting, clicking and double-clicking.
 */
namespace WelmeTor.Log
{
    public enum ActionLog
    {
        Select,
        Click,
        DoubleClick
    }
}
