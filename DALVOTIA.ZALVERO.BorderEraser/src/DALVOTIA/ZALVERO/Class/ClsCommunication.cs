/*
 * Asks a notification server, by HTTP form posts, for a serial number and for the latest
 * notification. CommunicationStart requests a serial only when the caller passes a negative one,
 * then fetches the notification number and URL, and reports the URL only when the number differs
 * from the caller's. Each request sends a fresh dash-free GUID as Key, and a '|'-separated reply
 * is accepted only if it echoes that key back. Both requests retry on failure, waiting 60 s after
 * an error status or exception. Callers share the single instance from GetInstance, with its one
 * HttpClient and server address.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DALVOTIA.ZALVERO.Class
{
    // サーバへの問い合わせクラス

    public class ClsCommunication : IDisposable
    {

        #region 公開メソッド

        /// <summary>
        /// public static getter 直接取得用
        /// </summary>
        /// <returns></returns>
        public static ClsCommunication GetInstance()
        {
            // Every caller gets the same object, so all requests go through one HttpClient.
            return ServComm;
        }



        /// <summary>
        /// サーバ連絡処理（呼び出し元からのインターフェース）
        /// </summary>
        /// <param name="SerialNo">初回問い合わせなら負の値、これまでサーバ問い合わせ済みならサーバ発行済みのシリアル番号</param>
        /// <param name="LastNotiNo">これまでサーバ問い合わせで取得したサーバ通知を行った最終通知番号</param>
        /// <param name="DispoVol">処理件数</param>
        /// <returns>これまでサーバ問い合わせ済みなら入力シリアル番号/初回問い合わせならサーバ発行シリアル番号<br />引数のLastNotiNoとサーバからの最終通知とが異なれば、通知があったと考える<br />サーバ通知が無い場合は空白文字</returns>
        public async Task<(int, int, string)> CommunicationStart(int SerialNo, int LastNotiNo, int DispoVol)
        {

            // 戻り値処理用
            string URL = string.Empty;

            // ------------------------------
            // シリアル番号取得
            // ------------------------------

            if (SerialNo < 0)
            {
                // If every attempt fails this is int.MinValue, which is still negative. It is sent
                // to GetNotifyInfo as is, and a later call that passes it back will request a
                // serial again.
                SerialNo = await GetSerialNumber();
            }

            // ------------------------------
            // サーバ通知先情報取得
            // ------------------------------

            (int, string) R = await GetNotifyInfo(SerialNo, LastNotiNo, DispoVol);

            // 通知番号に異動があったら情報を引き渡す
            if (R.Item1 != LastNotiNo)
            {
                // Example: with LastNotiNo 3, a reply numbered 4 returns (serial, 4, URL). A reply
                // numbered 3, or no usable reply at all, returns (serial, 3, "") because
                // GetNotifyInfo then hands back the number it was given.
                LastNotiNo = R.Item1;
                URL = R.Item2;
            }

            // ------------------------------
            // 戻り値取得
            // ------------------------------
            return (SerialNo, LastNotiNo, URL);

        }

        #endregion


        #region 非公開メソッド

        /// <summary>
        /// サーバからシリアル番号を取得
        /// </summary>
        /// <returns>サーバから発行されたシリアル番号<br />シリアル番号が取得できなかった場合はint.MinValue</returns>
        private async Task<int> GetSerialNumber()
        {

            // 戻り値処理用
            int Number = int.MinValue;

            // サーバ疎通確認用
            bool Flag = true;

            // サーバとの通信用の一意キー取得
            string GUID = Utl.GetGUID();
            // The dash-free key is sent as Key, and a reply is accepted only if it carries the
            // same string.
            GUID = GUID.Replace("-", "");

            // 通信用送信パラメータ生成
            Dictionary<string, string> Param = new();
            Param.Add("p", "GetSerial");
            Param.Add("Key", GUID);
            FormUrlEncodedContent Content = new(Param);

            // サーバ問い合わせカウンタ
            int Count = 0;

            // サーバに問い合わせ
            do
            {
                // サーバ問い合わせ
                try
                {
                    // カウンタを増やす
                    Count += 1;

                    // サーバに送信
                    string URL = Server + "/cgi/GetSerial.php";
                    // Network errors and timeouts thrown here reach the outer catch, which counts
                    // the attempt as failed and waits 60 s, as for a non-OK status.
                    HttpResponseMessage Response = await HClient.PostAsync(URL, Content);

                    // 戻り値処理確認
                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        // サーバから発行されたシリアル番号を取得
                        try
                        {

                            // 戻り値をセパレートする
                            string Result = await Response.Content.ReadAsStringAsync();
                            // The reply is expected as serial|key, e.g. "123|" plus the sent key
                            // gives 123. Fewer than two parts, a key mismatch or a non-numeric
                            // serial all throw into the inner catch.
                            string[] Params = Result.Split('|');

                            // サーバがGUIDを正しく処理しているか確認
                            if (Params[1] == GUID)
                            {
                                Number = Convert.ToInt32(Params[0]);
                                Flag = true;
                            }
                            else
                            {
                                throw new Exception("偽りのサーバからの応答受信");
                            }

                        }
                        catch
                        {
                            // A reply that cannot be used counts as a failed attempt, so another
                            // attempt follows.
                            Flag = false;
                            // In a do-while, continue jumps straight to the loop condition, so a
                            // bad reply is retried at once without the 60 s wait and still uses up
                            // one attempt.
                            continue;
                        }

                    }
                    else
                    {
                        Flag = false;
                        // Waits 60 s after each failed attempt without blocking the calling thread.
                        // With RetryCount 5 there are at most 6 attempts, about 6 minutes of
                        // waiting.
                        await Task.Delay(60000);
                    }

                }
                catch
                {
                    Flag = false;
                    await Task.Delay(60000);
                }
            }
            while (Count <= RetryCount && !Flag);

            // シリアル番号を返す
            return Number;

        }


        /// <summary>
        /// サーバ通知情報取得メソッド（メソッド外のグローバル変数「HClient」内で問い合わせる）
        /// </summary>
        /// <param name="SerialNo">サーバから発行したシリアル番号</param>
        /// <param name="LastNo">最終通知番号</param>
        /// <param name="DispoVol">処理件数</param>
        /// <returns>サーバからの通知があれば最新の通知番号と通知先URL<br />サーバからの通知がなければ引数のLastNoをそのまま返し、通知先URLは空白文字</returns>
        private async Task<(int, string)> GetNotifyInfo(int SerialNo, int LastNo, int DispoVol)
        {

            // 戻り値処理用
            string URI = string.Empty;

            // サーバ疎通確認用
            bool Flag = true;

            // サーバとの通信用の一意キー取得
            string GUID = Utl.GetGUID();
            // Here the key is checked against the first reply part, whereas GetSerialNumber checks
            // the second.
            GUID = GUID.Replace("-", "");

            // 通信用送信パラメータ生成
            Dictionary<string, string> Param = new();
            Param.Add("p", "GetNotify");
            Param.Add("Key", GUID);
            Param.Add("Serial", SerialNo.ToString());
            Param.Add("LastNo", LastNo.ToString());
            Param.Add("Volume", DispoVol.ToString());
            FormUrlEncodedContent Content = new(Param);

            // サーバ問い合わせカウンタ
            int Count = 0;

            // サーバに問い合わせ
            do
            {
                // サーバ問い合わせ
                try
                {
                    // カウンタを増やす
                    Count += 1;

                    // サーバに送信
                    string URL = Server + "/cgi/GetNotify.php";
                    HttpResponseMessage Response = await HClient.PostAsync(URL, Content);

                    // 戻り値処理確認
                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        // サーバからの返信処理
                        try
                        {

                            // 戻り値をセパレートする
                            string Result = await Response.Content.ReadAsStringAsync();
                            // The reply layout is key|number|URL, e.g. key|4|URL sets LastNo to 4
                            // and URI to the URL. Missing parts, a mismatched key or a non-numeric
                            // number throw into the inner catch, which retries at once.
                            string[] Params = Result.Split('|');

                            // サーバがGUIDを正しく処理しているか確認
                            if (Params[0] == GUID)
                            {

                                // 返信データ0：GUID
                                // 返信データ2：サーバ通知先URL（無ければ LastNo を変えずに失敗とする）
                                URI = Params[2];
                                // 返信データ1：サーバ通知番号
                                LastNo = Convert.ToInt32(Params[1]);
                                // Flag true ends the loop. If no attempt gets here, LastNo keeps
                                // the caller's value, so CommunicationStart sees no change.
                                Flag = true;

                            }
                            else
                            {
                                throw new Exception("偽りのサーバからの応答受信");
                            }

                        }
                        catch
                        {
                            Flag = false;
                            continue;
                        }
                    }
                    else
                    {
                        Flag = false;
                        await Task.Delay(60000);
                    }

                }
                catch
                {
                    Flag = false;
                    await Task.Delay(60000);
                }
            }
            while (Count <= RetryCount && !Flag);

            // 最終通知番号と通知先URLを返す
            return (LastNo, URI);

        }

        #endregion



        #region シリアル内部処理

        private readonly HttpClient HClient = new();
        /// <summary>
        /// Base address to which both "/cgi/GetSerial.php" and "/cgi/GetNotify.php" are appended.
        /// </summary>
        private string Server = Cont.GetServerUrl;
        /// <summary>
        /// Count is raised before each attempt, and the loop repeats only while Count &lt;=
        /// RetryCount. This gives at most RetryCount + 1 attempts, and the loop ends early on the
        /// first accepted reply.
        /// </summary>
        private const int RetryCount = 5;          // サーバのリトライ回数

        #endregion


        #region IDisposable Support

        private bool disposedValue = false; // 重複する呼び出しを検出するには

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Only this flag is set, and repeated calls change nothing further.
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        #endregion

#pragma warning disable IDE1006 // 命名スタイル
        /// <summary>
        /// Created once for the class and handed out by GetInstance.
        /// </summary>
        private static readonly ClsCommunication ServComm = new();
#pragma warning restore IDE1006 // 命名スタイル

    }
}
