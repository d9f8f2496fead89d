/*
 * Lets the user pick a crop range on an image by dragging a rectangle, then crops the image to
 * that range. Img is scaled by ZoomRatio to fit the window. The drag is tracked in canvas
 * coordinates in StartX/StartY/EndX/EndY, with Init as the drag origin and isWriting marking a
 * drag in progress. A press on the canvas or on the margin around it starts a drag, mouse moves
 * redraw the rectangle, and the release fixes the end point and enables Set. Set divides the range
 * by ZoomRatio to get original pixels, crops a clone into Img and closes with Result true. Img
 * must be set before the window loads, since sizing reads its width and height.
 */
using ImageMagick;
using DALVOTIA.ZALVERO.Class;
using static DALVOTIA.ZALVERO.Class.Cnf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Shell;

namespace DALVOTIA.ZALVERO.BorderEraser.Screen
{
    /// <summary>
    /// WndBorderEraserManualCutting.xaml の相互作用ロジック
    /// </summary>
    public partial class WndBorderEraserManualCutting : Window, IDisposable
    {
        /// <summary>
        /// The image shown for cropping; after a successful Set it is replaced by the cropped copy,
        /// so the caller reads the result here when Result is true.
        /// </summary>
        public MagickImage? Img { get; set; }
        /// <summary>
        /// Displayed size divided by original size, at most 1.0; set by ImageSizeChange and used to
        /// turn canvas coordinates back into image pixels.
        /// </summary>
        private double ZoomRatio { get; set; }
        private const double BorderMargin = 10;
        private const double TitleBarHeight = 25;
        private bool disposedValue;
        private readonly WndBorderEraser WBE;
        /// <summary>
        /// True only after BtnSet_Click has cropped Img; cancelling sets it false.
        /// </summary>
        public bool Result;

        public WndBorderEraserManualCutting(WndBorderEraser w)
        {
            InitializeComponent();
            WBE = w;
        }

        /// <summary>カラーコード（標準色）列挙値</summary>
        private enum COLORS { Red = 0, Gold, Blue, Green, White }
        /// <summary>
        /// Stroke color for the drag rectangle, chosen by BtnColor_Click and read by WriteRectangle
        /// on every redraw.
        /// </summary>
        private COLORS Color { get; set; }

        /// <summary>画像描画の始点・終点座標数値</summary>
        private double StartX, StartY;
        /// <summary>
        /// EndX/EndY follow the pointer during a drag and are clamped to the canvas only on press
        /// and release; all four values are canvas coordinates, not image pixels.
        /// </summary>
        private double EndX, EndY;
        /// <summary>
        /// True between the press that starts a drag and its release; the move and release handlers
        /// ignore the mouse otherwise.
        /// </summary>
        private bool isWriting = false;
        /// <summary>
        /// The sentinel (-10000, -10000) marks that no drag has started. The release of a drag and
        /// BtnReSet_Click restore it.
        /// </summary>
        private System.Windows.Point Init = new(-10000, -10000);
        /// <summary>
        /// Last drawn rectangle, kept so the next redraw, a reset or a resize can find it; the
        /// initial placeholder is not a Rectangle, so Window_SizeChanged leaves it alone.
        /// </summary>
        private System.Windows.UIElement RectElement = new();

        #region "event"

        /// <summary> ロード時イベント </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded
            (object sender, RoutedEventArgs e)
        {
            ImageSizeChange();
        }

        /// <summary> サイズ変更時イベント </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_SizeChanged
            (object sender, SizeChangedEventArgs e)
        {
            // ImgBase has no height until the first ImageSizeChange, so Window_Loaded does the
            // first layout. A range already dragged is rescaled to the new ZoomRatio.
            if (ImgBase.ActualHeight != 0)
            {
                // Example: an old ratio of 0.5 and a new ratio of 0.6 give Scale 1.2, so StartX
                // 100 becomes 120 and the range keeps covering the same image pixels.
                double Scale = ZoomRatio;
                ImageSizeChange();
                Scale = ZoomRatio / Scale;
                StartX *= Scale;
                StartY *= Scale;
                EndX *= Scale;
                EndY *= Scale;
                if (RectElement is Rectangle Rect)
                {
                    Canvas.SetLeft(Rect, Canvas.GetLeft(Rect) * Scale);
                    Canvas.SetTop(Rect, Canvas.GetTop(Rect) * Scale);
                    Rect.Width *= Scale;
                    Rect.Height *= Scale;
                }
            }
            LblMessage.Content = "切取り範囲をドラッグして指定してください。切取り範囲は少し大きめがお勧めです。";
        }

        /// <summary>ウィンドウ上のマウス左ボタン押下時</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseLeftButtonDown
            (object sender, MouseButtonEventArgs e)
        {
            // Window coordinates, compared with the canvas margin to find where outside the canvas
            // the press fell.
            System.Windows.Point p = e.GetPosition(this);
            // Init is no longer the negative sentinel, so an origin is already set and this press
            // is ignored.
            if (Init.X > 0 || Init.Y > 0) return;

            // Presses in the margin snap the start to the canvas: each corner region maps to its
            // matching corner, and each edge region fixes one coordinate to that edge while taking
            // the other from the pointer relative to the canvas.
            if (p.X <= CanBase.Margin.Left && p.Y <= CanBase.Margin.Top)
            {
                StartX = EndX = StartY = EndY = 0;

            }
            else if (p.X < CanBase.Margin.Left
                    && p.Y > CanBase.Margin.Top + CanBase.ActualHeight)
            {
                StartX = EndX = 0;
                StartY = EndY = CanBase.ActualHeight;

            }
            else if (p.X > CanBase.Margin.Left + CanBase.ActualWidth
                    && p.Y > CanBase.Margin.Top + CanBase.ActualHeight)
            {
                StartX = EndX = CanBase.ActualWidth;
                StartY = EndY = CanBase.ActualHeight;
            }
            else if (p.X > CanBase.Margin.Left + CanBase.ActualWidth
                    && p.Y < CanBase.Margin.Top)
            {
                StartX = EndX = CanBase.ActualWidth;
                StartY = EndY = 0;

            }
            else if (p.X >= CanBase.Margin.Left
                    && p.Y < CanBase.Margin.Top)
            {
                var p1 = e.GetPosition(CanBase);
                StartX = EndX = p1.X;
                StartY = EndY = 0;

            }
            else if (p.X < CanBase.Margin.Left
                    && p.Y >= CanBase.Margin.Top)
            {
                var p1 = e.GetPosition(CanBase);
                StartX = EndX = 0;
                StartY = EndY = p1.Y;

            }
            else if (p.X > CanBase.ActualWidth
                    && p.Y <= CanBase.ActualHeight + CanBase.Margin.Top)
            {
                var p1 = e.GetPosition(CanBase);
                StartX = EndX = CanBase.ActualWidth;
                StartY = EndY = p1.Y;

            }
            else if (p.X <= CanBase.Margin.Left + CanBase.ActualWidth
                    && p.Y > CanBase.Margin.Top + CanBase.ActualHeight)
            {
                var p1 = e.GetPosition(CanBase);
                StartX = EndX = p1.X;
                StartY = EndY = CanBase.ActualHeight;
            }

            // The snapped point becomes the drag origin, and capturing on CanBase routes the
            // following moves and the release to the canvas handlers.
            Init = new(StartX, StartY);
            CanBase.CaptureMouse();
            isWriting = true;
            BtnSet.IsEnabled = false;
        }

        /// <summary>キャンバス上のマウス左ボタン押下時</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanBase_MouseLeftButtonDown
            (object sender, MouseButtonEventArgs e)
        {
            // Clears any earlier warning left by BtnSet_Click.
            LblMessage.Content = "";
            LblMessage.Background = Brushes.Transparent;
            Canvas canvas = (Canvas)sender;
            // The press point is the drag origin used by WriteRectangle; capturing the mouse keeps
            // moves and the release arriving while the pointer is off the canvas.
            Init = e.GetPosition(canvas);
            canvas.CaptureMouse();
            isWriting = true;
            BtnSet.IsEnabled = false;
            StartX = Init.X;
            StartY = Init.Y;
            EndX = Init.X;
            EndY = Init.Y;
            // Only the end point is clamped here; the start comes from a press on the canvas
            // itself.
            if (EndX < 0) EndX = 0;
            if (EndY < 0) EndY = 0;
            if (EndX > canvas.Width) EndX = canvas.Width;
            if (EndY > canvas.Height) EndY = canvas.Height;
        }

        /// <summary>
        /// キャンバス上のマウスボタンリリース時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanBase_MouseLeftButtonUp
            (object sender, MouseButtonEventArgs e)
        {
            if (isWriting)
            {
                Canvas canvas = sender as Canvas;
                isWriting = false;
                // The next press, in the margin too, starts a new drag.
                Init = new(-10000, -10000);
                canvas.ReleaseMouseCapture();
                BtnSet.IsEnabled = true;

                // The release position is clamped to the canvas, so a release outside it ends the
                // range on the nearest edge; for example, X -30 gives 0.
                EndX = e.GetPosition(canvas).X;
                EndY = e.GetPosition(canvas).Y;
                if (EndX < 0) EndX = 0;
                if (EndY < 0) EndY = 0;
                if (EndX > canvas.Width) EndX = canvas.Width;
                if (EndY > canvas.Height) EndY = canvas.Height;
            }
        }

        /// <summary>キャンバス上のマウス移動時</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanBase_MouseMove
            (object sender, MouseEventArgs e)
        {
            if (isWriting)
            {
                System.Windows.Point point = e.GetPosition(CanBase);
                // Raw pointer values, which may lie outside the canvas until the release clamps
                // them.
                EndX = point.X;
                EndY = point.Y;
                WriteRectangle(point);
            }
        }

        /// <summary>矩形を描画</summary>
        /// <param name="point"></param>
        private void WriteRectangle(System.Windows.Point point)
        {
            // Each move replaces the previous rectangle with a new one, so at most one drag
            // rectangle is on the canvas.
            CanBase.Children.Remove(RectElement);
            Rectangle rectangle = new Rectangle
            {
                StrokeThickness = 2,
                StrokeDashArray = new DoubleCollection() { 4, 1, 1, 1, 1, 1 },
                Width = Math.Abs(Init.X - point.X),
                Height = Math.Abs(Init.Y - point.Y)
            };

            // Red until BtnColor_Click chooses another color.
            switch (Color)
            {
                case COLORS.Red:
                    rectangle.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    break;
                case COLORS.Gold:
                    rectangle.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Gold);
                    break;
                case COLORS.Blue:
                    rectangle.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Blue);
                    break;
                case COLORS.Green:
                    rectangle.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Green);
                    break;
                case COLORS.White:
                    rectangle.Stroke = new SolidColorBrush(System.Windows.Media.Colors.White);
                    break;
            }

            // Past an edge, the rectangle is cut at that edge. For example, with Init.X 300 on a
            // 400-wide canvas, a pointer at 450 gives left 300 and width 100, and a pointer at -20
            // gives left 0 and width 300. Inside the canvas, the left side is the smaller of the
            // two X values.
            if (point.X > CanBase.ActualWidth)
            {
                Canvas.SetLeft(rectangle, Init.X);
                double W = CanBase.ActualWidth - Init.X;
                if (W < 0)
                    W = 0;
                rectangle.Width = W;
            }
            else if (point.X < 0)
            {
                Canvas.SetLeft(rectangle, 0);
                rectangle.Width = Init.X;
            }
            else
            {
                if (Init.X < point.X)
                    Canvas.SetLeft(rectangle, Init.X);
                else
                    Canvas.SetLeft(rectangle, point.X);
            }

            // Vertical counterpart of the horizontal clamping above, with Init.Y and the canvas
            // height.
            if (point.Y > CanBase.ActualHeight)
            {
                Canvas.SetTop(rectangle, Init.Y);
                double H = CanBase.ActualHeight - Init.Y;
                if (H < 0)
                    H = 0;
                rectangle.Height = H;
            }
            else if (point.Y < 0)
            {
                Canvas.SetTop(rectangle, 0);
                rectangle.Height = Init.Y;
            }
            else
            {
                if (Init.Y < point.Y)
                    Canvas.SetTop(rectangle, Init.Y);
                else
                    Canvas.SetTop(rectangle, point.Y);
            }

            CanBase.Children.Add(rectangle);
            RectElement = rectangle;
        }

        /// <summary>閉じるボタンクリック</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click
            (object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }

        /// <summary>設定ボタンクリック</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSet_Click
            (object sender, RoutedEventArgs e)
        {
            // The keyboard path calls this directly, so this check stops S or Enter from cropping
            // while a drag is in progress and the button is disabled.
            if (!BtnSet.IsEnabled) return;
            // Range in original image pixels; for example, a drag from (50,40) to (250,140) at
            // ZoomRatio 0.5 gives W 400 and H 200.
            double W = Math.Abs((StartX - EndX) / ZoomRatio);
            double H = Math.Abs((StartY - EndY) / ZoomRatio);
            // A range with fewer pixels than BEConfig.TotalPixels is refused with a red message
            // and a beep, and the window stays open; the checked casts throw OverflowException
            // instead of wrapping.
            if (checked((int)(W * H)) < BEConfig.TotalPixels)
            {
                LblMessage.Content = "　小さな画像になります。　";
                LblMessage.Background = Brushes.Red;
                Utl.Beep();
                return;
            }
            LblMessage.Content = "";
            LblMessage.Background = Brushes.Transparent;
            // 切り取って設定
            MagickImage miNew = (MagickImage)Img.Clone();
            // ResetPage clears the page offset so the crop geometry counts from the image's own
            // origin.
            miNew.ResetPage();
            double X = Math.Min(StartX, EndX);
            double Y = Math.Min(StartY, EndY);
            // The offset comes from the top-left corner of the range; in the example above, X 50
            // and Y 40 give an offset of (100, 80) and a 400 by 200 crop.
            miNew.Crop(new MagickGeometry
                (checked((int)(X / ZoomRatio)), checked((int)(Y / ZoomRatio)), checked((uint)W), checked((uint)H)));
            Img = miNew;
            Result = true;
            Close();
        }

        /// <summary>リセットボタンクリック</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnReSet_Click
            (object sender, RoutedEventArgs e)
        {
            // Returning Init to the sentinel lets the next press in the margin start a drag again.
            Init = new(-10000, -10000);
            StartX = 0;
            StartY = 0;
            EndX = 0;
            EndY = 0;
            CanBase.Children.Remove(RectElement);
            LblMessage.Content = "";
            LblMessage.Background = Brushes.Transparent;
        }

        /// <summary>キー押下時</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Utl.KeyReturnFlag = true;
            string KeyS = Utl.KeyHander(sender, e);
            // KeyHander's string names the key; an empty string means there is nothing to act on,
            // and the event is left untouched.
            if (KeyS == "") return;
            // R resets, S or Enter sets, and Escape or C cancels; those click handlers ignore
            // sender and arguments, so null is passed. Other keys stay unhandled for normal
            // processing.
            switch (KeyS)
            {
                case "R": BtnReSet_Click(this, null!); break;
                case "S":
                case "Enter": BtnSet_Click(this, null!); break;
                case "Escape":
                case "C": BtnCancel_Click(this, null!); break;
                default: e.Handled = false; return;
            }
            e.Handled = true;
        }

        /// <summary>色ボタンクリック時</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnColor_Click(object sender, RoutedEventArgs e)
        {
            // The button's Name picks the color; unknown names leave Color unchanged, and a change
            // shows from the next redraw during a drag.
            string BtnName = ((Button)sender).Name;
            switch (BtnName)
            {
                case "BtnRed":
                    Color = COLORS.Red;
                    break;
                case "BtnGold":
                    Color = COLORS.Gold;
                    break;
                case "BtnBlue":
                    Color = COLORS.Blue;
                    break;
                case "BtnGreen":
                    Color = COLORS.Green;
                    break;
                case "BtnWhite":
                    Color = COLORS.White;
                    break;
            }
        }

        #endregion

        #region "private"

        /// <summary>ロード時画像サイズ</summary>
        private void ImageSizeChange()
        {
            // The available area is the window minus the caption height, the status bar and 40
            // pixels of margin.
            var CL = new WindowChrome().CaptionHeight;
            Utl.DoEvents();
            double W = this.ActualWidth - 40;
            double H = (this.ActualHeight - CL) - StsBar.ActualHeight - 40;
            double W1 = Img.Width;
            double H1 = Img.Height;
            // 余白を除いて画像がウインドウに収る
            if (W1 <= W && H1 <= H)
            {
                // An image that already fits is shown at full size; it is never enlarged.
                ZoomRatio = 1.0;
                ImageLocation();
                return;
            }
            // Otherwise the smaller ratio makes both sides fit; for example, 800 by 500 available
            // for a 1600 by 800 image gives 0.5 and 0.625, so ZoomRatio is 0.5.
            double WR = W / W1;
            double HR = H / H1;
            ZoomRatio = Math.Min(WR, HR);
            ImageLocation();

        }

        /// <summary>画像描画サイズ設定</summary>
        private void ImageLocation()
        {
            var CL = new WindowChrome().CaptionHeight;
            double W = this.ActualWidth - 40;
            double H = (this.ActualHeight - CL) - StsBar.ActualHeight - 40;
            // The canvas gets the same size as the displayed image, so drag coordinates map
            // directly onto the picture.
            ImgBase.Width = Img.Width * ZoomRatio;
            ImgBase.Height = Img.Height * ZoomRatio;
            using MagickImage Tmp = (MagickImage)Img.Clone();
            Tmp.Resize(new Percentage(100.0 * ZoomRatio));
            ImgBase.Source = Utl.Bitmap2ImageSource(Tmp.ToBitmap());
            CanBase.Width = ImgBase.Width;
            CanBase.Height = ImgBase.Height;
            // Centers the canvas; with 800 available width and a 700-wide canvas, the left margin
            // is (800 - 700 + 20) / 2 = 60.
            CanBase.Margin = new Thickness((W - CanBase.Width + 20) / 2, (H - CanBase.Height + 20) / 2, 0, 0);

        }

        #endregion

        #region IDisposable 実装
        /// <summary>
        /// Only records disposal; no resources are released here.
        /// </summary>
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
