/*
 * A small borderless window that shows an indeterminate progress bar centred on its owner while a
 * task runs.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace WelmeTor.ViewComponents.Windows
{
    /// <summary>
    /// 処理中表示。オーナーの中央に小さく表示し、下端のボタンは覆わない。
    /// </summary>
    public class WaitCircle : Window
    {
        public WaitCircle()
        {
            Width = 160;
            Height = 60;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = new StackPanel
            {
                Margin = new Thickness(10),
                Children =
                {
                    new TextBlock { Text = "Processing..." },
                    new ProgressBar { IsIndeterminate = true, Height = 16 },
                },
            };
        }

        /// <summary>
        /// タスクが終わるまでモーダル表示する
        /// </summary>
        public void ExceuteTask(Task task)
        {
            // The continuation is attached before ShowDialog, because ShowDialog does not return
            // until the window closes. It runs whether the task succeeds, fails or is cancelled,
            // and sends Close through the window's dispatcher.
            task.ContinueWith(_ => Dispatcher.InvokeAsync(Close));
            ShowDialog();
        }
    }
}
