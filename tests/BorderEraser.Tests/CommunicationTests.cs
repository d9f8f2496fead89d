using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DALVOTIA.ZALVERO.Class;
using NoticeServer;
using Xunit;

namespace BorderEraser.Tests
{
    /// <summary>
    /// お知らせの問い合わせ（ClsCommunication）。サーバはこのパソコンの空きポートで動かす。
    /// </summary>
    public class CommunicationTests
    {
        private static int FreePort()
        {
            var Probe = new TcpListener(IPAddress.Loopback, 0);
            Probe.Start();
            int Port = ((IPEndPoint)Probe.LocalEndpoint).Port;
            Probe.Stop();
            return Port;
        }

        [Fact]
        public async Task CommunicationStart_GetsSerialAndNewestNotice_ThenNothingNew()
        {
            int Port = FreePort();
            string Notices = Path.GetTempFileName();
            File.WriteAllLines(Notices, ["1|https://notice.example/1", "2|https://notice.example/2"]);
            using var Server = new ClsNoticeServer($"http://127.0.0.1:{Port}/", Notices);
            Server.Start();
            Environment.SetEnvironmentVariable("BORDERERASER_SERVER_URL", $"http://127.0.0.1:{Port}");

            (int Serial, int NotifyNo, string Url) = await new ClsCommunication().CommunicationStart(-1, 0, 3);
            Assert.True(Serial >= 1);
            Assert.Equal(2, NotifyNo);
            Assert.Equal("https://notice.example/2", Url);

            // 確認済みの番号を渡せば、新しいお知らせは無い
            (int Serial2, int NotifyNo2, string Url2) = await new ClsCommunication().CommunicationStart(Serial, NotifyNo, 3);
            Assert.Equal(Serial, Serial2);
            Assert.Equal(2, NotifyNo2);
            Assert.Equal("", Url2);
            File.Delete(Notices);
        }

        [Fact]
        public async Task CommunicationStart_IgnoresRepliesWithAnotherKey()
        {
            // どの問い合わせにも他人のキーで答えるサーバ
            int Port = FreePort();
            using var Listener = new HttpListener();
            Listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            Listener.Start();
            _ = Task.Run(async () =>
            {
                while (Listener.IsListening)
                {
                    HttpListenerContext Ctx = await Listener.GetContextAsync();
                    byte[] Reply = Encoding.UTF8.GetBytes(Ctx.Request.Url!.AbsolutePath.EndsWith("GetSerial.php")
                        ? "5|OTHERKEY" : "OTHERKEY|9|https://notice.example/9");
                    Ctx.Response.OutputStream.Write(Reply);
                    Ctx.Response.Close();
                }
            });
            Environment.SetEnvironmentVariable("BORDERERASER_SERVER_URL", $"http://127.0.0.1:{Port}");

            (int Serial, int NotifyNo, string Url) = await new ClsCommunication().CommunicationStart(-1, 4, 3);
            Assert.True(Serial < 0);
            Assert.Equal(4, NotifyNo);
            Assert.Equal("", Url);
        }

        /// <summary>
        /// 画面のスレッドの代わり：届いた続きを、このスレッドで順に動かす
        /// </summary>
        private sealed class OneThreadContext : SynchronizationContext
        {
            public readonly BlockingCollection<(SendOrPostCallback, object?)> Work = new();
            public override void Post(SendOrPostCallback d, object? state) => Work.Add((d, state));
        }

        [Fact]
        public void CommunicationStart_WaitsToRetryWithoutBlockingTheCallersThread()
        {
            // 誰も待ち受けていないポート：シリアル番号もお知らせも問い合わせに失敗する
            Environment.SetEnvironmentVariable("BORDERERASER_SERVER_URL", $"http://127.0.0.1:{FreePort()}");
            var Ctx = new OneThreadContext();
            SynchronizationContext? Old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Ctx);
            try
            {
                var Step = Stopwatch.StartNew();
                Task<(int, int, string)> Serial = new ClsCommunication().CommunicationStart(-1, 0, 3);
                Task<(int, int, string)> Notify = new ClsCommunication().CommunicationStart(1, 0, 3);
                Assert.True(Step.ElapsedMilliseconds < 1000);

                // 失敗の後の 60 秒待ちの間も、このスレッドはすぐ次の仕事に戻れる
                var Watch = Stopwatch.StartNew();
                while (Watch.ElapsedMilliseconds < 3000)
                {
                    if (!Ctx.Work.TryTake(out var W, 100)) continue;
                    Step.Restart();
                    W.Item1(W.Item2);
                    Assert.True(Step.ElapsedMilliseconds < 1000);
                }
                Assert.False(Serial.IsCompleted);
                Assert.False(Notify.IsCompleted);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(Old);
            }
        }
    }
}
