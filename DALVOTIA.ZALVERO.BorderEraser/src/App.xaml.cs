/*
 * Allows one running instance per named mutex: startup takes it without waiting and shows the main
 * window, or warns and shuts down when another process holds it, and exit releases it only if this
 * instance owns it.
 */
using System.Threading;
using System.Windows;

namespace DALVOTIA.ZALVERO.BorderEraser
{
    public partial class App
    {
        // Mutex (二重起動防止用)
        Mutex? mutex = new Mutex(false, "BorderEraser");

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            /* スタートアップ制御 */
            if (mutex.WaitOne(0, false) == false)
            {
                MessageBox.Show("BorderEraser は既に起動しています。", "二重起動防止", MessageBoxButton.OK, MessageBoxImage.Warning);
                mutex.Close();
                // Clearing the field makes Application_Exit, which Shutdown raises, skip
                // ReleaseMutex on a mutex this instance never acquired.
                mutex = null;
                Shutdown();
                return;
            }

            // ピクセル境界線消去のメイン画面表示
            new Screen.WndBorderEraser().Show();

        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            /* 終了処理 */
            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }
    }
}
