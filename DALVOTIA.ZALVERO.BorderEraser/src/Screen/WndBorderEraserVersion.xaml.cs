/*
 * Fills the version window when it loads. The text is the executing assembly's version with its
 * last two characters removed, followed by the creation date of BorderEraser.dll. The close button
 * only closes the window, and Dispose only sets a flag.
 */
using DALVOTIA.ZALVERO.Class;
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace DALVOTIA.ZALVERO.BorderEraser.Screen
{
    /// <summary>
    /// WndBorderEraserVersion.xaml の相互作用ロジック
    /// </summary>
    public partial class WndVersion : Window, IDisposable
    {
        private bool disposedValue;
        public WndVersion()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string sText = Assembly.GetExecutingAssembly().GetName().Version!.ToString();
            sText = sText.Substring(0, sText.Length - 2);
            // The date shown is the creation time of BorderEraser.dll in the start path, not a
            // value stored in the assembly.
            DateTime dt = File.GetCreationTime(Utl.GetStartPath + "BorderEraser.dll");
            // In a .NET custom format, the slash becomes the current culture's date separator, so
            // it is not always a literal slash.
            sText += "      " + dt.ToString("yyyy/MM/dd");
            TxtVersion.Text = sText;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region IDisposable 
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!disposedValue)
            {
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
