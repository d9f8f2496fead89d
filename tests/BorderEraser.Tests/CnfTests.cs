using DALVOTIA.ZALVERO.BorderEraser.Screen;
using DALVOTIA.ZALVERO.Class;
using Xunit;

namespace BorderEraser.Tests
{
    /// <summary>
    /// 環境設定の保存と読込み。ユーザーフォルダー（Linux では XDG_CONFIG_HOME）を一時フォルダーにする。
    /// </summary>
    public class CnfTests : IDisposable
    {
        private readonly string UserDir = Directory.CreateTempSubdirectory().FullName;

        public CnfTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", UserDir);
        }

        public void Dispose()
        {
            Directory.Delete(UserDir, true);
        }

        // WndBorderEraser.Window_Loaded が有無を確かめるファイル
        private static string ConfigFile =>
            Utl.PathFormat(Utl.GetUserDirectory() + WndBorderEraser.MyName) + "Config.Sys";

        [Fact]
        public void LoadConfig_WithNoFile_GivesTheDefaults()
        {
            DefineConfig Config = new() { Fuzz = 50 };
            Cnf.LoadConfig(ref Config);

            Assert.False(File.Exists(ConfigFile));
            Assert.Same(Config, Cnf.BEConfig);
            Assert.Equal(0, Config.Fuzz);
            Assert.True(Config.NotCreateFileFlag);
            Assert.Equal(640, Config.Side1Pixel);
            Assert.Equal(480, Config.Side2Pixel);
            Assert.True(Config.SerialNumber < 0);
        }

        [Fact]
        public void SaveConfig_ThenLoadConfig_GivesBackWhatWasSaved()
        {
            // 環境設定画面の保存と同じ手順
            DefineConfig Config = new();
            Cnf.LoadConfig(ref Config);
            Cnf.BEConfig.Fuzz = 12;
            Cnf.BEConfig.DeleteSourceFileFlag = true;
            Cnf.BEConfig.Side1Pixel = 100;
            Cnf.BEConfig.Side2Pixel = 80;
            Cnf.BEConfig.TotalPixels = 8000;
            Cnf.BEConfig.SerialNumber = 7;
            Cnf.BEConfig.LastNotificationNumber = 3;
            Cnf.SaveConfig(ref Config);
            Assert.True(File.Exists(ConfigFile));

            Cnf.BEConfig = new DefineConfig();
            DefineConfig Loaded = new();
            Cnf.LoadConfig(ref Loaded);

            Assert.Equal(12, Loaded.Fuzz);
            Assert.True(Loaded.DeleteSourceFileFlag);
            Assert.Equal(100, Loaded.Side1Pixel);
            Assert.Equal(80, Loaded.Side2Pixel);
            Assert.Equal(8000, Loaded.TotalPixels);
            Assert.Equal(7, Loaded.SerialNumber);
            Assert.Equal(3, Loaded.LastNotificationNumber);
            Assert.Same(Loaded, Cnf.BEConfig);
        }
    }
}
