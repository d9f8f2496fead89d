using DALVOTIA.ZALVERO.BorderEraser.Screen;
using System.IO;
using System.Text.Json;

namespace DALVOTIA.ZALVERO.Class
{
    /// <summary>
    /// 環境設定の読み書き。BEConfig が使用中の設定。
    /// </summary>
    public static class Cnf
    {
        public static DefineConfig BEConfig { get; set; } = new();

        /// <summary>
        /// 設定ファイル（WndBorderEraser.Window_Loaded が有無を確認するもの）
        /// </summary>
        private static string ConfigFile =>
            Utl.PathFormat(Utl.GetUserDirectory() + WndBorderEraser.MyName) + "Config.Sys";

        /// <summary>
        /// 設定ファイルを読む（無ければ初期値）。読んだ設定が BEConfig になる。
        /// </summary>
        public static void LoadConfig(ref DefineConfig Config)
        {
            if (File.Exists(ConfigFile))
            {
                Config = JsonSerializer.Deserialize<DefineConfig>(File.ReadAllText(ConfigFile)) ?? new DefineConfig();
            }
            else
            {
                Config = new DefineConfig();
            }
            BEConfig = Config;
        }

        /// <summary>
        /// BEConfig を設定ファイルに書き、Config に返す。
        /// </summary>
        public static void SaveConfig(ref DefineConfig Config)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile)!);
            File.WriteAllText(ConfigFile, JsonSerializer.Serialize(BEConfig));
            Config = BEConfig;
        }
    }
}
