using System;

namespace DALVOTIA.ZALVERO.Class
{
    /// <summary>
    /// 定数：扱える画像形式、ファイルダイアログのフィルター、お知らせサーバのアドレス
    /// </summary>
    public static class Cont
    {
        /// <summary>
        /// 読み書きできる拡張子（小文字・ドット付き）。ClsBE_GetSetImage.Save が書き出す形式と同じ。
        /// </summary>
        public static readonly string[] Extensions = [".jpeg", ".jpg", ".webp", ".gif", ".png", ".avif", ".bmp", ".jtif", ".heic"];

        // ファイルを開くダイアログのフィルター
        public const string OpenFilter =
            "画像ファイル|*.jpeg;*.jpg;*.webp;*.gif;*.png;*.avif;*.bmp;*.jtif;*.heic|すべてのファイル|*.*";

        // 名前を付けて保存ダイアログのフィルター
        public const string SaveFilter =
            "JPEG|*.jpg;*.jpeg|WebP|*.webp|GIF|*.gif|PNG|*.png|AVIF|*.avif|BMP|*.bmp|JTIF|*.jtif|HEIC|*.heic";

        /// <summary>
        /// お知らせサーバのアドレス。環境変数 BORDERERASER_SERVER_URL で指定し、無ければこのパソコン。
        /// </summary>
        public static string GetServerUrl =>
            Environment.GetEnvironmentVariable("BORDERERASER_SERVER_URL") ?? "http://localhost:8080";
    }
}
