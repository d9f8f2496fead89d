using ImageMagick;
using System.Collections.Concurrent;

namespace DALVOTIA.ZALVERO.BorderEraser.Class
{
    /// <summary>
    /// 画面と先読み処理が共有するキュー（プロセスに一つ）
    /// </summary>
    public class ClsDataStore
    {
        private static readonly ClsDataStore Instance = new();

        public static ClsDataStore GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// 開くのを待っている画像ファイルのパス
        /// </summary>
        public BlockingCollection<string> WaiteQueue { get; } = new();

        /// <summary>
        /// 先読みして画像にしたもの。ClsBE_GetSetImage と WndBorderEraser が作り直す。
        /// </summary>
        public BlockingCollection<PreLoadRecord> PreLoadQueue { get; set; } = new(5);

        public struct PreLoadRecord
        {
            public MagickImage OrgImage;
            public MagickImage CutImage;
            public string FullPath;
        }
    }
}
