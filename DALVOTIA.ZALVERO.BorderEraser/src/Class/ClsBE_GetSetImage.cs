/*
 * Loads images in the background and saves them. ImagePreReadAsync takes file paths from the
 * store's wait queue, decodes each readable file twice into separate MagickImage objects, and adds
 * the pair to the pre-load queue. That queue holds at most five records, so loading blocks once
 * five are waiting. When the wait queue is completed and empty, the loop completes the pre-load
 * queue, which lets ClsBE.ReadImage and GetPreLoadData stop waiting. Save writes an image to a
 * given path or to one chosen in a dialog, picking the format from the extension, and Dispose
 * cancels the shared token and disposes queued images.
 */
using ImageMagick;
using DALVOTIA.ZALVERO.BorderEraser.Screen;
using DALVOTIA.ZALVERO.Class;
using System.Collections.Concurrent;
using System.IO;
using System.Windows;
using MessageBox = System.Windows.MessageBox;

namespace DALVOTIA.ZALVERO.BorderEraser.Class
{
    public class ClsBE_GetSetImage : IDisposable
    {
        private readonly ClsDataStore DS = ClsDataStore.GetInstance();
        /// <summary>
        /// Its token is passed to ClsBE.ReadImage; Dispose cancels it.
        /// </summary>
        public CancellationTokenSource CancellationSource;
        private readonly WndBorderEraser WBE;

        public ClsBE_GetSetImage(WndBorderEraser w)
        {
            this.WBE = w;
            this.CancellationSource = new CancellationTokenSource();
            // Replaces the store's pre-load queue with a new queue bounded to 5, so each instance
            // starts with an empty queue.
            this.DS.PreLoadQueue = new BlockingCollection<ClsDataStore.PreLoadRecord>(5);

        }
        /// <summary>
        /// Runs until cancelled or until the wait queue is completed and drained, blocking the
        /// calling thread throughout.
        /// </summary>
        public void ImagePreReadAsync(CancellationToken CToken)
        {
            do
            {
                string FilePath;
                try
                {
                    // With timeout -1 TryTake waits until a path arrives, the token is cancelled,
                    // or the queue is completed and empty; in that last case it returns false and
                    // the loop condition ends the loop.
                    if (!this.DS.WaiteQueue.TryTake(out FilePath, -1, CToken)) continue;
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {

                    MessageBox.Show(WBE, "画像取込みでエラー発生\r\n\r\n" + ex.Message, "エラー発生", MessageBoxButton.OK, MessageBoxImage.Error);
                    continue;
                }
                try
                {
                    // A file removed since it was queued is skipped without a message.
                    if (!File.Exists(FilePath)) continue;
                    Task<ClsDataStore.PreLoadRecord> LoadTask = GetImageAsync(FilePath);
                    // Null means a missing or unreadable file, or a decode error already shown to
                    // the user.
                    if (LoadTask is not null)
                    {
                        // Blocks while five records are queued, until the consumer takes one or
                        // the token is cancelled.
                        DS.PreLoadQueue.TryAdd(LoadTask.Result, -1, CToken);
                        LoadTask.Dispose();
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {

                    MessageBox.Show(WBE, "画像取込みでエラー発生\r\n\r\n" + ex.Message, "エラー発生", MessageBoxButton.OK, MessageBoxImage.Error);
                }


            } while (DS.WaiteQueue.Count > 0 || !DS.WaiteQueue.IsAddingCompleted);
            DS.PreLoadQueue.CompleteAdding();
        }
        #region "ファイクコピー"
        /// <summary>
        /// Decodes synchronously and wraps the record in a completed task; returns null instead of
        /// a task on failure.
        /// </summary>
        private Task<ClsDataStore.PreLoadRecord> GetImageAsync(string FullPath)
        {
            try
            {
                WBE.GetNewFileFlag = false;
                ClsDataStore.PreLoadRecord Result = new ClsDataStore.PreLoadRecord();

                if (!File.Exists(FullPath)) return null;
                if (Validation.IsReadableImageFile(FullPath))
                {
                    // Decoding twice gives two separate images, so trimming CutImage leaves
                    // OrgImage untouched.
                    Result.OrgImage = new MagickImage(FullPath);
                    Result.CutImage = new MagickImage(FullPath);
                    Result.FullPath = FullPath;
                    return Task.FromResult(Result);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(WBE, "画像取込みでエラー発生\r\n" + FullPath + "\r\n\r\n" + ex.Message, "エラー発生", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }
        #endregion
        #region "ファイル取り込みループ"
        /// <summary>
        /// Blocking counterpart of ClsBE.ReadImage with no timeout.
        /// </summary>
        public ClsDataStore.PreLoadRecord GetPreLoadData(CancellationToken CToken)
        {
            ClsDataStore.PreLoadRecord Result = new ClsDataStore.PreLoadRecord();
            // Waits while records remain or the loader may still add more. An empty record is
            // returned only when the queue is completed and empty, or on cancellation.
            while (this.DS.PreLoadQueue.Count > 0 || this.DS.PreLoadQueue.IsAddingCompleted == false)
            {
                try
                {
                    if (!this.DS.PreLoadQueue.TryTake(out Result, -1, CToken)) continue;
                    return Result;
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(WBE, "画像取込みでエラー発生\r\n\r\n" + ex.Message, "エラー発生", MessageBoxButton.OK, MessageBoxImage.Error);
                    continue;
                }
            }

            return Result;
        }
        #endregion
        #region "画像保存"
        /// <summary>
        /// Writes Img to FilePath + FileName + Ext, or to a path the user picks when SaveAs is
        /// true. Returns false after showing a message on cancellation, invalid arguments or a
        /// write error.
        /// </summary>
        public bool Save(MagickImage Img, int Quarity, bool SaveAs, string FilePath, string FileName, string Ext)
        {
            string FullPath;
            if (SaveAs)
            {
                Microsoft.Win32.SaveFileDialog SFD = new Microsoft.Win32.SaveFileDialog
                {
                    ClientGuid = new Guid(),
                    Title = "ファイル名を入力してください",
                    DefaultDirectory = Path.GetDirectoryName(this.WBE.CBE.ImageFullPath),
                    FileName = FileName + Ext,
                    Filter =Cont.SaveFilter,
                    AddToRecent = true
                };
                bool? Result = SFD.ShowDialog();
                // ShowDialog gives null or false when nothing was chosen; both count as
                // cancellation.
                if (Result is null)
                {
                    this.WBE.Message("ファイル保存は取消されました。", false);
                    return false;
                }
                else if (Result == true)
                {
                    FullPath = SFD.FileName;
                }
                else
                {
                    this.WBE.Message("ファイル保存は取消されました。", false);
                    return false;
                }
                // The chosen path is split back into folder, name and extension so both branches
                // build FullPath the same way below.
                FilePath = Utl.PathFormat(Path.GetDirectoryName(FullPath));
                FileName = Path.GetFileNameWithoutExtension(FullPath);
                Ext = Path.GetExtension(FullPath);
            }
            if (string.IsNullOrEmpty(FilePath) || string.IsNullOrEmpty(FileName) || string.IsNullOrEmpty(Ext) || Img == null)
            {
                this.WBE.Message("ファイル保存に失敗しました。 SaveFile Argument Invalid", false);
                return false;
            }

            // Case-insensitive, so "Scan.JPG" gives Jpeg; unlisted extensions are written as PNG
            // while keeping the given extension in the name.
            switch (Ext.ToLower())
            {
                case ".jpeg":
                case ".jpg":
                    Img.Format = MagickFormat.Jpeg;
                    break;
                case ".webp":
                    Img.Format = MagickFormat.WebP;
                    break;
                case ".gif":
                    Img.Format = MagickFormat.Gif;
                    break;
                case ".png":
                    Img.Format = MagickFormat.Png;
                    break;
                case ".avif":
                    Img.Format = MagickFormat.Avif;
                    break;
                case ".bmp":
                    Img.Format = MagickFormat.Bmp;
                    break;
                case ".jtif":
                    Img.Format = MagickFormat.Jpm;
                    break;
                case ".heic":
                    Img.Format = MagickFormat.Heic;
                    break;
                default:
                    Img.Format = MagickFormat.Png;
                    break;
            }

            FullPath = Utl.PathFormat(FilePath) + FileName + Ext;

            // Quality is applied as given; TempFileSave passes 100.
            Img.Quality = (uint)Quarity;

            try
            {
                // Creates the folder when missing, which is how the Undo folder returns after
                // EditStart deletes it.
                if (!Directory.Exists(FilePath)) Directory.CreateDirectory(FilePath);
                if (!SaveAs)
                {
                    // With SaveAs, the dialog's overwrite prompt handles existing files. An
                    // existing file is replaced only after the new image is written in full.
                    if (File.Exists(FullPath))
                    {
                        // The format is passed explicitly, so the .tmp suffix plays no part in
                        // choosing the encoder.
                        Img.Write(FullPath + ".tmp", Img.Format);
                        File.Delete(FullPath);
                        File.Move(FullPath + ".tmp", FullPath);
                        return true;
                    }
                }

                Img.Write(FullPath);
                return true;
            }
            catch (Exception ex)
            {
                this.WBE.Message("ファイル保存に失敗しました。 " + ex.Message, false);
                return false;
            }
        }
        #endregion
        #region "IDisposable Support"
        private bool disposedValue;
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // Stops the pre-read, then frees the decoded images still waiting.
                    this.CancellationSource.Cancel();
                    this.CancellationSource.Dispose();
                    // TryTake without a timeout returns false as soon as the queue is empty,
                    // ending the loop.
                    while (this.DS.PreLoadQueue.TryTake(out ClsDataStore.PreLoadRecord Rec))
                    {
                        Rec.OrgImage?.Dispose();
                        Rec.CutImage?.Dispose();
                    }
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
