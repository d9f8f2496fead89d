/*
 * Main window of an image border-trimming tool. It collects image paths from the file or folder
 * dialogs or from drag and drop, keeps only those with a known extension, and adds them to the
 * shared wait queue in ClsDataStore. BorderErase then disposes the previous ClsBE, creates a fresh
 * one for the next image and starts it with EditStart; the first call also starts a background
 * preload task. Menu items, buttons and keyboard shortcuts all go through the same Click handlers,
 * and each handler first checks that its menu item is enabled. Saving or closing an image moves on
 * to the next queued file or, when CBE.WaitCount is 0, resets the window through AfterDisposal.
 * Configuration is loaded in the constructor and saved when the window closes, and a timer with a
 * random delay starts one background exchange whose reply can reveal the notification button.
 */
using Microsoft.Win32;
using DALVOTIA.ZALVERO.BorderEraser.Class;
using DALVOTIA.ZALVERO.Class;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static DALVOTIA.ZALVERO.BorderEraser.Class.ClsBE;

namespace DALVOTIA.ZALVERO.BorderEraser.Screen;

public partial class WndBorderEraser : Window, IDisposable
{
    /// <summary>
    /// Folder name under the user directory; the constructor appends it to Utl.GetUserDirectory()
    /// to build ConfigPath.
    /// </summary>
    public const string MyName = "DradaZa\\BorderEraser";

    /// <summary>
    /// When false, PreviewDragEnter, PreviewDrop and PreviewKeyDown refuse input. Both save
    /// handlers set it back to true after the last queued file is done.
    /// </summary>
    public bool InputEnableFlag { get; set; } = true;

    /// <summary>
    /// A field rather than a property, because Cnf.LoadConfig and Cnf.SaveConfig take it by ref,
    /// and C# cannot pass a property by ref.
    /// </summary>
    public DefineConfig Config;

    /// <summary>
    /// Created once in the constructor with this window. It does the saving in both save handlers
    /// and runs the preload loop, which is cancelled through its CancellationSource.
    /// </summary>
    public readonly ClsBE_GetSetImage GetSetImg;

    /// <summary>
    /// Null until the first BorderErase, then replaced on each call. Most handlers use it without a
    /// null check and rely on their menu items staying disabled until BorderErase has assigned it.
    /// </summary>
    public ClsBE CBE;

    /// <summary>
    /// Shared store. WaiteQueue receives every accepted path, and PreLoadQueue is replaced in
    /// AfterDisposal.
    /// </summary>
    private readonly ClsDataStore DS = ClsDataStore.GetInstance();

    /// <summary>
    /// One-second DispatcherTimer started by a drop. Its tick stops it and calls BorderErase, so
    /// editing begins on a later dispatcher turn, after the drop handler has returned and the
    /// window has been activated.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer timer;
    /// <summary>
    /// Only MenuHelp_Click assigns this; BtnNotify_Click declares a local of the same name.
    /// </summary>
    private ProcessStartInfo pInfo;
    /// <summary>
    /// Assigned on the first BorderErase and never cleared, so one preload task serves the whole
    /// session.
    /// </summary>
    private Task? PreLoadTask;

    /// <summary>
    /// Set in the constructor with a trailing separator from Utl.PathFormat; Window_Loaded appends
    /// the Config.Sys file name to it.
    /// </summary>
    private static string ConfigPath;
    /// <summary>
    /// Write-only. On the UI thread the text changes at once; from another thread the change is
    /// queued with BeginInvoke, so the setter returns before the text is updated.
    /// </summary>
    public string DisplayFileName
    {
        set
        {
            if (TxtFileName.Dispatcher.CheckAccess() == true)
            {
                TxtFileName.Text = value;
            }
            else
            {
                TxtFileName.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        TxtFileName.Text = value;
                    }
                ));
            }
        }
    }

    /// <summary>
    /// One-shot suppression: when not empty, the next Slider_ValueChanged skips
    /// CBE.Slider_ValueChanged and clears this field, so code can move the slider without rerunning
    /// the cut.
    /// </summary>
    public string Slider_ValueChanged_Caller = string.Empty;

    /// <summary>
    /// Pairs a notification number with the address to open for it.
    /// </summary>
    public struct NotifyInfo
    {
        public int LastNotifyNumber;
        public string NotReadURL;
    }

    public NotifyInfo NotificationInfo { get; set; }
    /// <summary>
    /// System.Timers.Timer raises Elapsed on a thread-pool thread, so StartCommunication begins off
    /// the UI thread; that is why it checks the dispatcher before touching BtnNotify.
    /// </summary>
    private readonly System.Timers.Timer NotiTimer;

    /// <summary>
    /// Write-only switch for accepting new files: it sets both open menu items and DropEnableFlag
    /// together. Each menu item is updated directly or through BeginInvoke depending on the calling
    /// thread, while DropEnableFlag is set at once on any thread.
    /// </summary>
    public bool GetNewFileFlag
    {
        set
        {
            if (MenuFileOpen.Dispatcher.CheckAccess() == true)
            {
                MenuFileOpen.IsEnabled = value;
            }
            else
            {
                MenuFileOpen.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        MenuFileOpen.IsEnabled = value;
                    }
                    ));
            }
            if (MenuFolderOpen.Dispatcher.CheckAccess() == true)
            {
                MenuFolderOpen.IsEnabled = value;
            }
            else
            {
                MenuFolderOpen.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MenuFolderOpen.IsEnabled = value;
                }
                ));
            }
            this.DropEnableFlag = value;
        }
    }
    /// <summary>
    /// One shortcut-list window per main window; MenuShortCut_Click replaces it when it is not on
    /// screen.
    /// </summary>
    private WndShortCut ShortCut = new();

    /// <summary>
    /// Changed only through the GetNewFileFlag setter; it is checked together with InputEnableFlag
    /// on drag enter and drop.
    /// </summary>
    private bool DropEnableFlag = true;

    /// <summary>
    /// Order matters here: the XAML controls exist only after InitializeComponent, and the
    /// configuration folder is created before Cnf.LoadConfig runs.
    /// </summary>
    public WndBorderEraser()
    {
        InitializeComponent();

        // The start path is the executable's folder, taken from command-line argument 0 and made
        // absolute. MenuHelp_Click builds the help file path from it.
        Utl.GetStartPath = Utl.PathFormat(Path.GetDirectoryName(Path.GetFullPath(Environment.GetCommandLineArgs()[0])));

        // Fires one second after a drop; see TimerUp.
        timer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = new TimeSpan(0, 0, 1)
        };
        timer.Tick += TimerUp;

        // GetSetImg is given this window before any configuration is loaded.
        GetSetImg = new ClsBE_GetSetImage(this);
        Config = new DefineConfig();

        ConfigPath =
            Utl.PathFormat(
                Utl.GetUserDirectory() +
                MyName);

        // Creates the per-user configuration folder on first use.
        if (Directory.Exists(ConfigPath) == false)
        {
            Directory.CreateDirectory(ConfigPath);
        }

        // Config is passed by ref, so LoadConfig may replace the instance created just above.
        Cnf.LoadConfig(ref Config);

        // Random.Next(5) returns 0 to 4, so the delay is 1, 61, 121, 181 or 241 seconds; for
        // example, 2 gives 2*60+1 = 121 s, which is 121000 ms for the timer.
        int Interval = new Random().Next(5) * 60 + 1;

        // NotiTimerUP stops the timer before it does anything else, so the communication runs only
        // once per launch.
        NotiTimer = new System.Timers.Timer(Interval * 1000);
        NotiTimer.Elapsed += NotiTimerUP;
        NotiTimer.Start();
    }

    /// <summary>
    /// Hides and disables every editing control first, because no image is loaded yet. A missing
    /// Config.Sys counts as the first run.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        string SystemFileName;

        AllObjectsEnableDisable(false);

        SystemFileName = ConfigPath + "Config.Sys";
        if (File.Exists(SystemFileName) == false)
        {
            // The window is shown before the welcome box so that the message box and the settings
            // dialog have a visible owner.
            Show();
            Utl.DoEvents();
            MessageBox.Show(
                this,
                "本プログラムをご利用いただきありがとうございます。" +
                "\r\n\r\n初回起動です！" +
                "\r\n環境設定を行ってください。",
                "歓迎!!",
                MessageBoxButton.OK,
                MessageBoxImage.Information
            );

            using (var wnd = new WndBorderEraserSetting(this))
            {
                wnd.Owner = this;
                wnd.ShowDialog();
                // The only test of whether setup succeeded is whether the settings dialog left
                // Config.Sys behind. If it did not, Environment.Exit ends the process at once,
                // without Window_Closing and its SaveConfig.
                if (File.Exists(SystemFileName) == false)
                {
                    MessageBox.Show(
                        this,
                        "環境設定が行われなかったため、" +
                        "\r\nプログラムは終了します。",
                        "要環境設定",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning
                    );
                    Environment.Exit(0);
                }
            }
        }

        Message("ファイル/フォルダーを開くか、画像ファイルをドロップしてください、");

        // Counts this launch; the donation dialog appears only on every hundredth start.
        Donation();
    }

    /// <summary>
    /// Two separate confirmations, each of which can cancel the close. The first appears only when
    /// an image is loaded, is not flagged IsSmall, and has UpdateImageFlag set. The second appears
    /// when queued files remain. After both, the config is saved and Environment.Exit ends the
    /// whole process, including an open shortcut window and the timers.
    /// </summary>
    private void Window_Closing(object sender, CancelEventArgs e)
    {
        if (CBE is not null && CBE.IsSmall == false &&
            CBE.UpdateImageFlag)
        {
            if (MessageBox.Show(
                    this,
                    "画像が変更されています。" +
                    "\r\n\r\n本当に終了しますか？",
                    "終了確認",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question
                ) == MessageBoxResult.No)
            {
                e.Cancel = true;
                return;
            }
        }

        if (CBE is not null && CBE.WaitCount > 0)
        {
            if (MessageBox.Show(
                    this,
                    "未処理のファイルが残っています。" +
                    "\r\n\r\n本当に終了しますか？",
                    "終了確認",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question
                ) == MessageBoxResult.No)
            {
                e.Cancel = true;
                return;
            }
        }

        Cnf.SaveConfig(ref Config);
        Environment.Exit(0);
    }

    /// <summary>
    /// The canvas is split into two equal panes with 8 px margins and an 8 px gap. For example, CW
    /// 1000 and CH 600 give W 488 and H 576, so each image is 488 x 561, ImgSource starts at x 8
    /// and ImgCut at x 504. The info label is centred, and the slider panel is centred at the
    /// bottom, using the sizes measured in the last layout pass.
    /// </summary>
    private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        double CW = canvas.ActualWidth;
        double CH = canvas.ActualHeight;
        double W = (CW - 24) / 2;
        double H = CH - 24;
        ImgSource.Width = W;
        ImgSource.Height = H - 15;
        ImgCut.Width = W;
        ImgCut.Height = H - 15;
        ImgSource.Margin = new Thickness(8, 8, 8, 16);
        ImgCut.Margin = new Thickness(CW / 2 + 4, 8, 8, 16);
        lblSmallInfo.Margin = new Thickness(
            (CW - lblSmallInfo.ActualWidth) / 2,
            (CH - lblSmallInfo.ActualHeight) / 2,
            0,
            0
        );
        SliderPanel.Margin = new Thickness(
                        (CW - SliderPanel.ActualWidth) / 2,
                        CH - SliderPanel.ActualHeight,
                        0,
                        0
        );

        TxtSizeControl();
        MarkerLineAjust();
    }

    /// <summary>
    /// Positions depend on the window's ActualHeight and ActualWidth. With an 800 x 1200 window,
    /// both size texts sit at top 585 and the file name at 690; a destination text 100 px wide
    /// starts at x 1075, 25 px from the right edge.
    /// </summary>
    public void TxtSizeControl()
    {
        TxtSourceSize.Margin = new Thickness(
            5,
            ActualHeight - 215,
            0,
            0
        );
        TxtDestSize.Margin = new Thickness(
            ActualWidth - TxtDestSize.ActualWidth - 20 - 5,
            ActualHeight - 215,
            0,
            0
        );
        TxtFileName.Margin = new Thickness(
            5,
            ActualHeight - 110,
            0,
            0
        );
    }

    /// <summary>
    /// Each corner thumbnail gets one vertical and one horizontal marker line. The lines sit on the
    /// thumbnail sides that match its corner: the left-top one uses the near sides, the
    /// right-bottom one the far sides, and the other two one of each. Both points are taken in
    /// screen coordinates, so their difference is the thumbnail's offset inside the canvas.
    /// </summary>
    public void MarkerLineAjust()
    {
        Point PTm = canvas.PointToScreen(new Point(0, 0));
        Point PTc = ImgLetfTop.PointToScreen(new Point(0, 0));
        CalcLinePoint(true, false, PTm, PTc, out int XS, out int XE, out int YS, out int YE);
        LineLeftTopV.X1 = XS;
        LineLeftTopV.X2 = XE;
        LineLeftTopV.Y1 = YS;
        LineLeftTopV.Y2 = YE;

        CalcLinePoint(false, false, PTm, PTc, out XS, out XE, out YS, out YE);
        LineLeftTopH.X1 = XS;
        LineLeftTopH.X2 = XE;
        LineLeftTopH.Y1 = YS;
        LineLeftTopH.Y2 = YE;

        PTc = ImgLetfBottom.PointToScreen(new Point(0, 0));
        CalcLinePoint(true, false, PTm, PTc, out XS, out XE, out YS, out YE);
        LineLeftBottomV.X1 = XS;
        LineLeftBottomV.X2 = XE;
        LineLeftBottomV.Y1 = YS;
        LineLeftBottomV.Y2 = YE;

        CalcLinePoint(false, true, PTm, PTc, out XS, out XE, out YS, out YE);
        LineLeftBottomH.X1 = XS;
        LineLeftBottomH.X2 = XE;
        LineLeftBottomH.Y1 = YS;
        LineLeftBottomH.Y2 = YE;

        PTc = ImgRightTop.PointToScreen(new Point(0, 0));
        CalcLinePoint(true, true, PTm, PTc, out XS, out XE, out YS, out YE);
        LineRightTopV.X1 = XS;
        LineRightTopV.X2 = XE;
        LineRightTopV.Y1 = YS;
        LineRightTopV.Y2 = YE;

        CalcLinePoint(false, false, PTm, PTc, out XS, out XE, out YS, out YE);
        LineRightTopH.X1 = XS;
        LineRightTopH.X2 = XE;
        LineRightTopH.Y1 = YS;
        LineRightTopH.Y2 = YE;

        PTc = ImgRightBottom.PointToScreen(new Point(0, 0));
        CalcLinePoint(true, true, PTm, PTc, out XS, out XE, out YS, out YE);
        LineRightBottomV.X1 = XS;
        LineRightBottomV.X2 = XE;
        LineRightBottomV.Y1 = YS;
        LineRightBottomV.Y2 = YE;

        CalcLinePoint(false, true, PTm, PTc, out XS, out XE, out YS, out YE);
        LineRightBottomH.X1 = XS;
        LineRightBottomH.X2 = XE;
        LineRightBottomH.Y1 = YS;
        LineRightBottomH.Y2 = YE;
    }

    /// <summary>
    /// All four thumbnails are 100 x 100, so ImgLetfTop's size is used for every corner and the
    /// horizontal length comes from ActualHeight. With the thumbnail at (-110, 20) relative to the
    /// canvas, the left vertical line is x = -95, y 18 to 124.
    /// FarSideFlag puts the line near the thumbnail's right edge (vertical) or bottom edge
    /// (horizontal) instead of its left or top edge.
    /// </summary>
    private void CalcLinePoint(bool VerticalFlag, bool FarSideFlag, Point PTm, Point PTc,
            out int XS, out int XE, out int YS, out int YE)
    {
        if (VerticalFlag)
        {
            if (FarSideFlag == false)
            {
                // The near vertical line sits 15 px in from the thumbnail's left edge.
                XS = (int)(PTc.X - PTm.X + 15);
                XE = XS;
            }
            else
            {
                // The far vertical line sits 15 px in from the right edge; with the thumbnail at x
                // -110 and 100 px wide, x = -25.
                XS = (int)(PTc.X - PTm.X + ImgLetfTop.ActualWidth - 15);
                XE = XS;

            }
            // The vertical line starts 2 px above the thumbnail and ends 4 px below its bottom
            // edge.
            YS = (int)(PTc.Y - PTm.Y - 2);
            YE = (int)(PTc.Y - PTm.Y + ImgLetfTop.ActualHeight + 4);
        }
        else
        {
            // The horizontal line starts 2 px left of the thumbnail; at x -110 it runs from -112
            // to -8.
            XS = (int)(PTc.X - PTm.X - 2);
            XE = (int)(XS + ImgLetfTop.ActualHeight + 4);
            if (FarSideFlag == false)
            {
                // The near horizontal line sits 17 px below the top; a thumbnail at y 20 gives y
                // 37.
                YS = (int)(PTc.Y - PTm.Y + 15 + 2);
                YE = YS;
            }
            else
            {
                // The far horizontal line sits 17 px above the bottom; at y 20 and 100 px tall, y
                // = 103.
                YS = (int)(PTc.Y - PTm.Y + ImgLetfTop.ActualHeight - 17);
                YE = YS;
            }
        }
    }

    /// <summary>
    /// When input or dropping is disabled, the user gets a red message and a beep, and Effects is
    /// left as it is; otherwise the drop is offered as a copy.
    /// </summary>
    private void Window_PreviewDragEnter(object sender, DragEventArgs e)
    {
        if (InputEnableFlag == false || DropEnableFlag == false)
        {
            Message(
                "現在、ドラッグアンドドロップは受付できません。", true
            );
            Utl.Beep();
            return;
        }
        e.Effects = DragDropEffects.Copy;
    }

    /// <summary>
    /// Fails silently under the same guard as drag enter. A dropped folder contributes only its
    /// top-level files, whatever their type; CheckExtension then rejects the non-images. The list
    /// is sorted with the default string comparer before queuing.
    /// </summary>
    private void Window_PreviewDrop(object sender, DragEventArgs e)
    {
        if (InputEnableFlag == false || DropEnableFlag == false)
        {
            return;
        }

        string[] FilePath = [];

        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            FilePath = (string[])e.Data.GetData(DataFormats.FileDrop);
        }
        if (FilePath.Length == 0)
        {
            return;
        }

        var Files = new List<string>();

        foreach (string fn in FilePath)
        {
            if (Directory.Exists(fn) == true)
            {
                Files.AddRange(
                    Directory.GetFiles(
                        fn,
                        "*",
                        SearchOption.TopDirectoryOnly
                    ));
            }
            else
            {
                Files.Add(fn);
            }
        }
        Files.Sort();
        FilePath = [.. Files];

        CheckExtension(FilePath);
        Activate();

        // Unlike the open menus, a drop does not call BorderErase directly; TimerUp does so one
        // second later.
        timer.Start();
    }

    /// <summary>
    /// Utl.KeyReturnFlag is set before Utl.KeyHander runs: false while input is disabled, true
    /// otherwise. KeyHander returns a key name, and an empty name means there is nothing to
    /// dispatch.
    /// </summary>
    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (InputEnableFlag == false)
        {
            Utl.KeyReturnFlag = false;
            return;
        }
        Utl.KeyReturnFlag = true;

        string Key = Utl.KeyHander(sender, e);
        if (Key == "")
        {
            return;
        }

        // Each key calls the same handler as its menu item, so the item's enabled check also
        // governs the shortcut.
        switch (Key)
        {
            case "Ctrl+O":
                MenuFileOpen_Click(this, null);
                break;
            case "Ctrl+Shift+O":
                MenuFolderOpen_Click(this, null);
                break;
            case "Ctrl+F04":
                MenuFileClose_Click(this, null);
                break;
            case "Ctrl+S":
                MenuFileSave_Click(this, null);
                break;
            case "Ctrl+Shift+S":
                MenuFileSaveAs_Click(this, null);
                break;
            case "Ctrl+G":
                MenuSliderUp5_Click(this, null);
                break;
            case "Ctrl+H":
                MenuSliderUp1_Click(this, null);
                break;
            case "Ctrl+K":
                MenuSliderDown5_Click(this, null);
                break;
            case "Ctrl+L":
                MenuSliderDown1_Click(this, null);
                break;
            case "Ctrl+T":
                MenuSetting_Click(this, null);
                break;
            case "Shift+Left":
                MenuLeftDel5_Click(this, null);
                break;
            case "Ctrl+Left":
                MenuLeftDel1_Click(this, null);
                break;
            case "Shift+Up":
                MenuTopDel5_Click(this, null);
                break;
            case "Ctrl+Up":
                MenuTopDel1_Click(this, null);
                break;
            case "Shift+Right":
                MenuRightDel5_Click(this, null);
                break;
            case "Ctrl+Right":
                MenuRightDel1_Click(this, null);
                break;
            case "Shift+Down":
                MenuDownDel5_Click(this, null);
                break;
            case "Ctrl+Down":
                MenuDownDel1_Click(this, null);
                break;
            case "Ctrl+Z":
                MenuUndo_Click(this, null);
                break;
            case "Ctrl+Shift+Right":
                MenuTrunRight_Click(this, null);
                break;
            case "Ctrl+Shift+Left":
                MenuTrunLeft_Click(this, null);
                break;
            case "Ctrl+PageUp":
                MenuRight_Click(this, null);
                break;
            case "Ctrl+PageDown":
                MenuLeft_Click(this, null);
                break;
            case "Ctrl+Shift+Up":
                MenuFlip_Click(this, null);
                break;
            case "Ctrl+Shift+Down":
                MenuFlop_Click(this, null);
                break;
            case "Ctrl+D":
                MenuOrgFileDwlete_Click(this, null);
                break;
            case "Ctrs+T":
                MenuSetting_Click(this, null);
                break;
            case "F01":
                MenuHelp_Click(this, null);
                break;
            case "F11":
                MenuShortCut_Click(this, null);
                break;
            case "F12":
                MenuVersion_Click(this, null);
                break;
            case "C":
                MenuFileClose_Click(this, null);
                break;
            case "M":
                ManuCuttingArea_Click(this, null);
                break;
            case "X":
                MenuFileSaveAs_Click(this, null);
                break;
            case "Z":
                MenuFileSave_Click(this, null);
                break;
            case "Home":
                MenuSliderMin_Click(this, null);
                break;
            case "End":
                MenuSliderMax_Click(this, null);
                break;
            // The menu item is passed as sender because MenuDelAll_Click reads the count from the
            // sender's Name. P0 maps to MenuDelAll10, so it cuts 10, while P1 to P9 cut 1 to 9.
            case "P0":
                MenuDelAll_Click(MenuDelAll10, null);
                break;
            case "P1":
                MenuDelAll_Click(MenuDelAll01, null);
                break;
            case "P2":
                MenuDelAll_Click(MenuDelAll02, null);
                break;
            case "P3":
                MenuDelAll_Click(MenuDelAll03, null);
                break;
            case "P4":
                MenuDelAll_Click(MenuDelAll04, null);
                break;
            case "P5":
                MenuDelAll_Click(MenuDelAll05, null);
                break;
            case "P6":
                MenuDelAll_Click(MenuDelAll06, null);
                break;
            case "P7":
                MenuDelAll_Click(MenuDelAll07, null);
                break;
            case "P8":
                MenuDelAll_Click(MenuDelAll08, null);
                break;
            case "P9":
                MenuDelAll_Click(MenuDelAll09, null);
                break;
            case "Shift+F12":
                MenuDonation_Click(this, null);
                break;
            default:
                // Unmapped keys stay unhandled and continue their normal routing.
                e.Handled = false;
                return;
        }
        // Marking a mapped key handled in this preview event stops it before the focused control,
        // such as the slider, receives it.
        e.Handled = true;
        return;
    }

    /// <summary>
    /// Stops the timer first so that only one exchange runs per launch.
    /// </summary>
    private void NotiTimerUP(object? sender, EventArgs e)
    {
        NotiTimer.Stop();
        StartCommunication();
    }

    /// <summary>
    /// The IsEnabled check matters because Ctrl+O calls this handler directly, bypassing the menu's
    /// own disabled state.
    /// </summary>
    private void MenuFileOpen_Click(object sender, RoutedEventArgs e)
    {
        if (MenuFileOpen.IsEnabled == false)
        {
            return;
        }

        Message("");

        var openFileDialog = new OpenFileDialog
        {
            ClientGuid = new Guid(),
            Multiselect = true,
            AddToRecent = true,
            Filter = Cont.OpenFilter,
            Title = "画像ファイルを指定してください。(複数指定可)"
        };

        if (openFileDialog.ShowDialog() != true)
        {
            return;
        }

        Message(string.Empty);

        var filePaths = openFileDialog.FileNames;
        // Paths are sorted so files are queued, and therefore edited, in name order.
        Array.Sort(filePaths);

        CheckExtension(filePaths);
        // Editing starts immediately; the preload task is started by the first BorderErase.
        BorderErase();
    }

    private void MenuFolderOpen_Click(object sender, RoutedEventArgs e)
    {
        if (MenuFolderOpen.IsEnabled == false)
        {
            return;
        }

        Message("");

        OpenFolderDialog openDialog = new()
        {
            ClientGuid = new Guid(),
            AddToRecent = true,
            Multiselect = false,
            Title = "画像フォルダーを指定してください"
        };

        if (openDialog.ShowDialog() != true)
        {
            return;
        }

        // GetFiles lists only the folder's top-level files; CheckExtension filters them.
        string[] filePaths = Directory.GetFiles(openDialog.FolderName);
        Array.Sort(filePaths);

        CheckExtension(filePaths);
        BorderErase();
    }

    /// <summary>
    /// Discards the current image without saving. With nothing waiting, the window returns to its
    /// empty state and file input is re-enabled; otherwise the next queued file is loaded.
    /// </summary>
    private void MenuFileClose_Click(object sender, RoutedEventArgs e)
    {
        if (MenuFileClose.IsEnabled == false || BtnCancel.IsEnabled == false)
        {
            return;
        }

        if (CBE.WaitCount == 0)
        {
            AfterDisposal();
            GetNewFileFlag = true;
            return;
        }

        BorderErase();
    }

    /// <summary>
    /// Overwrites the current file: the directory, base name and extension come from
    /// CBE.ImageFullPath, and false is passed where Save As passes true. A successful save
    /// increments DispoCount, which StartCommunication sends.
    /// </summary>
    private void MenuFileSave_Click(object sender, RoutedEventArgs e)
    {
        if (MenuFileSave.IsEnabled == false || BtnSave.IsEnabled == false)
        {
            return;
        }

        string FullPath = CBE.ImageFullPath;
        string Dir = Path.GetDirectoryName(FullPath);
        string FileTitle = Path.GetFileNameWithoutExtension(FullPath);
        string FileExt = Path.GetExtension(FullPath);

        if (GetSetImg.Save(CBE.CutImage, 85, false, Dir, FileTitle, FileExt) == false)
        {
            Message("ファイルの保存に失敗しました。");
            Utl.Beep();
            return;
        }
        else
        {
            Message("ファイルを保存しました。");
            Cnf.BEConfig.DispoCount += 1;
        }

        // The next file is opened only after the save succeeded; on failure the image stays.
        if (CBE.WaitCount == 0)
        {
            AfterDisposal();
            InputEnableFlag = true;
            return;
        }

        BorderErase();
        return;
    }

    /// <summary>
    /// Differs from Save in passing true to GetSetImg.Save and in giving only a beep, with no
    /// message, when the save returns false.
    /// </summary>
    private void MenuFileSaveAs_Click(object sender, RoutedEventArgs e)
    {
        if (MenuFileSaveAs.IsEnabled == false || BtnSaveAs.IsEnabled == false)
        {
            return;
        }

        string FullPath = CBE.ImageFullPath;
        string Dir = Path.GetDirectoryName(FullPath);
        string FileTitle = Path.GetFileNameWithoutExtension(FullPath);
        string FileExt = Path.GetExtension(FullPath);

        if (GetSetImg.Save(CBE.CutImage, 85, true, Dir, FileTitle, FileExt) == false)
        {
            Utl.Beep();
            return;
        }

        Message("ファイルを保存しました。");
        Cnf.BEConfig.DispoCount += 1;

        if (CBE.WaitCount == 0)
        {
            AfterDisposal();
            InputEnableFlag = true;
            return;
        }

        BorderErase();
        return;
    }

    /// <summary>
    /// Close runs Window_Closing, so its confirmations and config save still apply.
    /// </summary>
    private void MenuTerminate_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void MenuSliderUp5_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuSliderUp5.IsEnabled == false)
        {
            return;
        }
        // The step size and direction are handed to CBE: +5 here, and +1, -5 or -1 in the handlers
        // that follow.
        CBE.SliderMove(5);
    }

    private void MenuSliderUp1_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuSliderUp1.IsEnabled == false)
        {
            return;
        }
        CBE.SliderMove(1);
    }

    private void MenuSliderDown5_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuSliderDown5.IsEnabled == false)
        {
            return;
        }
        CBE.SliderMove(-5);
    }

    private void MenuSliderDown1_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuSliderDown1.IsEnabled == false)
        {
            return;
        }
        CBE.SliderMove(-1);
    }

    private void MenuSliderMin_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuSliderMin.IsEnabled == false)
        {
            return;
        }
        // Setting Slider.Value raises Slider_ValueChanged, which forwards the new value to CBE
        // unless suppression is pending.
        Slider.Value = Slider.Minimum;
    }

    private void MenuSliderMax_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuSliderMax.IsEnabled == false)
        {
            return;
        }
        Slider.Value = Slider.Maximum;
    }

    private void MenuLeftDel5_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuLeftDel5.IsEnabled == false)
        {
            return;
        }
        // CBE trims the given edge by the given amount: 5 or 1 for each of the left, top, right
        // and bottom edges.
        CBE.CutEadg(CuttingEadg.Left, 5);
    }

    private void MenuLeftDel1_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuLeftDel1.IsEnabled == false)
        {
            return;
        }
        CBE.CutEadg(CuttingEadg.Left, 1);
    }

    private void MenuTopDel5_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuTopDel5.IsEnabled == false)
        {
            return;
        }
        CBE.CutEadg(CuttingEadg.Top, 5);
    }

    private void MenuTopDel1_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuTopDel1.IsEnabled == false)
        {
            return;
        }
        CBE.CutEadg(CuttingEadg.Top, 1);
    }

    private void MenuRightDel5_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuRightDel5.IsEnabled == false)
        {
            return;
        }
        CBE.CutEadg(CuttingEadg.Right, 5);
    }

    private void MenuRightDel1_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuRightDel1.IsEnabled == false)
        {
            return;
        }
        CBE.CutEadg(CuttingEadg.Right, 1);
    }

    private void MenuDownDel5_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuDownDel5.IsEnabled == false)
        {
            return;
        }
        CBE.CutEadg(CuttingEadg.Bottom, 5);
    }

    private void MenuDownDel1_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuDownDel1.IsEnabled == false)
        {
            return;
        }
        CBE.CutEadg(CuttingEadg.Bottom, 1);
    }

    /// <summary>
    /// Only MenuEdit is checked here. The count comes from the sender's name; for example,
    /// MenuDelAll03 gives 3, and a name not listed leaves Count at 0 for CutEadg(All, 0).
    /// </summary>
    private void MenuDelAll_Click(object sender, RoutedEventArgs e)
    {
        int Count = 0;

        if (MenuEdit.IsEnabled == false)
        {
            return;
        }

        switch (((MenuItem)sender).Name)
        {
            case "MenuDelAll01":
                Count = 1;
                break;
            case "MenuDelAll02":
                Count = 2;
                break;
            case "MenuDelAll03":
                Count = 3;
                break;
            case "MenuDelAll04":
                Count = 4;
                break;
            case "MenuDelAll05":
                Count = 5;
                break;
            case "MenuDelAll06":
                Count = 6;
                break;
            case "MenuDelAll07":
                Count = 7;
                break;
            case "MenuDelAll08":
                Count = 8;
                break;
            case "MenuDelAll09":
                Count = 9;
                break;
            case "MenuDelAll10":
                Count = 10;
                break;
        }

        CBE.CutEadg(CuttingEadg.All, Count);
    }

    /// <summary>
    /// The manual-cut dialog receives the current cut image and either matches the main window's
    /// size or opens maximized. On a true Result, the old image is disposed and replaced by the
    /// dialog's, and CutImageKeepFlag stays true only while Slider_ValueChanged reapplies the
    /// current slider value.
    /// </summary>
    private void ManuCuttingArea_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MemnCutting.IsEnabled == false)
        {
            return;
        }

        using (var dlg =
               new WndBorderEraserManualCutting(this)
               {
                   Img = CBE.CutImage,
                   Owner = this
               })
        {
            if (WindowState == WindowState.Maximized)
            {
                dlg.WindowState = WindowState.Maximized;
            }
            else
            {
                dlg.Width = this.ActualWidth;
                dlg.Height = this.ActualHeight;
            }

            dlg.ShowDialog();

            if (dlg.Result == true)
            {
                CBE.CutImage.Dispose();
                CBE.CutImage = dlg.Img;
                CBE.CutImageKeepFlag = true;
                CBE.Slider_ValueChanged(Slider.Value);
                CBE.CutImageKeepFlag = false;
            }
        }
    }

    private void MenuUndo_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuUndo.IsEnabled == false)
        {
            return;
        }

        // UndoRunFlag is true only for the duration of RollbackUndo.
        CBE.UndoRunFlag = true;
        CBE.RollbackUndo();
        CBE.UndoRunFlag = false;
    }

    private void MenuTrunRight_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuTrunRight.IsEnabled == false)
        {
            return;
        }
        // Quarter turns use ±90; MenuRight and MenuLeft use ±0.1 for fine rotation.
        CBE.ImageTurn(90);
    }

    private void MenuTrunLeft_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuTrunLeft.IsEnabled == false)
        {
            return;
        }
        CBE.ImageTurn(-90);
    }

    private void MenuRight_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuRight.IsEnabled == false)
        {
            return;
        }
        CBE.ImageTurn(0.1);
    }

    private void MenuLeft_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuLeft.IsEnabled == false)
        {
            return;
        }
        CBE.ImageTurn(-0.1);
    }

    private void MenuFlip_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuFlip.IsEnabled == false)
        {
            return;
        }
        // Flip and Flop are bound to Ctrl+Shift+Up and Ctrl+Shift+Down.
        CBE.Mirroring(MirrorMethod.Flip);
    }

    private void MenuFlop_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuFlop.IsEnabled == false)
        {
            return;
        }
        CBE.Mirroring(MirrorMethod.Flop);
    }

    private void MenuOrgFileDwlete_Click(object sender, RoutedEventArgs e)
    {
        if (MenuEdit.IsEnabled == false || MenuOrgFileDwlete.IsEnabled == false)
        {
            return;
        }
        CBE.OriginalFileDwlete();
    }

    private void MenuSetting_Click(object sender, RoutedEventArgs e)
    {
        // Same settings dialog as on the first run, opened modally.
        using (var dlg = new WndBorderEraserSetting(this))
        {
            dlg.Owner = this;
            dlg.ShowDialog();
        }
    }

    private void MenuHelp_Click(object sender, RoutedEventArgs e)
    {
        // UseShellExecute lets the shell open the HTML help page with its associated program.
        pInfo = new ProcessStartInfo()
        {
            UseShellExecute = true,
            FileName = Utl.GetStartPath + "help\\index.html"
        };
        Process.Start(pInfo);
    }

    private void MenuShortCut_Click(object sender, RoutedEventArgs e)
    {
        // A closed window cannot be shown again, so a new one replaces any window not on screen.
        if (ShortCut.IsVisible == false) ShortCut = new();
        // Shown modelessly, so the main window stays usable while the list is open.
        ShortCut.Show();
    }

    private void MenuVersion_Click(object sender, RoutedEventArgs e)
    {
        using (var dlg = new WndVersion())
        {
            dlg.Owner = this;
            dlg.ShowDialog();
        }
    }

    private void MenuDonation_Click(object sender, RoutedEventArgs e)
    {
        // Passing true forces the dialog, and this call also increments StartCount.
        Donation(true);
    }

    /// <summary>
    /// The buttons route through the menu handlers, so a button does nothing while the matching
    /// menu item is disabled.
    /// </summary>
    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        MenuFileClose_Click(this, null);
    }

    private void BtnSaveAs_Click(object sender, RoutedEventArgs e)
    {
        MenuFileSaveAs_Click(this, null);
    }

    private void BtnSave_Click(object sender, RoutedEventArgs e)
    {
        MenuFileSave_Click(this, null);
    }

    private void BtnManualCut_Click(object sender, RoutedEventArgs e)
    {
        ManuCuttingArea_Click(this, null);
    }

    private void BtnNotify_Click(object sender, RoutedEventArgs e)
    {
        // StartCommunication stores the Tag as the notification number and the address joined by
        // '|'.
        string[] Para = ((string)BtnNotify.Tag).Split('|');
        int LastNotifyNumber = int.Parse(Para[0]);
        string NotReadURL = Para[1];

        // Only absolute http or https addresses are opened; for example, a Tag of "7|x" fails
        // TryCreate and only beeps.
        if (Uri.TryCreate(NotReadURL, UriKind.Absolute, out Uri? NotifyUri) == false ||
            (NotifyUri.Scheme != Uri.UriSchemeHttp && NotifyUri.Scheme != Uri.UriSchemeHttps))
        {
            Utl.Beep();
            return;
        }

        ProcessStartInfo pInfo = new()
        {
            FileName = NotReadURL,
            UseShellExecute = true
        };
        // The button is hidden and the number is recorded and saved before the browser opens, so
        // StartCommunication will not show the same notification again.
        BtnNotify.Visibility = Visibility.Hidden;
        Cnf.BEConfig.LastNotificationNumber = LastNotifyNumber;
        Cnf.SaveConfig(ref Config);
        Process.Start(pInfo);
    }

    /// <summary>
    /// Nothing happens while the slider is disabled. Otherwise the percentage label always updates,
    /// and the value either goes to CBE or consumes the one-shot suppression set in
    /// Slider_ValueChanged_Caller.
    /// </summary>
    private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (Slider.IsEnabled == false)
        {
            return;
        }

        DisplayPercent();

        if (Slider_ValueChanged_Caller == string.Empty)
        {
            CBE.Slider_ValueChanged(Slider.Value);
        }
        else
        {
            Slider_ValueChanged_Caller = string.Empty;
        }
    }

    /// <summary>
    /// The previous editor is disposed before its replacement is created; the null-conditional call
    /// covers the first run. Controls are enabled before EditStart runs.
    /// </summary>
    private void BorderErase()
    {
        CBE?.Dispose();

        if (PreLoadTask is null)
        {
            PreLoadTask = Task.Run(
                () => { GetSetImg.ImagePreReadAsync(GetSetImg.CancellationSource.Token); }
            );
        }

        CBE = new ClsBE(this);

        AllObjectsEnableDisable(true);

        CBE.EditStart();
    }

    /// <summary>
    /// Every call resets the colour: red when Red is true, black otherwise. It touches LblMessage
    /// directly, so it must run on the UI thread.
    /// </summary>
    public void Message(string message, bool Red = false)
    {
        LblMessage.Content = message;
        if (Red)
        {
            LblMessage.Foreground = System.Windows.Media.Brushes.Red;
        }
        else
        {
            LblMessage.Foreground = System.Windows.Media.Brushes.Black;
        }
    }

    /// <summary>
    /// Extensions are compared case-insensitively against Cont.Extensions, so "photo.JPG" matches a
    /// listed ".jpg"; a file with no extension yields an empty string and is rejected. Each
    /// rejected file shows a red message and beeps, and a false TryAdd shows an error box; either
    /// way the loop moves on to the next path.
    /// </summary>
    private void CheckExtension(string[] FilePath)
    {
        foreach (string FP in FilePath)
        {
            string extension = Path.GetExtension(FP);

            bool flag = false;
            foreach (string ext in Cont.Extensions)
            {
                if (extension.Equals(ext, StringComparison.OrdinalIgnoreCase))
                {
                    flag = true;
                    break;
                }
            }
            if (flag == false)
            {
                Message("画像ファイルを指定してください。", true);
                Utl.Beep();
            }
            else
            {
                if (DS.WaiteQueue.TryAdd(FP, 1000) == false)
                {
                    MessageBox.Show(
                        this,
                        "ごめんなさい。\r\nファイル取込みエラーが発生しました。",
                        "エラー",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error
                    );
                }
            }
        }
    }

    /// <summary>
    /// The true branch enables the file and edit commands and shows the editing visuals, but leaves
    /// BtnSave, BtnSaveAs, BtnManualCut and lblSmallInfo as they are. The false branch also clears
    /// the images and size texts. The file-count texts collapse so they take no layout space, while
    /// the others are only hidden.
    /// </summary>
    public void AllObjectsEnableDisable(bool Flag)
    {
        if (Flag == true)
        {
            MenuFileClose.IsEnabled = true;
            MenuFileSave.IsEnabled = true;
            MenuFileSaveAs.IsEnabled = true;
            MenuEdit.IsEnabled = true;
            BtnCancel.IsEnabled = true;

            TxtLeftTop.Visibility = Visibility.Visible;
            ImgLetfTop.Visibility = Visibility.Visible;
            TxtLeftBottom.Visibility = Visibility.Visible;
            ImgLetfBottom.Visibility = Visibility.Visible;
            TxtRightTop.Visibility = Visibility.Visible;
            ImgRightTop.Visibility = Visibility.Visible;
            TxtRightBottom.Visibility = Visibility.Visible;
            ImgRightBottom.Visibility = Visibility.Visible;
            ImgSource.Visibility = Visibility.Visible;
            ImgCut.Visibility = Visibility.Visible;
            SliderPanel.Visibility = Visibility.Visible;
            TxtSourceSize.Visibility = Visibility.Visible;
            TxtDestSize.Visibility = Visibility.Visible;
            TxtFile.Visibility = Visibility.Visible;
            LblFileCount.Visibility = Visibility.Visible;
            TxtRest.Visibility = Visibility.Visible;
            TxtFileName.Visibility = Visibility.Visible;

            LineLeftTopV.Visibility = Visibility.Visible;
            LineLeftTopH.Visibility = Visibility.Visible;
            LineLeftBottomV.Visibility = Visibility.Visible;
            LineLeftBottomH.Visibility = Visibility.Visible;
            LineRightTopV.Visibility = Visibility.Visible;
            LineRightTopH.Visibility = Visibility.Visible;
            LineRightBottomV.Visibility = Visibility.Visible;
            LineRightBottomH.Visibility = Visibility.Visible;
        }
        else
        {
            MenuFileClose.IsEnabled = false;
            MenuFileSave.IsEnabled = false;
            MenuFileSaveAs.IsEnabled = false;
            MenuEdit.IsEnabled = false;
            BtnCancel.IsEnabled = false;
            BtnSaveAs.IsEnabled = false;
            BtnSave.IsEnabled = false;
            BtnManualCut.IsEnabled = false;

            TxtLeftTop.Visibility = Visibility.Hidden;
            ImgLetfTop.Visibility = Visibility.Hidden;
            TxtLeftBottom.Visibility = Visibility.Hidden;
            ImgLetfBottom.Visibility = Visibility.Hidden;
            TxtRightTop.Visibility = Visibility.Hidden;
            ImgRightTop.Visibility = Visibility.Hidden;
            TxtRightBottom.Visibility = Visibility.Hidden;
            ImgRightBottom.Visibility = Visibility.Hidden;
            ImgSource.Visibility = Visibility.Hidden;
            ImgCut.Visibility = Visibility.Hidden;
            lblSmallInfo.Visibility = Visibility.Hidden;
            SliderPanel.Visibility = Visibility.Hidden;
            TxtSourceSize.Visibility = Visibility.Hidden;
            TxtDestSize.Visibility = Visibility.Hidden;
            TxtFile.Visibility = Visibility.Collapsed;
            LblFileCount.Visibility = Visibility.Collapsed;
            TxtRest.Visibility = Visibility.Collapsed;
            TxtFileName.Visibility = Visibility.Hidden;

            LineLeftTopV.Visibility = Visibility.Hidden;
            LineLeftTopH.Visibility = Visibility.Hidden;
            LineLeftBottomV.Visibility = Visibility.Hidden;
            LineLeftBottomH.Visibility = Visibility.Hidden;
            LineRightTopV.Visibility = Visibility.Hidden;
            LineRightTopH.Visibility = Visibility.Hidden;
            LineRightBottomV.Visibility = Visibility.Hidden;
            LineRightBottomH.Visibility = Visibility.Hidden;

            ImgLetfTop.Source = null;
            ImgLetfBottom.Source = null;
            ImgRightTop.Source = null;
            ImgRightBottom.Source = null;
            ImgSource.Source = null;
            ImgCut.Source = null;
            TxtSourceSize.Text = string.Empty;
            TxtDestSize.Text = string.Empty;
        }
    }

    /// <summary>
    /// Stops the timer first, so each drop leads to one BorderErase.
    /// </summary>
    private void TimerUp(object? sender, EventArgs e)
    {
        timer.Stop();
        BorderErase();
    }

    /// <summary>
    /// Clearing UpdateImageFlag stops Window_Closing from asking about unsaved changes once every
    /// file is done. The preload queue is disposed and replaced with a new one built with 5, and
    /// file input is re-enabled.
    /// </summary>
    private void AfterDisposal()
    {
        CBE.UpdateImageFlag = false;
        AllObjectsEnableDisable(false);
        Message("全ての画像が処理されました。");

        DS.PreLoadQueue.Dispose();
        DS.PreLoadQueue = new(5);

        GetNewFileFlag = true;
        Utl.Beep();
    }

    public void DisplayPercent()
    {
        // The value is truncated, not rounded; for example, 42.7 shows as 42%.
        lblPercent.Content = ((int)Slider.Value) + "%";
    }

    private void Donation(bool Flag = false)
    {
        Cnf.BEConfig.StartCount += 1;

        // Fires on every hundredth start (100, 200 and so on) or whenever Flag is true; with the
        // non-short-circuit | both sides are evaluated, which has no side effect here.
        if (Cnf.BEConfig.StartCount % 100 == 0 | Flag == true)
        {
            using (var dlg = new WndDonation())
            {
                dlg.Owner = this;
                dlg.ShowDialog();
            }
        }
    }

    /// <summary>
    /// Sends the serial number, the last notification number and DispoCount, then stores the
    /// returned serial number, which is saved by a later SaveConfig. A notification number
    /// different from the last one seen reveals BtnNotify.
    /// </summary>
    private async void StartCommunication()
    {
        var CLSCMN = new ClsCommunication();

        (int RtSerialNumber, int NotifyNo, string Url) =
            await CLSCMN.CommunicationStart(
                Cnf.BEConfig.SerialNumber,
                Cnf.BEConfig.LastNotificationNumber,
                Cnf.BEConfig.DispoCount
            );

        Cnf.BEConfig.SerialNumber = RtSerialNumber;

        if (NotifyNo != Cnf.BEConfig.LastNotificationNumber)
        {
            if (BtnNotify.Dispatcher.CheckAccess() == true)
            {
                BtnNotify.Tag = NotifyNo.ToString() + "|" + Url;
                BtnNotify.Visibility = Visibility.Visible;
            }
            else
            {
                // Tag is set before the button becomes visible, so a click always reads the new
                // number and address.
                BtnNotify.Dispatcher.Invoke(() =>
                {
                    BtnNotify.Tag = NotifyNo.ToString() + "|" + Url;
                });
                BtnNotify.Dispatcher.Invoke(() =>
                {
                    BtnNotify.Visibility = Visibility.Visible;
                }
                );
            }
        }
    }

    #region IDisposable Support
#pragma warning disable

    private bool disposedValue = false;

    /// <summary>
    /// Only marks the instance as disposed; it releases nothing and does not close the window.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposedValue == false)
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
