namespace DALVOTIA.ZALVERO.Class
{
    /// <summary>
    /// 環境設定の項目（Config.Sys に保存）。初期値は環境設定画面の初期値と同じ。
    /// </summary>
    public class DefineConfig
    {
        // ぼかし比率
        public int Fuzz { get; set; } = 0;

        // ぼかし後ファイル作成抑止フラグ
        public bool NotCreateFileFlag { get; set; } = true;

        // 元画像ファイル削除フラグ
        public bool DeleteSourceFileFlag { get; set; } = false;

        // 最小の画像の辺
        public int Side1Pixel { get; set; } = 640;
        public int Side2Pixel { get; set; } = 480;

        // Side1Pixel × Side2Pixel。保存されるまでは 0 なので、初回の環境設定画面で保存ボタンが押せる。
        public int TotalPixels { get; set; } = 0;

        // 起動回数・処理件数
        public int StartCount { get; set; } = 0;
        public int DispoCount { get; set; } = 0;

        // サーバ発行のシリアル番号（負ならまだ発行されていない）と、確認済みの最終お知らせ番号
        public int SerialNumber { get; set; } = -1;
        public int LastNotificationNumber { get; set; } = 0;
    }
}
