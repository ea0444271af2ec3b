/*
 * Starts the Windows Forms application with the main form and routes unhandled exceptions to NLog.
 * UI-thread exceptions are logged and shown in a dialog, exceptions from other threads are only
 * logged, and an exception escaping Application.Run is shown as a startup error. The logger is
 * shut down on every exit so that buffered entries are written.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using NLog;
using SQLBeauty.App.Forms;

namespace SQLBeauty.App
{
    internal static class Program
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        [STAThread]
        public static void Main()
        {
            // These calls must come before any form or control is created, because
            // SetUnhandledExceptionMode cannot be changed afterwards. CatchException sends
            // UI-thread exceptions to OnThreadException instead of ending the process.
            Application.ThreadException += OnThreadException;
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            try
            {
                Log.Info("SQLBeauty 起動");
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Blocks until the main form closes; an exception thrown while constructing
                // MainForm reaches the catch below.
                Application.Run(new MainForm());
                Log.Info("SQLBeauty 正常終了");
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Application.Run で致命的な例外");
                ShowStartupError(ex);
            }
            finally
            {
                // Runs on every exit path, after the error dialog as well, so the log targets are
                // flushed and closed.
                LogManager.Shutdown();
            }
        }

        private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Log.Error(e.Exception, "UI スレッドの未処理例外");
            // After the dialog the message loop keeps running, so the application continues after
            // a UI-thread error.
            ShowFatalError(e.Exception);
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, so the second branch logs without one.
            // Nothing is shown to the user, only logged.
            var ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Log.Fatal(ex, "AppDomain の未処理例外 (IsTerminating={0})", e.IsTerminating);
            }
            else
            {
                Log.Fatal("AppDomain の未処理例外 (例外オブジェクト不明, IsTerminating={0})", e.IsTerminating);
            }
        }

        private static void ShowStartupError(Exception ex)
        {
            try
            {
                // A failure of the dialog itself is swallowed, so Main still reaches
                // LogManager.Shutdown.
                MessageBox.Show(
                    "SQLBeauty を起動できませんでした。\r\n\r\n" +
                    "zip ファイルを開いたまま、中の SQLBeauty.exe を起動していませんか？\r\n" +
                    "zip を任意のフォルダに展開 (「すべて展開」) してから、展開したフォルダの SQLBeauty.exe を起動してください。\r\n\r\n" +
                    "展開しても起動できない場合は、展開したフォルダに x86 / x64 / ja フォルダと DLL がそろっているか確認してください。\r\n\r\n" +
                    "詳細: " + (ex != null ? ex.Message : "(詳細不明)"),
                    "SQLBeauty - 起動エラー",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            catch
            {
                // 最後の手段。これ以上何もできない。
            }
        }

        private static void ShowFatalError(Exception ex)
        {
            try
            {
                MessageBox.Show(
                    "予期せぬエラーが発生しました。\r\n" +
                    "logs フォルダのログを確認してください。\r\n\r\n" +
                    (ex != null ? ex.Message : "(詳細不明)"),
                    "SQLBeauty - エラー",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            catch
            {
                // 最後の手段。これ以上何もできない。
            }
        }
    }
}
