using System;
using System.Drawing.Imaging;
using System.IO;
using System.Media;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace DALVOTIA.ZALVERO.Class
{
    /// <summary>
    /// 画面・ファイル・キー入力の共通処理
    /// </summary>
    public static class Utl
    {
        #region "パス"
        /// <summary>
        /// 起動フォルダー（末尾は区切り文字）。WndBorderEraser が設定する。
        /// </summary>
        public static string GetStartPath { get; set; } = string.Empty;

        /// <summary>
        /// \ と / をこの OS の区切り文字にそろえ、末尾を区切り文字にする。
        /// </summary>
        public static string PathFormat(string? FilePath)
        {
            string Result = (FilePath ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar)
                                                       .Replace('/', Path.DirectorySeparatorChar);
            return Result.EndsWith(Path.DirectorySeparatorChar) ? Result : Result + Path.DirectorySeparatorChar;
        }

        // 一時フォルダー
        public static string GetTmpDirectory() => PathFormat(Path.GetTempPath());

        // ユーザーのアプリケーションデータフォルダー
        public static string GetUserDirectory() =>
            PathFormat(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        #endregion

        #region "その他"
        public static string GetGUID() => Guid.NewGuid().ToString();

        public static void Beep() => SystemSounds.Beep.Play();

        /// <summary>
        /// 溜まっている画面処理を済ませる。
        /// </summary>
        public static void DoEvents()
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        /// <summary>
        /// 表示を済ませてから待つ。
        /// </summary>
        public static void Sleep(int Milliseconds)
        {
            DoEvents();
            Thread.Sleep(Milliseconds);
        }

        /// <summary>
        /// System.Drawing.Bitmap を WPF の ImageSource にする（別スレッドでも使えるよう Freeze）。
        /// </summary>
        public static ImageSource Bitmap2ImageSource(System.Drawing.Bitmap Bmp)
        {
            BitmapData Data = Bmp.LockBits(new System.Drawing.Rectangle(0, 0, Bmp.Width, Bmp.Height),
                                           ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                BitmapSource Source = BitmapSource.Create(Bmp.Width, Bmp.Height, 96, 96, PixelFormats.Bgra32, null,
                                                          Data.Scan0, Data.Stride * Bmp.Height, Data.Stride);
                Source.Freeze();
                return Source;
            }
            finally
            {
                Bmp.UnlockBits(Data);
            }
        }
        #endregion

        #region "キー入力"
        /// <summary>
        /// false の間、KeyHander は "" を返す。
        /// </summary>
        public static bool KeyReturnFlag { get; set; } = true;

        /// <summary>
        /// 押されたキーの名前。"Ctrl+"・"Shift+"・"Ctrl+Shift+" の後に、英字、Left/Up/Right/Down、
        /// PageUp、PageDown、Home、End、Enter、Escape、F01～F24、テンキーは P0～P9。修飾キー単独は ""。
        /// Alt 付きは "Alt+" が入るので、Alt なしのキーとは別の名前になる。
        /// </summary>
        public static string KeyHander(object sender, KeyEventArgs e)
        {
            if (KeyReturnFlag == false) return "";

            // Alt 押下中は SystemKey、IME 処理中は ImeProcessedKey に本来のキーが入る
            Key K = e.Key == Key.System ? e.SystemKey : e.Key == Key.ImeProcessed ? e.ImeProcessedKey : e.Key;
            string Name;
            if (K >= Key.F1 && K <= Key.F24) Name = "F" + (K - Key.F1 + 1).ToString("00");
            else if (K >= Key.NumPad0 && K <= Key.NumPad9) Name = "P" + (K - Key.NumPad0);
            else
            {
                switch (K)
                {
                    case Key.LeftCtrl:
                    case Key.RightCtrl:
                    case Key.LeftShift:
                    case Key.RightShift:
                    case Key.LeftAlt:
                    case Key.RightAlt:
                    case Key.LWin:
                    case Key.RWin:
                        return "";
                    // 同じ値の別名があるキーは名前を固定する
                    case Key.PageUp: Name = "PageUp"; break;
                    case Key.PageDown: Name = "PageDown"; break;
                    case Key.Enter: Name = "Enter"; break;
                    default: Name = K.ToString(); break;
                }
            }

            ModifierKeys Mod = e.KeyboardDevice.Modifiers;
            return (Mod.HasFlag(ModifierKeys.Control) ? "Ctrl+" : "") +
                   (Mod.HasFlag(ModifierKeys.Alt) ? "Alt+" : "") +
                   (Mod.HasFlag(ModifierKeys.Shift) ? "Shift+" : "") + Name;
        }
        #endregion
    }
}
