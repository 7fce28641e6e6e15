/*
 * Shows a save or open file dialog with a preset file name, extension and filter, and returns the
 * chosen path.
 */
using Microsoft.Win32;

namespace WelmeTor.View.Util
{
    /// <summary>
    /// ファイルダイアログ表示
    /// </summary>
    public static class CommonDiaglogUtil
    {
        /// <returns>選択したファイルパス。キャンセル時は空文字</returns>
        public static string ShowSaveFileDialg(string defaultFileName, string defaultExt, string filter)
        {
            return Show(new SaveFileDialog(), defaultFileName, defaultExt, filter);
        }

        /// <returns>選択したファイルパス。キャンセル時は空文字</returns>
        public static string ShowOpenFileDialg(string defaultFileName, string defaultExt, string filter)
        {
            return Show(new OpenFileDialog(), defaultFileName, defaultExt, filter);
        }

        private static string Show(FileDialog dialog, string defaultFileName, string defaultExt, string filter)
        {
            dialog.FileName = defaultFileName;
            dialog.DefaultExt = defaultExt;
            dialog.Filter = filter;
            // ShowDialog returns a nullable bool, so only an explicit true counts as a choice;
            // false and null both give the empty string.
            return dialog.ShowDialog() == true ? dialog.FileName : string.Empty;
        }
    }
}
