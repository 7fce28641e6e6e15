/*
 * Keeps the program to one running instance through a named mutex held from startup until exit.
 * Any exception left unhandled on the UI thread is logged and shown in an OS message box.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using log4net;
using log4net.Config;
using WelmeTor.Log;
using WelmeTor.Util;

namespace WelmeTor
{
	public partial class App : Application
	{
		private const string MUTEX_NAME_DOUBLE_START_PREVENTION = @"Global\{3E63FDD4-4189-4119-8D88-000D968A1A62}";

		Mutex _mutex = new Mutex(false, MUTEX_NAME_DOUBLE_START_PREVENTION);

		public App()
		{
			this.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(OnAppDispatcherUnhandledException);
		}

		private void OnAppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			ZLogger.Error(e.Exception.StackTrace, "OnAppDispatcherUnhandledException");
			var result = MessageUtil.ShowOsMessageBox(MessageId.MSG01010006);
			if (result == System.Windows.MessageBoxResult.OK)
			{
				e.Handled = true;
				this.Shutdown();
			}
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			// A zero timeout makes this a non-blocking check, and false means another instance
			// owns the mutex. The handle is nulled so that OnExit does not release a mutex this
			// process never acquired.
			if (!_mutex.WaitOne(0, false))
			{
				_mutex.Close();
				_mutex = null;

				//正常な初期化が出来ていない為アプリケーション終了要求送信(終了要求通知が格納される)
				Shutdown();
				return;
			}

			base.OnStartup(e);
		}

    protected override void OnExit(ExitEventArgs e)
		{
			base.OnExit(e);

			//初期化に失敗してない場合終了時にMutex解放
			if (_mutex != null)
			{
				_mutex.ReleaseMutex();
				_mutex.Close();
			}
		}
  }
}
