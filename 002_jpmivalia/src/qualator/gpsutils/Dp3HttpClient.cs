/*
 * Talks to one HTTP service through Apache HttpClient: it sends multipart POSTs (with or without a
 * file), GETs and HEADs, and keeps each outcome in shared instance state. Each request method
 * builds its own DefaultHttpClient. When a reply has a body, it is read and parsed as key=value
 * lines into m_responseMap, replacing the previous map, and getResponseByKey reads from that map.
 * Results come back through m_statusCode (read with getStatusCode) instead of return values, and
 * post and head also append exception text to err. getResultUrlAutomationFromFileUpload chains
 * these calls: it uploads, reads pollingurl and uid from the reply, then polls until a goto value,
 * a stat of 400 or more, an error or a time limit ends it.
 */
using System;
using System.Security.Cryptography;
using System.IO;

using org.apache.http;
using org.apache.http.impl.client;
using org.apache.http.client.methods;
using org.apache.http.entity.mime;
using org.apache.http.entity.mime.content;

namespace jp.mivalia.qualator.gpsutils {
    public class Dp3HttpClient : java.lang.Object {
        /// <summary>
        /// Outcome of the last request method: INIT, UPLOAD_OK, a negative error constant, or,
        /// after head, the raw HTTP status code such as 200 or 404; poling leaves it unchanged on
        /// success.
        /// </summary>
        private int m_statusCode;
        /// <summary>
        /// Key/value pairs parsed from the most recent reply body; null until the first body is
        /// parsed, and replaced whole by each later one, so keys from older replies do not survive.
        /// </summary>
        private java.util.HashMap m_responseMap;

        /// <summary>
        /// Accumulated exception text from post and head; only the constructor resets it, so
        /// messages from several failed calls pile up in order.
        /// </summary>
        public String err;

        //--定数宣言--
        public const bool DebugEnabled = true;

        /// <summary>
        /// Host used only by uploadFile(String[]), which builds its https URL from this value and a
        /// fixed script path.
        /// </summary>
        public const String DOMAIN = "labs.service.example";

        //--ステータスコード定義--
        //初期化されたまま
        public const int INIT = 0;

        //ファイルのアップロード完了
        public const int UPLOAD_OK = 1;

        //接続確認完了
        public const int LOGIN_OK = 2;

        //接続確認失敗
        public const int LOGIN_NG = -1;

        //文字コードエラー
        public const int ERR_UNSURPPORT_ENC = -2;

        //クライアントプロトコルエラー
        public const int ERR_CLIENT_PROTOCOL = -3;

        //IOエラー
        public const int ERR_IOEXCEPTION = -4;

        //ポーリング時の割り込みエラー
        public const int ERR_POLLING_INTERUPT = -5;

        //ポーリング時にタイムアウトを検出
        public const int ERR_POLLING_TIMEOUT = -6;

        //メソッド

        /// <summary>responseの情報を連想配列に格納</summary>
        /// <param name="response">レスポンスインスタンス</param>
        private void updateResponseHashMap(org.apache.http.HttpResponse response) {
            // Reads the whole body in 1024-byte chunks, turns each chunk into chars with
            // byte2char, then hands the text to the string overload to rebuild the map; with no
            // entity the old map stays as it was.
            try {
                org.apache.http.HttpEntity entity = response.getEntity();
                if (entity != null) {
                    //結果をStringBufferに代入
                    java.io.InputStream stream = entity.getContent();
                    java.lang.StringBuffer buffer = new java.lang.StringBuffer("");
                    byte[] data = new byte[1024];
                    while (stream.read(data) > 0) {
                        buffer.append(byte2char(data));
                        // byte2char stops at the first zero byte, so a shorter read next time
                        // brings none of this read's bytes along.
                        Array.Clear(data, 0, data.Length);
                    }
                    stream.close();
                    entity.consumeContent();
                    // Parsing happens only after the stream is fully read, so a read failure
                    // leaves the previous map in place rather than a partial one.
                    updateResponseHashMap(buffer.toString());
                    java.lang.System.@out.println(buffer.toString());
                }
            }
            catch (java.lang.IllegalStateException e) {
                // getContent throws this when the content was already consumed; the map then keeps
                // its earlier values and callers are not told.
                e.printStackTrace();
            }
            catch (java.io.IOException e) {
                // An IOException while reading is only printed here, so request methods that call
                // this still go on to report success.
                e.printStackTrace();
            }
        }

        /// <summary>指定したキーの値を返す</summary>
        /// <param name="key">キー名</param>
        /// <returns>キーの値を返す</returns>
        public virtual String getResponseByKey(String key) {
            // Returns an empty string both before any reply has been parsed and when the key is
            // absent, so callers test for a missing value with Length == 0; a key present with an
            // empty value looks the same.
            if (m_responseMap == null) {
                return ("");
            }
            if (m_responseMap.containsKey(key)) {
                return ((String)m_responseMap.get(key));
            }
            else {
                return ("");
            }
        }

        /// <summary>md5でのハッシュをとる</summary>
        private String getMd5edPasswd(String passwd) {
            // Produces the MD5 digest of the password as 32 lowercase hex characters, two per
            // byte, high nibble first; for example, byte 0xA7 gives "a" then "7".
            java.lang.StringBuffer hex;
            try {
                java.security.MessageDigest digest = java.security.MessageDigest.getInstance("MD5");
                digest.reset();
                // The bytes come from the platform default encoding, so non-ASCII passwords hash
                // differently on machines with different defaults.
                digest.update(java.lang.String.instancehelper_getBytes(passwd));
                byte[] hash = digest.digest();
                hex = new java.lang.StringBuffer();
                for (int i = 0; i < hash.Length; i++) {
                    hex.append(java.lang.Integer.toHexString((hash[i] >> 4) & 0xf));
                    hex.append(java.lang.Integer.toHexString(hash[i] & 0xf));
                }
            }
            catch (global::System.Exception) {
                // Any failure yields an empty string, and uploadFile then sends that as the passwd
                // part.
                return ("");
            }
            return (hex.toString());
        }

        /// <summary>ファイルのアップロードを行う</summary>
        /// <param name="args">[ファイルパス, メールアドレス, パスワード]</param>
        public virtual void uploadFile(String[] args) {
            // Sends one multipart POST with the file, a fixed mode value, the email, the hashed
            // password and the uid from the previous reply, then parses the reply into the map.
            try {
                // A wrong argument count ends the whole process with exit status 1 instead of
                // setting an error code.
                if ((args.Length) != 3) {
                    java.lang.System.@out.println("File path not given");
                    java.lang.System.exit(1);
                }
                org.apache.http.impl.client.DefaultHttpClient client = new org.apache.http.impl.client.DefaultHttpClient();
                org.apache.http.client.methods.HttpPost httppost = new org.apache.http.client.methods.HttpPost("https://" + DOMAIN + "/index.cgi");
                org.apache.http.entity.mime.content.FileBody bin = new org.apache.http.entity.mime.content.FileBody(new java.io.File(args[0]));
                org.apache.http.entity.mime.content.StringBody mode = new org.apache.http.entity.mime.content.StringBody("accountcheck");
                org.apache.http.entity.mime.MultipartEntity reqEntity = new org.apache.http.entity.mime.MultipartEntity();
                reqEntity.addPart("fileField", bin);
                reqEntity.addPart("mode", mode);
                reqEntity.addPart("email", new org.apache.http.entity.mime.content.StringBody(args[1]));
                reqEntity.addPart("passwd", new org.apache.http.entity.mime.content.StringBody(getMd5edPasswd(args[2])));
                // On a first call the map is still null, so uid is sent as an empty string; a
                // later call reuses the uid the server returned last time.
                String uid = getResponseByKey("uid");
                reqEntity.addPart("uid", new org.apache.http.entity.mime.content.StringBody(uid));
                httppost.setEntity(reqEntity);
                java.lang.System.@out.println("executing request " + httppost.getRequestLine().toString());
                org.apache.http.HttpResponse response = client.execute(httppost);
                org.apache.http.HttpEntity resEntity = response.getEntity();
                // The body is read and parsed here, so the later consumeContent finds the content
                // already used up.
                updateResponseHashMap(response);
                java.lang.System.@out.println("----------------------------------------");
                java.lang.System.@out.println(response.getStatusLine());
                if (resEntity != null) {
                    java.lang.System.@out.println("Response content length: " + resEntity.getContentLength());
                    java.lang.System.@out.println("Chunked?: " + java.lang.String.valueOf(resEntity.isChunked()));
                    java.lang.System.@out.println("uid: " + getResponseByKey("uid"));
                }
                if (resEntity != null) {
                    resEntity.consumeContent();
                }
                // Set for any reply that arrives, whatever its HTTP status, so a server-side
                // rejection can only be seen through the parsed keys.
                m_statusCode = UPLOAD_OK;
            }
            catch (java.io.UnsupportedEncodingException e) {
                e.printStackTrace();
                m_statusCode = ERR_UNSURPPORT_ENC;
            }
            catch (org.apache.http.client.ClientProtocolException e) {
                e.printStackTrace();
                m_statusCode = ERR_CLIENT_PROTOCOL;
            }
            catch (java.io.IOException e) {
                e.printStackTrace();
                m_statusCode = ERR_IOEXCEPTION;
            }
        }

        /// <summary>ポーリングを行う</summary>
        /// <param name="pollingurl">ポーリング先URL</param>
        public virtual void poling(String[] pollingurl) {
            // Exactly one URL is expected; any other count returns quietly with status and map
            // unchanged.
            if ((pollingurl.Length) != 1) {
                return;
            }
            org.apache.http.impl.client.DefaultHttpClient client = new org.apache.http.impl.client.DefaultHttpClient();
            org.apache.http.client.methods.HttpGet httpget = new org.apache.http.client.methods.HttpGet(pollingurl[0]);
            java.lang.System.@out.println("executing request " + httpget.getURI().toString());
            try {
                org.apache.http.HttpResponse response = client.execute(httpget);
                response.getEntity();
                // Success does not touch m_statusCode, so it keeps whatever the upload set, and
                // the polling loop relies on that to tell errors apart.
                updateResponseHashMap(response);
            }
            catch (org.apache.http.client.ClientProtocolException) {
                m_statusCode = ERR_CLIENT_PROTOCOL;
            }
            catch (java.io.IOException) {
                m_statusCode = ERR_IOEXCEPTION;
            }
            // Shutting down the connection manager after each poll frees the client's connections,
            // since every poll builds a new client.
            client.getConnectionManager().shutdown();
        }

        //******************************
        //*staticメソッド
        //******************************

        /// <summary>byteデータをcharデータに変換</summary>
        /// <param name="byteArray">バイナリ(byte[])データ</param>
        /// <returns>キーと値から構成されるcharデータ</returns>
        public static char[] byte2char(byte[] byteArray) {
            // Finds the index of the last byte before the first zero byte, then copies bytes 0
            // through that index as one char each.
            int last = 0;
            for (int i = 0; i < byteArray.Length; i++) {
                if (byteArray[i] == 0) {
                    break;
                }
                last = i;
            }
            // last starts at 0, so an array whose first byte is zero still yields one char holding
            // U+0000; the string overload of updateResponseHashMap strips such NULs from values.
            char[] chars = new char[last + 1];
            for (int i = 0; i <= last; i++) {
                // The sbyte cast sign-extends, so 0x41 becomes 'A' but 0xE3 becomes (sbyte)-29 and
                // then U+FFE3; bytes 0x80 and above do not turn into decoded text.
                chars[i] = (char)(sbyte)byteArray[i];
            }
            return (chars);
        }

        //******************************
        //*privateメソッド
        //******************************
        /// <summary>レスポンスを連想配列に格納</summary>
        /// <param name="value">文字列</param>
        private void updateResponseHashMap(String value) {
            // The pattern treats "\r\n", "\n\n" or a lone "\r" or "\n" as one break, so blank
            // lines between entries are skipped.
            String[] lines = java.lang.String.instancehelper_split(value, "[\r\n]{1,2}");
            m_responseMap = new java.util.HashMap();
            for (int i = 0; i < lines.Length; i++) {
                String[] pair = java.lang.String.instancehelper_split(lines[i], "=", 2);
                if (pair.Length < 2) {
                    continue;
                }
                m_responseMap.put(pair[0], java.lang.String.instancehelper_replaceAll(pair[1], "\0", ""));
            }
        }

        //コンストラクタ
        /// <summary>コンストラクタ</summary>
        public Dp3HttpClient() {
            // Starts with no parsed reply, so getResponseByKey returns empty strings until a
            // request succeeds.
            m_statusCode = INIT;
            m_responseMap = null;
            err = "";
        }

        /// <summary>ステータスコードを取得</summary>
        public virtual int getStatusCode() {
            return (m_statusCode);
        }

        /// <summary>URLのパラメータを連想配列で取得</summary>
        /// <param name="url">解析対象URL</param>
        /// <returns>連想配列</returns>
        public virtual java.util.HashMap getUrlParamToHashMap(String url) {
            // Splits the text after the first '?' on '&' and each piece on '='; for
            // "a.cgi?x=1&y=2" the map is {x=1, y=2}.
            java.util.HashMap map = new java.util.HashMap();
            int index = java.lang.String.instancehelper_indexOf(url, "?");
            // indexOf gives -1 when there is no '?', so the substring starts at 0 and the whole
            // string is parsed as the query.
            String query = java.lang.String.instancehelper_substring(url, index + 1, url.Length);
            String[] pairs = java.lang.String.instancehelper_split(query, "&");
            for (int i = 0; i < pairs.Length; i++) {
                // With no limit, "k=a=b" keeps only "a", and "k=" drops its trailing empty piece,
                // so it is skipped; values are not URL-decoded.
                String[] pair = java.lang.String.instancehelper_split(pairs[i], "=");
                if (pair.Length < 2) {
                    continue;
                }
                map.put(pair[0], pair[1]);
            }
            return (map);
        }

        /// <summary>PostでURLにアクセス</summary>
        /// <param name="Url">アクセス先URL</param>
        /// <param name="argMap">連想配列</param>
        public virtual void post(String Url, java.util.HashMap argMap) {
            // Sends every map entry as a string part of one multipart POST; each value must be a
            // String, because of the cast below.
            try {
                org.apache.http.impl.client.DefaultHttpClient client = new org.apache.http.impl.client.DefaultHttpClient();
                org.apache.http.client.methods.HttpPost httppost = new org.apache.http.client.methods.HttpPost(Url);
                org.apache.http.entity.mime.MultipartEntity entity = new org.apache.http.entity.mime.MultipartEntity();
                java.util.Iterator itr = argMap.keySet().iterator();
                while ((itr.hasNext())) {
                    String key = (String)itr.next();
                    entity.addPart(key, new org.apache.http.entity.mime.content.StringBody((String)argMap.get(key)));
                }
                httppost.setEntity(entity);
                java.lang.System.@out.println("executing request " + httppost.getRequestLine().toString());
                org.apache.http.HttpResponse response = client.execute(httppost);
                org.apache.http.HttpEntity resEntity = response.getEntity();
                updateResponseHashMap(response);
                java.lang.System.@out.println("----------------------------------------");
                java.lang.System.@out.println(response.getStatusLine());
                if (resEntity != null) {
                    java.lang.System.@out.println("Response content length: " + resEntity.getContentLength());
                    java.lang.System.@out.println("Chunked?: " + java.lang.String.valueOf(resEntity.isChunked()));
                    java.lang.System.@out.println("uid: " + getResponseByKey("uid"));
                }
                if (resEntity != null) {
                    resEntity.consumeContent();
                }
                // Like uploadFile, this reports success for any reply that arrives, whatever its
                // HTTP status.
                m_statusCode = UPLOAD_OK;
            }
            catch (java.io.UnsupportedEncodingException e) {
                e.printStackTrace();
                m_statusCode = ERR_UNSURPPORT_ENC;
                this.err += e.getMessage() + "\n" + e.toString();
            }
            catch (org.apache.http.client.ClientProtocolException e) {
                e.printStackTrace();
                m_statusCode = ERR_CLIENT_PROTOCOL;
                this.err += e.getMessage() + "\n" + e.toString();
            }
            catch (java.io.IOException e) {
                e.printStackTrace();
                m_statusCode = ERR_IOEXCEPTION;
                this.err += e.getMessage() + "\n" + e.toString();
            }
        }

        /// <param name="Url">アクセス先URL</param>
        public virtual void head(String Url) {
            // Sends a HEAD request and stores the real HTTP status code, so afterwards
            // m_statusCode can be a value like 200 instead of one of the constants.
            try {
                org.apache.http.impl.client.DefaultHttpClient client = new org.apache.http.impl.client.DefaultHttpClient();
                org.apache.http.client.methods.HttpHead httphead = new org.apache.http.client.methods.HttpHead(Url);
                java.lang.System.@out.println("executing request " + httphead.getRequestLine().toString());
                org.apache.http.HttpResponse response = client.execute(httphead);
                org.apache.http.HttpEntity resEntity = response.getEntity();
                // HEAD replies normally have no entity, and then the map keeps the keys from the
                // previous reply.
                updateResponseHashMap(response);
                java.lang.System.@out.println("----------------------------------------");
                java.lang.System.@out.println(response.getStatusLine());
                if (resEntity != null) {
                    java.lang.System.@out.println("Response content length: " + resEntity.getContentLength());
                    java.lang.System.@out.println("Chunked?: " + java.lang.String.valueOf(resEntity.isChunked()));
                    java.lang.System.@out.println("uid: " + getResponseByKey("uid"));
                }
                if (resEntity != null) {
                    resEntity.consumeContent();
                }
                m_statusCode = response.getStatusLine().getStatusCode();
            }
            catch (java.io.UnsupportedEncodingException e) {
                e.printStackTrace();
                m_statusCode = ERR_UNSURPPORT_ENC;
                this.err += e.getMessage() + "\n" + e.toString();
            }
            catch (org.apache.http.client.ClientProtocolException e) {
                e.printStackTrace();
                m_statusCode = ERR_CLIENT_PROTOCOL;
                this.err += e.getMessage() + "\n" + e.toString();
            }
            catch (java.io.IOException e) {
                e.printStackTrace();
                m_statusCode = ERR_IOEXCEPTION;
                this.err += e.getMessage() + "\n" + e.toString();
            }
        }

        /// <summary>
        /// General form of the upload: the file goes under fileFieldName, each map entry is added
        /// as a string part, and the reply is parsed as in post; unlike post, failures here leave
        /// err untouched.
        /// </summary>
        public virtual void uploadFile(String filePath, String fileFieldName, String Url, java.util.HashMap argMap) {
            try {
                org.apache.http.impl.client.DefaultHttpClient client = new org.apache.http.impl.client.DefaultHttpClient();
                org.apache.http.client.methods.HttpPost httppost = new org.apache.http.client.methods.HttpPost(Url);
                org.apache.http.entity.mime.content.FileBody bin = new org.apache.http.entity.mime.content.FileBody(new java.io.File(filePath));
                org.apache.http.entity.mime.MultipartEntity reqEntity = new org.apache.http.entity.mime.MultipartEntity();
                reqEntity.addPart(fileFieldName, bin);
                java.util.Iterator itr = argMap.keySet().iterator();
                while ((itr.hasNext())) {
                    String key = (String)itr.next();
                    reqEntity.addPart(key, new org.apache.http.entity.mime.content.StringBody((String)argMap.get(key)));
                }
                httppost.setEntity(reqEntity);
                java.lang.System.@out.println("executing request " + httppost.getRequestLine().toString());
                org.apache.http.HttpResponse response = client.execute(httppost);
                org.apache.http.HttpEntity resEntity = response.getEntity();
                updateResponseHashMap(response);
                java.lang.System.@out.println("----------------------------------------");
                java.lang.System.@out.println(response.getStatusLine());
                if (resEntity != null) {
                    java.lang.System.@out.println("Response content length: " + resEntity.getContentLength());
                    java.lang.System.@out.println("Chunked?: " + java.lang.String.valueOf(resEntity.isChunked()));
                    java.lang.System.@out.println("uid: " + getResponseByKey("uid"));
                }
                if (resEntity != null) {
                    resEntity.consumeContent();
                }
                m_statusCode = UPLOAD_OK;
            }
            catch (java.io.UnsupportedEncodingException e) {
                e.printStackTrace();
                m_statusCode = ERR_UNSURPPORT_ENC;
            }
            catch (org.apache.http.client.ClientProtocolException e) {
                e.printStackTrace();
                m_statusCode = ERR_CLIENT_PROTOCOL;
            }
            catch (java.io.IOException e) {
                e.printStackTrace();
                m_statusCode = ERR_IOEXCEPTION;
            }
        }

        /// <summary>ファイルアップロードからは原稿を通すには別メソッドを使って下さい</summary>
        /// <param name="filepath">ファイルパス</param>
        /// <param name="email">メールアドレス</param>
        /// <param name="pass">パスワード</param>
        /// <returns>結果のURL</returns>
        public virtual String getResultUrlAutomationFromFileUpload(String filepath, String email, String pass) {
            // Returns the goto value from polling, or an empty string when the upload reply lacks
            // pollingurl or uid, or when polling stops for any other reason.
            String address = "";
            String[] args = new String[3];
            args[0] = filepath;
            args[1] = email;
            args[2] = pass;
            uploadFile(args);
            String pollingurl = getResponseByKey("pollingurl");
            if ((pollingurl.Length) == 0) {
                return "";
            }
            if ((getResponseByKey("uid").Length) == 0) {
                return "";
            }
            // The time limit is measured from when polling starts, so the upload's own time does
            // not count against it.
            long startTime = java.util.Calendar.getInstance().getTimeInMillis();
            args = new String[1];
            args[0] = pollingurl;
            for (; ; ) {
                java.lang.System.@out.println("-- polling --");
                poling(args);
                if ((getResponseByKey("goto").Length) > 0) {
                    address = getResponseByKey("goto");
                    break;
                }
                // Appending "0" multiplies stat by ten and turns a missing stat into 0; stat "400"
                // gives 4000 and stops the loop, while "399" gives 3990 and polling goes on. A
                // non-numeric stat makes parseInt throw, and this method does not catch it.
                if ((java.lang.Integer.parseInt(getResponseByKey("stat") + "0")) >= 4000) {
                    // On this exit m_statusCode keeps its earlier value, so the empty return is
                    // the only sign that polling stopped.
                    break;
                }
                // A negative status means the last poll failed; the upload's own error code also
                // stops the loop here after one poll.
                if (m_statusCode < 0) {
                    break;
                }
                // The limit is checked only after a poll, so the last poll can come up to one
                // ten-second wait after the two minutes run out.
                if ((java.util.Calendar.getInstance().getTimeInMillis()) > (startTime + 120000L)) {
                    m_statusCode = ERR_POLLING_TIMEOUT;
                    break;
                }
                try {
                    java.lang.Thread.sleep(10000L);
                }
                catch (java.lang.InterruptedException) {
                    m_statusCode = ERR_POLLING_INTERUPT;
                    break;
                }
            }
            return (address);
        }
    }

}
