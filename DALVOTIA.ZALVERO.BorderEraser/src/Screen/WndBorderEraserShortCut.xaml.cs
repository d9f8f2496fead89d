/*
 * A window whose Display flag turns true once it has loaded, so a caller can tell whether it was
 * actually shown. Its Dispose only records that disposal happened and releases nothing.
 */
using DALVOTIA.ZALVERO.Class;
using System;
using System.Windows;

namespace DALVOTIA.ZALVERO.BorderEraser.Screen
{
    /// <summary>
    /// WndBorderEraserShortCut.xaml の相互作用ロジック
    /// </summary>
    public partial class WndShortCut : Window, IDisposable
    {
        public bool Display { get; set; } = false;
        private bool disposedValue;

        public WndShortCut()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Display = true;
        }

        #region IDisposable 

        protected virtual void Dispose(bool disposing)
        {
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
