/*
 * Writes a user action as one comma-separated info entry through ZLogger.Info.
 */
namespace WelmeTor.Log
{
    public static class UserOperationLog
    {
        public static void Write(ControlLog ctrl, ActionLog action, string label, string option)
        {
            ZLogger.Info($"UserOperation, {ctrl}, {action}, {label}, {option}");
        }
    }
}
