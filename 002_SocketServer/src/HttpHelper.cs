/*
 * Posts a JSON string to a base address joined with a per-instance action path, and returns the
 * response body read as UTF-8.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using System.Windows.Forms;

public class HttpHelper {
    public static Boolean IsDebug = false;

    public static string Url {
        get;
        set;
    }

    public string ActionMethod {
        get;
        set;
    }

    public string Post(string json) {
        HttpWebRequest webreq = (HttpWebRequest)HttpWebRequest.Create(Url + "/" + ActionMethod);
        ServicePointManager.Expect100Continue = false;
        webreq.Method = "POST";
        var bytes = Encoding.UTF8.GetBytes(json);
        webreq.ContentType = "application/json";
        webreq.ContentLength = bytes.Length;
        // The timeout is in milliseconds, so a reply slower than half a second makes GetResponse
        // throw, and Post does not catch it.
        webreq.Timeout = 500;
        using (Stream reqstream = webreq.GetRequestStream()) {
            reqstream.Write(bytes, 0, bytes.Length);
        }
        using (WebResponse response = (HttpWebResponse)webreq.GetResponse()) {
            if (response.ToString() == "") {
                return "";
            } else {
                StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                return reader.ReadToEnd();
            }

        }
    }
}
