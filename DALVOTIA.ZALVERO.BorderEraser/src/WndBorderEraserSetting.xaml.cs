/*
 * Settings window that edits working copies of the saved configuration and writes them back: fuzz
 * percentage, two on/off flags, two side sizes and their product. Loaded copies Cnf.BEConfig into
 * fields and shows them. The change handlers update a field and then compare all fields with the
 * saved values to set Update and the Save button. Save checks the sizes, writes the fields into
 * Cnf.BEConfig, calls Cnf.SaveConfig and closes. Closing asks for confirmation while Update is
 * true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using DALVOTIA.ZALVERO.Class;

namespace DALVOTIA.ZALVERO.BorderEraser
{
    public partial class WndBorderEraserSetting : IDisposable
    {

        /// <summary>
        /// Shared images for both toggle buttons; NotCreateDestFile and SourceFileDelete pick ON or
        /// OFF by flag.
        /// </summary>
        readonly ImageSource ON = new BitmapImage(new Uri("pack://application:,,,/Resources/on.png", UriKind.Absolute));
        readonly ImageSource OFF = new BitmapImage(new Uri("pack://application:,,,/Resources/off.png", UriKind.Absolute));
        /// <summary>
        /// The window that opened this one; its Config field is passed by reference to
        /// Cnf.SaveConfig on save.
        /// </summary>
        readonly Screen.WndBorderEraser WEraser;

        // ぼかし比率
        int _Fuzz;

        // ぼかしファイル作成抑止フラグ
        bool _NotCreateFileFlag = true;
        bool _DeleteSourceFileFlag;

        // 最大ピクセル関連
        int _Side1Pixel = 640;
        /// <summary>
        /// These defaults are overwritten from Cnf.BEConfig in Window_Loaded.
        /// </summary>
        int _Side2Pixel = 480;
        int _TotalPixels;

        /// <summary>
        /// True while any edited value differs from the saved configuration; drives
        /// BtnSave.IsEnabled and the prompt in Window_Closing.
        /// </summary>
        bool Update;

        public WndBorderEraserSetting(Screen.WndBorderEraser wEraser)
        {
            InitializeComponent();
            WEraser = wEraser;
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // ヘッダー文字列の変更
            this.Title = "環境設定";

            Update = false;  //ウィンドウが開かれた時点では保存ボタンはEnableにしない

            // 初期化
            _Fuzz = Cnf.BEConfig.Fuzz;
            _NotCreateFileFlag = Cnf.BEConfig.NotCreateFileFlag;
            _DeleteSourceFileFlag = Cnf.BEConfig.DeleteSourceFileFlag;
            _Side1Pixel = Cnf.BEConfig.Side1Pixel;
            _Side2Pixel = Cnf.BEConfig.Side2Pixel;
            _TotalPixels = Cnf.BEConfig.TotalPixels;

            // Filling the controls raises ValueChanged and TextChanged, whose handlers recompute
            // the fields and the Save state from the values being shown.
            DisplayValue();

        }

        /// <summary>
        /// 閉鎖処理要求時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            // 更新されたまま画面が閉じられようとした場合に警告を発っする
            if (Update)
            {
                // 制御を戻し終了を停止させる
                if (MessageBox.Show(this, "データが更新されています。\r\n\r\n本当に閉じますか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    // Answering No keeps the window open with its edits; Yes lets it close without
                    // saving.
                    e.Cancel = true;
                }

            }

        }

        private void SldFuzz_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while InitializeComponent is still building the window, before
            // this label exists. Window_Loaded sets the real value later.
            if (lblFuzzPercent is null)
            {
                return;
            }

            // The cast truncates, so 42.7 shows "42%" and stores 42.
            lblFuzzPercent.Content = ((int)e.NewValue).ToString() + "%";
            _Fuzz = (int)e.NewValue;

            // Every handler compares all the settings, so Update and the Save button stay on
            // while any of them differs from Cnf.BEConfig.
            if (IsSameAsConfig())
            {
                Update = false;
            }
            else
            {
                Update = true;
            }

            BtnSave.IsEnabled = Update;

        }

        private void BtnNotCreateDestImage_Click(object sender, RoutedEventArgs e)
        {
            // Each click flips the flag and swaps the ON/OFF image to match.
            _NotCreateFileFlag = !_NotCreateFileFlag;
            NotCreateDestFile(_NotCreateFileFlag);

            if (IsSameAsConfig())
            {
                Update = false;
            }
            else
            {
                Update = true;
            }

            BtnSave.IsEnabled = Update;
        }

        private void BtnDeleteSourceFile_Click(object sender, RoutedEventArgs e)
        {
            _DeleteSourceFileFlag = !_DeleteSourceFileFlag;
            SourceFileDelete(_DeleteSourceFileFlag);

            if (IsSameAsConfig())
            {
                Update = false;
            }
            else
            {
                Update = true;
            }

            BtnSave.IsEnabled = Update;
        }

        private void TxtSide1_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The text is dropped when it holds no digit 0-9; IsMatch looks for a digit anywhere
            // in e.Text.
            e.Handled = !DigitRegex().IsMatch(e.Text);
            // ↑ 類似したメソッド　TextBox.PreviewTextInput
        }

        private void TxtSide1_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Paste is blocked because pasted text does not pass through PreviewTextInput, so it
            // would skip the digit check.
            if (e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
            // ↑ DataObject.Pasting()より簡単に記述できる
        }

        private void TxtSide2_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !DigitRegex().IsMatch(e.Text);
            // ↑ 類似したメソッド　TextBox.PreviewTextInput
        }

        private void TxtSide2_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
            // ↑ DataObject.Pasting()より簡単に記述できる
        }

        private void TxtSideX_TextChanged(object sender, TextChangedEventArgs e)
        {

            // Guards against TextChanged firing during InitializeComponent, before all three
            // controls exist.
            if (txtSide1 is null | txtSide2 is null | lblTotalPixel is null)
            {
                return;
            }

            // If either box is empty, or a size or the total is out of int range, the previous
            // sizes, total and Save state stay as they were.
            if (int.TryParse(txtSide1.Text, out int Result) & int.TryParse(txtSide2.Text, out int Result2)
                && (long)Result * Result2 <= int.MaxValue)
            {

                _Side1Pixel = Result;
                _Side2Pixel = Result2;
                // Example: 640 × 480 = 307,200.
                _TotalPixels = Result * Result2;

                lblTotalPixel.Content = _TotalPixels.ToString("#,0");  // 桁区切り表示

                // Only the total is compared, so swapping the sides (480 × 640) alone leaves Save
                // disabled.
                if (!IsSameAsConfig())
                {
                    Update = true;
                    BtnSave.IsEnabled = true;
                }
                else
                {
                    Update = false;
                    BtnSave.IsEnabled = false;
                }
            }

        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {

            // 空欄や大きすぎる値のままでは保存しない
            if (!int.TryParse(txtSide1.Text, out int Side1) | !int.TryParse(txtSide2.Text, out int Side2)
                || (long)Side1 * Side2 > int.MaxValue)
            {
                // The boxes are checked again here with the same rule as TextChanged, because that
                // handler keeps the last valid sizes while the boxes may still hold invalid text.
                MessageDisplay("最大ピクセルを正しく入力してください。", true);
                Utl.Beep();
                return;
            }

            // 保存
            Cnf.BEConfig.Fuzz = _Fuzz;
            Cnf.BEConfig.NotCreateFileFlag = _NotCreateFileFlag;
            Cnf.BEConfig.DeleteSourceFileFlag = _DeleteSourceFileFlag;
            // int.Parse cannot fail after the check above, and the product two lines down stays
            // within int range.
            Cnf.BEConfig.Side1Pixel = int.Parse(txtSide1.Text);
            Cnf.BEConfig.Side2Pixel = int.Parse(txtSide2.Text);
            Cnf.BEConfig.TotalPixels = Cnf.BEConfig.Side1Pixel * Cnf.BEConfig.Side2Pixel;

            Cnf.SaveConfig(ref WEraser.Config);

            // Clearing Update before the close call below keeps Window_Closing from asking for
            // confirmation.
            Update = false;
            BtnSave.IsEnabled = false;
            MessageDisplay("保存しました。");

            // 完了通知
            Utl.Beep();
            Utl.Sleep(1000);

            // 設定ウィンドウを閉じる
            BtnClose_Click(this, null);

        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {

            // 自分自身を閉じる
            this.Close();

        }

        /// <summary>
        /// 設定値を画面表示
        /// </summary>
        private void DisplayValue()
        {
            // あえて代入を優先する
            SldFuzz.Value = _Fuzz;

            NotCreateDestFile(_NotCreateFileFlag);
            SourceFileDelete(_DeleteSourceFileFlag);

            // Each Text assignment raises TextChanged, which rereads both boxes. The label below
            // is then set from _TotalPixels as those handlers left it.
            txtSide1.Text = _Side1Pixel.ToString();
            txtSide2.Text = _Side2Pixel.ToString();
            lblTotalPixel.Content = _TotalPixels.ToString("#,0");
        }

        /// <summary>
        /// ぼかし後ファイルを作成するか？の画像の切換
        /// </summary>
        /// <param name="Flag"><see langword="true"/>なら、作成しない<br /><see langword="false"/>なら作成する</param>
        private void NotCreateDestFile(bool Flag)
        {
            if (Flag)
            {
                imgNotCreateDestImage.Source = ON;
            }
            else
            {
                imgNotCreateDestImage.Source = OFF;
            }
        }

        /// <summary>
        /// 元画像ファイルを削除するか？の画像の切換
        /// </summary>
        /// <param name="Flag"><see langword="true"/>なら、削除<br /><see langword="false"/>なら削除しない</param>
        private void SourceFileDelete(bool Flag)
        {
            if (Flag)
            {
                imgDeleteSourceFile.Source = ON;
            }
            else
            {
                imgDeleteSourceFile.Source = OFF;
            }
        }


        private void MessageDisplay(string message, bool Red = false)
        {
            TxtMessage.Text = message;
            // Errors are shown in red and other messages in blue.
            if (Red)
            {
                TxtMessage.Foreground = Brushes.Red;
            }
            else
            {
                TxtMessage.Foreground = Brushes.Blue;
            }
        }


        [System.Text.RegularExpressions.GeneratedRegex("[0-9]")]
        private static partial System.Text.RegularExpressions.Regex DigitRegex();


        /// <summary>
        /// 画面の設定値が全て保存済みの値と同じか（縦横は積で比べる）
        /// </summary>
        private bool IsSameAsConfig()
        {
            // Sizes are compared by product only, so 320 × 960 (307,200) counts as equal to a
            // saved 640 × 480.
            return _Fuzz == Cnf.BEConfig.Fuzz
                && _NotCreateFileFlag == Cnf.BEConfig.NotCreateFileFlag
                && _DeleteSourceFileFlag == Cnf.BEConfig.DeleteSourceFileFlag
                && _TotalPixels == Cnf.BEConfig.TotalPixels;
        }

        /// <summary>
        /// 保存ボタンのEnable
        /// </summary>
        private void EnableSave()
        {
            BtnSave.IsEnabled = Update;
        }


        #region IDisposable Support

        private bool disposedValue = false; // 重複する呼び出しを検出するには

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Only this flag is set, and repeated Dispose calls change nothing further.
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }

}
