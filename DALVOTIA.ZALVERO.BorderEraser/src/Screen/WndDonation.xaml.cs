/*
 * Window that shows the BEConfig StartCount and DispoCount values and offers a button that opens a
 * pre-filled mail. The mail button URL-encodes a subject and body as UTF-8, builds a mailto link
 * and hands it to the shell, which opens the registered mail client. If starting it throws, an
 * error message asks the user to send the mail by hand. Dispose only marks the window disposed and
 * frees nothing.
 */
using DALVOTIA.ZALVERO.Class;
using static DALVOTIA.ZALVERO.Class.Cnf;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;

namespace DALVOTIA.ZALVERO.BorderEraser.Screen
{
    /// <summary>
    /// Interaction logic for WndDonation.xaml
    /// </summary>
    public partial class WndDonation : Window , IDisposable
    {
        private bool disposedValue;

        public WndDonation()
        {
            InitializeComponent();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #region "イベントハンドラ"
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TxtStartCount.Text = BEConfig.StartCount.ToString("#,0");
            TxtDispoCount.Text = BEConfig.DispoCount.ToString("#,0");
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnMailTo_Click(object sender, RoutedEventArgs e)
        {
            // UTF-8 keeps the Japanese subject and body intact once percent-encoded in the link.
            Encoding enc = Encoding.GetEncoding("UTF-8");
            string BeMail = "info@donation.example";
            string BeSubject = "寄付希望";
            BeSubject = HttpUtility.UrlEncode(BeSubject, enc);
            string BeBody = "可能ならお名前もしくはハンドル名：\r\n" + "寄付口数(1口;500円です)：\r\n" + "改善要望等自由に記述してください：";
            BeBody = HttpUtility.UrlEncode(BeBody, enc);

            try
            {
                // UseShellExecute lets the shell resolve the mailto link; without it Process.Start
                // would try to run the string as a file.
                Process.Start(new ProcessStartInfo($"mailto:{BeMail}?subject={BeSubject}&body={BeBody}")
                {
                    UseShellExecute = true
                });
            }
            catch
            {
                System.Windows.MessageBox.Show("残念ながら、メーラーが設定されていないようです。\r\n\r\n" +
                         "メールソフトを立ち上げ、メール送信してください。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion
    }
}
