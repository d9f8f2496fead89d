/*
 * Edits one image at a time for the border eraser window. ReadImage takes a decoded record from
 * the shared pre-load queue. Slider_ValueChanged trims the working copy with ImageMagick's
 * fuzz-based Trim, and DisplayImage sends both images, their sizes and corner crops to the window.
 * OrgImage keeps the loaded picture with every rotation and mirroring applied, while CutImage is
 * the trimmed result that gets saved. Rotation, mirroring and manual edge cuts first write both
 * images to numbered PNGs in a temp Undo folder, then change the images and push an undo record.
 * RollbackUndo pops records and either restores a slider value or reloads the saved pair.
 * EditStart runs first, since the other methods assume OrgImage and CutImage are set.
 */
using ImageMagick;
using DALVOTIA.ZALVERO.BorderEraser.Screen;
using DALVOTIA.ZALVERO.Class;
using static DALVOTIA.ZALVERO.Class.Cnf;
using System.IO;
using System.Windows;
using MessageBox = System.Windows.MessageBox;

namespace DALVOTIA.ZALVERO.BorderEraser.Class
{
    public class ClsBE : IDisposable
    {
        /// <summary>
        /// Singleton store holding the wait and pre-load queues that ClsBE_GetSetImage fills; this
        /// class reads from the same instance.
        /// </summary>
        private readonly ClsDataStore DS = ClsDataStore.GetInstance();
        /// <summary>
        /// Fuzz value of the last trim that completed; a slider move pushes this previous value so
        /// undo can return to it.
        /// </summary>
        public double Old_SliderValue { get; set; } = BEConfig.Fuzz;

        /// <summary>
        /// Untrimmed image; rotations and mirrorings are applied to it too, so each fresh trim
        /// starts from the current orientation.
        /// </summary>
        private MagickImage OrgImage { get; set; }
        public MagickImage CutImage { get; set; }
        public string ImageFullPath { get; set; }

        /// <summary>
        /// When true, the next Slider_ValueChanged skips pushing a slider undo record and then
        /// resets the flag.
        /// </summary>
        public bool UndoRunFlag { get; set; } = false;
        /// <summary>
        /// When true, Slider_ValueChanged trims the current CutImage instead of recopying OrgImage;
        /// edits set it only around their own call and clear it right after.
        /// </summary>
        public bool CutImageKeepFlag { get; set; } = false;
        public bool UpdateImageFlag { get; set; } = false;

        /// <summary>
        /// Set by ConfirmSmallImage when the trimmed image has fewer pixels than
        /// BEConfig.TotalPixels.
        /// </summary>
        public bool IsSmall { get; set; } = false;

        /// <summary>
        /// Files still waiting, counted in UntreatedCount; OriginalFileDwlete reads it to decide
        /// whether another image follows.
        /// </summary>
        public int WaitCount { get; set; } = 0;

        public enum CuttingEadg
        {
            All,
            Left,
            Top,
            Right,
            Bottom
        }

        public enum MirrorMethod
        {
            Flip = 1,
            Flop
        }
        #region "Undo"
        /// <summary>
        /// SlderMove is undone by restoring a slider value; every other kind is undone by reloading
        /// the saved image pair.
        /// </summary>
        private enum UndoKind
        {
            SlderMove = 1,
            DeleteLeft = 3,
            DeleteTop,
            DeleteRight,
            DeleteBottom,
            ImageTurn,
            Flip,
            Flop
        }

        /// <summary>
        /// One undo step: Parameter holds the previous fuzz for slider moves or the angle, mirror
        /// method or edge for edits, and FileFullPath holds the saved Org PNG path, empty for
        /// slider moves.
        /// </summary>
        private struct UndoRec
        {
            public UndoKind Command;
            public double Parameter;
            public string FileFullPath;
        }

        /// <summary>
        /// Last in, first out, so RollbackUndo reverts the newest step first.
        /// </summary>
        private Stack<UndoRec> UndoData = new Stack<UndoRec>();
        #endregion

        private readonly WndBorderEraser WBE;
        public ClsBE(WndBorderEraser w)
        {
            this.WBE = w;
        }
        /// <summary>
        /// Resets the editor and loads the next queued image into it.
        /// </summary>
        public void EditStart()
        {
            //Undo用フォルダを削除
            string UndoDefDir = Utl.PathFormat(Utl.GetTmpDirectory() + @"DradaZa\BorderEraser\Undo");

            // Temp PNGs from the previous image go with the folder; Save creates the folder again
            // on the next edit.
            if(Directory.Exists(UndoDefDir)) Directory.Delete(UndoDefDir, true);

            WBE.Message(string.Empty,false);
            this.WBE.lblSmallInfo.Visibility = Visibility.Hidden;
            this.IsSmall = false;

            // Controls stay disabled until an image has been read; if ReadImage fails they remain
            // disabled.
            this.WBE.AllObjectsEnableDisable(false);

            ClearUndo();
            InitValueSet();

            if (!ReadImage(this.WBE.GetSetImg.CancellationSource.Token)) return;

            this.WBE.AllObjectsEnableDisable(true);

            DisplayImage();
            CornerImageDisplay();

            // The explicit call trims the new image even when the slider already holds
            // BEConfig.Fuzz, because assigning an unchanged value raises no ValueChanged.
            this.Slider_ValueChanged(BEConfig.Fuzz);
            UntreatedCount();

            this.WBE.Slider.Focus();
        }

        /// <summary>
        /// Clamps to the slider range; for example 98 + 5 with a maximum of 100 gives 100.
        /// Assigning Value raises the slider's ValueChanged, which trims with the new value.
        /// </summary>
        public void SliderMove(double DeltaPercent)
        {
            double NewValue = this.WBE.Slider.Value;
            NewValue += DeltaPercent;
            if (NewValue < WBE.Slider.Minimum) NewValue = WBE.Slider.Minimum;
            if (NewValue > WBE.Slider.Maximum) NewValue = WBE.Slider.Maximum;
            this.WBE.Slider.Value = NewValue;
        }
        private void InitValueSet()
        {
            this.WBE.Slider.Value = BEConfig.Fuzz;

        }
        #region "ImageRead"
        /// <summary>
        /// Takes one pre-loaded record. It returns false at once when the queue is completed and
        /// empty, and also on timeout, cancellation or any other exception.
        /// </summary>
        private bool ReadImage(CancellationToken CToken)
        {
            while(DS.PreLoadQueue.Count>0 || !DS.PreLoadQueue.IsAddingCompleted)
            {
                try
                {
                    // False here means no record arrived within 3 seconds; the method gives up
                    // instead of waiting again.
                    if (!DS.PreLoadQueue.TryTake(out ClsDataStore.PreLoadRecord Rec, 3 * 1000, CToken))
                    {
                        WBE.Message("画像の読込に失敗しました。[ReadImage]",false);
                        Utl.Beep();
                        return false;
                    }
                    OrgImage = Rec.OrgImage;
                    CutImage = Rec.CutImage;
                    ImageFullPath = Rec.FullPath;
                    WBE.DisplayFileName = Path.GetFileName(ImageFullPath);

                    return true;
                }
                catch (OperationCanceledException)
                {
                    return false;
                }
                catch (Exception ex)
                {
                    WBE.Message("画像の読込に失敗しました。[ReadImage] " + ex.Message, false);
                    Utl.Beep();
                    return false;
                }
            }
            return false;
        }
        #endregion
        #region "コピー範囲表示"
        /// <summary>
        /// Compares sizes to decide whether trimming removed anything, then refreshes the image
        /// views and size labels.
        /// </summary>
        private void DisplayImage()
        {
            // Pixels removed per axis; for example an original 1200 wide trimmed to 1150 gives 50,
            // and any positive difference enables the save buttons.
            int H_DeltaPix = (int)OrgImage.Width - (int)CutImage.Width;
            int V_DeltaPix = (int)OrgImage.Height - (int)CutImage.Height;

            if (H_DeltaPix > 0 || V_DeltaPix > 0)
            {
                //「切り抜かれた画像を保存」ボタン活性化
                Console.Beep(); //読取り完了通知
                this.WBE.BtnSaveAs.IsEnabled = true;
                this.WBE.BtnSave.IsEnabled = true;
                this.UpdateImageFlag = true;
            }
            else
            {
                this.WBE.BtnSaveAs.IsEnabled = false;
                this.WBE.BtnSave.IsEnabled = false;
                this.UpdateImageFlag = false;
            }
            // Manual cutting stays available even when the trim removed nothing.
            this.WBE.BtnManualCut.IsEnabled = true;

            this.WBE.ImgSource.Source = Utl.Bitmap2ImageSource(OrgImage.ToBitmap());
            this.WBE.ImgCut.Source = Utl.Bitmap2ImageSource(CutImage.ToBitmap());
            CornerImageDisplay();

            WBE.TxtSourceSize.Text = "縦：" + OrgImage.Height.ToString("#,0✕") + "横：" + OrgImage.Width.ToString("#,0");
            WBE.TxtDestSize.Text = "縦：" + CutImage.Height.ToString("#,0✕") + "横：" + CutImage.Width.ToString("#,0");

            WBE.TxtDeltaH.Text = H_DeltaPix.ToString();
            WBE.TxtDeltaV.Text = V_DeltaPix.ToString();
            Utl.DoEvents();

            this.WBE.TxtSizeControl();
            this.WBE.MarkerLineAjust();
        }

        /// <summary>
        /// Shows a 30×30 crop of each corner of CutImage so the user can check whether border
        /// remains. ResetPage drops the page offset that Trim leaves behind, so the crop coordinates
        /// are relative to the visible image.
        /// </summary>
        private void CornerImageDisplay()
        {
            int CornerCutSize = 30;

            using (IMagickImage<byte> IMG = CutImage.Clone())
            {
                IMG.ResetPage();
                IMG.Crop(new MagickGeometry(0, 0, (uint)CornerCutSize, (uint)CornerCutSize));
                WBE.ImgLetfTop.Source = Utl.Bitmap2ImageSource(IMG.ToBitmap());
            }

            using (IMagickImage<byte> IMG = CutImage.Clone())
            {
                IMG.ResetPage();
                // Bottom-left corner: y starts 30 rows above the bottom edge, so a 500-pixel-high
                // image gives y = 470.
                IMG.Crop(new MagickGeometry(0, (int)IMG.Height - CornerCutSize, (uint)CornerCutSize, (uint)CornerCutSize));
                WBE.ImgLetfBottom.Source = Utl.Bitmap2ImageSource(IMG.ToBitmap());
            }

            using (IMagickImage<byte> IMG = CutImage.Clone())
            {
                IMG.ResetPage();
                // Top-right corner: x = width - 30, so a 640-pixel-wide image gives x = 610.
                IMG.Crop(new MagickGeometry((int)IMG.Width - CornerCutSize, 0, (uint)CornerCutSize, (uint)CornerCutSize));
                WBE.ImgRightTop.Source = Utl.Bitmap2ImageSource(IMG.ToBitmap());
            }

            using (IMagickImage<byte> IMG = CutImage.Clone())
            {
                IMG.ResetPage();
                IMG.Crop(new MagickGeometry((int)IMG.Width - CornerCutSize, (int)IMG.Height - CornerCutSize, (uint)CornerCutSize, (uint)CornerCutSize));
                WBE.ImgRightBottom.Source = Utl.Bitmap2ImageSource(IMG.ToBitmap());
            }
        }
        #endregion

        /// <summary>
        /// Trims with the given fuzz percentage and refreshes the display; edits call it with
        /// CutImageKeepFlag set so the trim applies to their own result.
        /// </summary>
        public void Slider_ValueChanged(double Value)
        {
            // Before any image is loaded there is nothing to trim.
            if (OrgImage == null) return;

            try
            {
                // Input is enabled again only at the end of a successful pass or inside
                // ConfirmSmallImage; after an exception the controls are disabled instead.
                this.WBE.InputEnableFlag = false;
                // Without the keep flag, CutImage is copied again from OrgImage, which holds the
                // loaded image with its rotations and mirrorings, so every fuzz value trims that
                // instead of compounding earlier trims. Edits set the flag so their modified
                // CutImage is trimmed as is.
                if (this.CutImageKeepFlag == false)
                {
                    CutImage.Dispose();
                    CutImage = (MagickImage)OrgImage.Clone();
                }

                //余白を削除
                if (Value > 0)
                {
                    // Trim removes edges that match the border colour within this tolerance; at 0
                    // the branch is skipped and the image is shown untrimmed.
                    CutImage.ColorFuzz = new Percentage(Value);
                    CutImage.Trim();
                }
                //余白を削除した画像を表示
                DisplayImage();

                //小さい画像のため、処理拒否判定
                if (ConfirmSmallImage()) return;

                //Undo情報退避
                if (UndoRunFlag == false && CutImageKeepFlag == false) SetUndo(UndoKind.SlderMove, this.Old_SliderValue, "");
                UndoRunFlag = false;
                this.WBE.InputEnableFlag = true;
                this.Old_SliderValue = Value;
            }
            catch
            {
                this.WBE.Message("余白削除に失敗しました。", false);
                this.WBE.AllObjectsEnableDisable(false);
            }
            finally
            {
                // The percent display refreshes on every path, including failure and the
                // small-image return.
                this.WBE.DisplayPercent();
            }
        }
        #region "画像回転"
        /// <summary>
        /// Rotates both images by Angle degrees after saving the current pair for undo.
        /// </summary>
        public void ImageTurn(double Angle)
        {
            this.WBE.Message(string.Empty,false);

            this.WBE.InputEnableFlag = false;
            (bool, string, string, string) Temp = TempFileSave();
            // If temp saving fails, nothing is rotated and no record is pushed; TempFileSave has
            // already re-enabled input.
            if (!Temp.Item1) return;
            // ResetPage after the rotation resets the page geometry, so later crops and corner
            // positions start at 0,0.
            OrgImage.Rotate(Angle);
            OrgImage.ResetPage();
            CutImage.Rotate(Angle);
            CutImage.ResetPage();
            this.CutImageKeepFlag = true;
            Slider_ValueChanged(this.WBE.Slider.Value);
            CutImageKeepFlag = false;
            // Saving is enabled so a rotated image can be saved even when the trim removed
            // nothing.
            this.WBE.BtnSave.IsEnabled = true;
            this.WBE.BtnSaveAs.IsEnabled = true;
            // The three parts join into the full path of the saved Org PNG, which Undo reloads.
            this.SetUndo(UndoKind.ImageTurn, Angle, Temp.Item2 + Temp.Item3 + Temp.Item4);
            this.WBE.InputEnableFlag = true;
        }
        #endregion
        #region "画像反転"
        /// <summary>
        /// Flip mirrors top to bottom and Flop left to right; both images get the same change so
        /// they stay aligned.
        /// </summary>
        public void Mirroring(MirrorMethod Method)
        {
            this.WBE.Message(string.Empty,false);

            this.WBE.InputEnableFlag = false;
            (bool, string, string, string) Temp = TempFileSave();
            if (!Temp.Item1) return;
            if (Method == MirrorMethod.Flip)
            {
                OrgImage.Flip();
                CutImage.Flip();

            }
            else
            {
                OrgImage.Flop();
                CutImage.Flop();
            }
            OrgImage.ResetPage();
            CutImage.ResetPage();
            this.CutImageKeepFlag = true;
            Slider_ValueChanged(this.WBE.Slider.Value);
            CutImageKeepFlag = false;
            // Parameter records the method number, 1 for Flip or 2 for Flop.
            if (Method == MirrorMethod.Flip)
                this.SetUndo(UndoKind.Flip, (int)Method, Temp.Item2 + Temp.Item3 + Temp.Item4);
            else
                this.SetUndo(UndoKind.Flop, (int)Method, Temp.Item2 + Temp.Item3 + Temp.Item4);
            this.WBE.BtnSave.IsEnabled = true;
            this.WBE.BtnSaveAs.IsEnabled = true;
            this.WBE.InputEnableFlag = true;
        }
        #endregion
        #region "マニュアルカット"

        /// <summary>
        /// Cuts CutSize pixels from one edge or from all four of CutImage.
        /// </summary>
        public void CutEadg(CuttingEadg Eadg, int CutSize)
        {
            this.WBE.Message(string.Empty,false);
            this.WBE.InputEnableFlag = false;
            (bool, string, string, string) Temp = TempFileSave();
            if (!Temp.Item1) return;
            // Works on a clone with its page offset cleared, so crop coordinates count from the
            // visible top-left corner.
            IMagickImage<byte> ToBe = CutImage.Clone();
            ToBe.ResetPage();
            switch (Eadg)
            {
                case CuttingEadg.Left:
                    // Example: 800×600 with CutSize 10 keeps x from 10 onward, leaving 790×600.
                    ToBe.Crop(new MagickGeometry(CutSize, 0, (uint)(CutImage.Width - CutSize), CutImage.Height));
                    break;
                case CuttingEadg.Top:
                    ToBe.Crop(new MagickGeometry(0, CutSize, CutImage.Width, (uint)(CutImage.Height - CutSize)));
                    break;
                case CuttingEadg.Right:
                    ToBe.Crop(new MagickGeometry(0, 0, (uint)(CutImage.Width - CutSize), CutImage.Height));
                    break;
                case CuttingEadg.Bottom:
                    ToBe.Crop(new MagickGeometry(0, 0, CutImage.Width, (uint)(CutImage.Height - CutSize)));
                    break;
                case CuttingEadg.All:
                    // Example: All with CutSize 10 on 800×600 keeps 780×580 starting at 10,10.
                    ToBe.Crop(new MagickGeometry(CutSize, CutSize, (uint)(CutImage.Width - (2 * CutSize)), (uint)(CutImage.Height - (2 * CutSize))));
                    break;
            }
            CutImage.Dispose();
            CutImage = (MagickImage)ToBe;
            this.CutImageKeepFlag = true;
            // The cut result is then trimmed with the current fuzz as well.
            Slider_ValueChanged(this.WBE.Slider.Value);
            CutImageKeepFlag = false;
            // Stored with the ImageTurn kind and the edge number as parameter; RollbackUndo
            // restores it through the same Undo reload as every non-slider kind.
            this.SetUndo(UndoKind.ImageTurn, (int)Eadg, Temp.Item2 + Temp.Item3 + Temp.Item4);
            this.WBE.InputEnableFlag = true;
        }
        #endregion

        #region "Undo処理"
        /// <summary>
        /// Numbers for temp file names; both rise together, so OrgTempNNNN and CutTempNNNN files
        /// share a number.
        /// </summary>
        int TempOrgImageCount = 0;
        int TempCutImageCount = 0;

        /// <summary>
        /// Writes OrgImage and CutImage as PNG files in parallel and returns success plus folder,
        /// Org file name and extension.
        /// </summary>
        private (bool, string, string, string) TempFileSave()
        {
            string FilePath = Utl.PathFormat(Utl.GetTmpDirectory() + @"DradaZa\BorderEraser\Undo");
            TempOrgImageCount++;
            TempCutImageCount++;
            // Zero-padded to four digits: the third save gives OrgTemp0003 and CutTemp0003.
            string OrgFileName = "OrgTemp" + TempOrgImageCount.ToString().PadLeft(4, '0');
            Task<bool> OrgTask = Task.Run(() => {
                return this.WBE.GetSetImg.Save(OrgImage, 100, false, FilePath, OrgFileName, ".png");
            });
            string CutFileName = "CutTemp" + TempCutImageCount.ToString().PadLeft(4, '0');
            Task<bool> CutTask = Task.Run(() =>
            {
                return this.WBE.GetSetImg.Save(CutImage, 100, false, FilePath, CutFileName, ".png");
            });

            // Result blocks until both writes finish; if either fails, the method reports failure
            // and re-enables input.
            if (!OrgTask.Result || !CutTask.Result)
            {
                this.WBE.Message("画像の一時保管に失敗しました。", false);
                this.WBE.InputEnableFlag = true;
                return (false, string.Empty, string.Empty, string.Empty);
            }

            return (true, FilePath, OrgFileName, ".png");
        }

        private void ClearUndo()
        {
            this.UndoData.Clear();
        }

        private void SetUndo(UndoKind Cmd, double Parm, string FilePath = "")
        {
            UndoRec Rec;
            Rec.Command = Cmd;
            Rec.Parameter = Parm;
            Rec.FileFullPath = FilePath;

            this.UndoData.Push(Rec);
        }

        /// <summary>
        /// Reverts the newest undo record; with none left it beeps and resets the temp file
        /// counters so numbering restarts at 1.
        /// </summary>
        public void RollbackUndo()
        {
            if (this.UndoData.Count == 0)
            {
                this.WBE.Message("もう戻すものがありません。", true);
                Utl.Beep();
                TempOrgImageCount = 0;
                TempCutImageCount = 0;
                return;
            }

            UndoRec Rec = this.UndoData.Pop();
            switch (Rec.Command)
            {
                case UndoKind.SlderMove:
                    // Assigning the value raises ValueChanged, which trims again with the restored
                    // fuzz.
                    this.WBE.Slider.Value = Rec.Parameter;
                    break;
                case UndoKind.DeleteLeft:
                    Undo(Rec);
                    break;
                case UndoKind.DeleteTop:
                    Undo(Rec);
                    break;
                case UndoKind.DeleteRight:
                    Undo(Rec);
                    break;
                case UndoKind.DeleteBottom:
                    Undo(Rec);
                    break;
                case UndoKind.ImageTurn:
                    Undo(Rec);
                    break;
                case UndoKind.Flip:
                    Undo(Rec);
                    break;
                case UndoKind.Flop:
                    Undo(Rec);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Reloads the saved pair, trims it with the current slider value, then deletes both temp
        /// files.
        /// </summary>
        private void Undo(UndoRec Rec)
        {
            this.WBE.InputEnableFlag = false;
            OrgImage.Dispose();
            OrgImage = new MagickImage(Rec.FileFullPath);
            // The Cut path follows TempFileSave's naming, so OrgTemp0002.png becomes
            // CutTemp0002.png.
            string CutImagePath = Rec.FileFullPath.Replace("Org", "Cut");
            CutImage.Dispose();
            CutImage = new MagickImage(CutImagePath);
            this.CutImageKeepFlag = true;
            Slider_ValueChanged(this.WBE.Slider.Value);
            CutImageKeepFlag = false;
            File.Delete(Rec.FileFullPath);
            File.Delete(CutImagePath);
            this.WBE.InputEnableFlag = true;
        }
        #endregion
        #region "未処理件数計算"
        /// <summary>
        /// Counts paths not yet loaded plus records loaded but not yet shown; for example 3 waiting
        /// and 2 pre-loaded shows 5.
        /// </summary>
        private void UntreatedCount()
        {
            this.WaitCount = this.DS.WaiteQueue.Count + this.DS.PreLoadQueue.Count;
            this.WBE.LblFileCount.Content = WaitCount.ToString("#,0");
        }
        #endregion
        #region "小さい画像判定"
        /// <summary>
        /// Rejects results whose pixel count is below BEConfig.TotalPixels, such as 100×80 = 8,000
        /// under any higher threshold. Saving is disabled and input re-enabled so the user can
        /// change the fuzz.
        /// </summary>
        private bool ConfirmSmallImage()
        {
            if ((this.CutImage.Width * this.CutImage.Height) < BEConfig.TotalPixels) //小さい画像なので処理拒否
            {
                this.WBE.lblSmallInfo.Visibility = Visibility.Visible;
                this.WBE.BtnSave.IsEnabled = false;
                this.WBE.BtnSaveAs.IsEnabled = false;
                this.WBE.InputEnableFlag = true;
                this.IsSmall = true;
                return true;
            }
            else
            {
                this.WBE.lblSmallInfo.Visibility = Visibility.Collapsed;
                this.IsSmall = false;
                return false;
            }
        }
        #endregion

        #region "完了通知処理"
        /// <summary>
        /// Deletes the source file of the current image, then opens the next one or stops when none
        /// were waiting.
        /// </summary>
        public void OriginalFileDwlete()
        {
            if (File.Exists(this.ImageFullPath))
            {
                this.WBE.AllObjectsEnableDisable(true);
                File.Delete(this.ImageFullPath);
                // WaitCount comes from the last UntreatedCount in EditStart, so it counts files
                // queued when this image was opened.
                if (WaitCount == 0)
                {
                    this.WBE.AllObjectsEnableDisable(false);
                    this.WBE.GetNewFileFlag = true;
                    this.WBE.Message("処理する画像はありません。", false);
                    return;
                }
                // EditStart clears the undo stack and the temp folder before reading the next
                // image.
                this.EditStart();
            }
        }
        #endregion

        #region "IDisposable Support"
        private bool disposedValue;
        /// <summary>
        /// Releases both images on the first call only; later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    OrgImage?.Dispose();
                    CutImage?.Dispose();
                }
                this.disposedValue = true;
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
