// 代替品（stand-in）：お知らせサーバの代わり。ClsCommunication が問い合わせる
// /cgi/GetSerial.php と /cgi/GetNotify.php に、このパソコンの上で答える小さなサーバ。
// 使い方：dotnet run --project stubs/NoticeServer -- http://127.0.0.1:8080/ notices.txt
// お知らせファイルは一行に「番号|URL」、最後の行が最新のお知らせ。
using System.Net;
using System.Text;
using System.Web;

namespace NoticeServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            using var Server = new ClsNoticeServer(args[0], args.Length > 1 ? args[1] : "notices.txt");
            Server.Start();
            Console.WriteLine("お知らせサーバ起動：" + args[0] + "（Ctrl+C で終了）");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class ClsNoticeServer : IDisposable
    {
        private readonly HttpListener Listener = new();
        private readonly string NoticesFile;

        // 最後に発行したシリアル番号（1 から発行）
        private int LastSerial = 0;

        /// <param name="Prefix">待ち受けるアドレス（例 http://127.0.0.1:8080/）</param>
        /// <param name="NoticesFile">お知らせファイル</param>
        public ClsNoticeServer(string Prefix, string NoticesFile)
        {
            Listener.Prefixes.Add(Prefix);
            this.NoticesFile = NoticesFile;
        }

        public void Start()
        {
            Listener.Start();
            Task.Run(Receive);
        }

        private async Task Receive()
        {
            while (Listener.IsListening)
            {
                HttpListenerContext Ctx;
                try
                {
                    Ctx = await Listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // 停止された
                    return;
                }
                Answer(Ctx);
            }
        }

        /// <summary>
        /// GetSerial には「シリアル番号|キー」、GetNotify には「キー|お知らせ番号|URL」を返す。
        /// </summary>
        private void Answer(HttpListenerContext Ctx)
        {
            var Form = HttpUtility.ParseQueryString(new StreamReader(Ctx.Request.InputStream).ReadToEnd());
            string Reply;
            switch (Ctx.Request.Url!.AbsolutePath)
            {
                case "/cgi/GetSerial.php":
                    Reply = Interlocked.Increment(ref LastSerial) + "|" + Form["Key"];
                    break;
                case "/cgi/GetNotify.php":
                    Reply = Form["Key"] + "|" + NewestNotice();
                    break;
                default:
                    Ctx.Response.StatusCode = (int)HttpStatusCode.NotFound;
                    Ctx.Response.Close();
                    return;
            }
            byte[] Bytes = Encoding.UTF8.GetBytes(Reply);
            Ctx.Response.ContentType = "text/plain; charset=utf-8";
            Ctx.Response.OutputStream.Write(Bytes);
            Ctx.Response.Close();
        }

        /// <summary>
        /// 最新のお知らせ「番号|URL」。ファイルも行も無ければ「0|」。
        /// </summary>
        private string NewestNotice()
        {
            string? Last = File.Exists(NoticesFile)
                ? File.ReadLines(NoticesFile).LastOrDefault(Line => Line.Trim() != "")
                : null;
            return Last?.Trim() ?? "0|";
        }

        public void Dispose()
        {
            Listener.Close();
        }
    }
}
