/*
 * Builds and sends HTTP requests with HttpWebRequest. API_Url holds endpoint format strings whose
 * {0} takes the server host, and HttpHelper sends GET, form-encoded POST, raw-body POST with a
 * token header, and multipart file uploads. The two Create...HttpResponse methods return the live
 * response for the caller to read with GetResponseString. HttpPostNew and HttpUploadFile read the
 * body themselves and return it as text. No method swallows network errors, so timeouts and
 * non-success status codes reach the caller as WebException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace IXRONO.Core.Utility
{
    /// <summary>
    /// API 集合
    /// </summary>
    internal class API_Url
    {
        public API_Url() { }
        /// <summary>
        /// Each entry is a format string for string.Format: {0} takes the server host, and later
        /// placeholders take the access token, client id or query values in the order the query
        /// string lists them.
        /// </summary>
        public static readonly string api_url_home = "http://{0}/BIM";
        public static readonly string api_url_oauth = "http://{0}/TELROBEX-BIM-RZ/user/authorize?client_id={1}&response_type=token&redirect_uri=NO";
        public static readonly string api_url_logout = "http://{0}/BIM/system/user/logout?client_id={1}&response_type=token&redirect_uri={2}";
        public static readonly string api_url_pkg = "http://{0}/BIM/system/resource/project/taskHeadInfo?access_token={1}&proId={2}";
        public static readonly string api_url_scene_tree_node_query = "http://{0}/BIM/system/resource/scene/querySceneTree?access_token={1}&XMBBH={2}&FJDBH={3}";
        public static readonly string api_url_scene_node_query = "http://{0}/BIM/system/resource/scene/querySceneNode?access_token={1}&XMBBH={2}&JDBM={3}&FJDBH={4}";
        public static readonly string api_url_scene_node_add = "http://{0}/BIM/system/resource/scene/addSceneNode?access_token={1}&XMBBH={2}&JDBM={3}&JDMC={4}&FJDBH={5}&SFMX={6}";
        public static readonly string api_url_model_query = "http://{0}/BIM/system/resource/model/queryModel?access_token={1}&XMBBH={2}&GJBM={3}";
        public static readonly string api_url_model_add = "http://{0}/BIM/system/resource/model/addModel?access_token={1}&XMBBH={2}&FJDBH={3}&GJBM={4}&GJID3={5}&GJUID3={6}";
        public static readonly string api_url_model_base_info_update = "http://{0}/BIM/system/resource/model/updateModelBaseInfo?access_token={1}";
        public static readonly string api_url_task_node_query = "http://{0}/BIM/system/resource/project/queryTaskNode?access_token={1}&XMBBH={2}&FJDBH={3}&JDBM={4}";
        public static readonly string api_url_task_node_add = "http://{0}/BIM/system/resource/project/addTaskNode?access_token={1}&XMBBH={2}&JDBM={3}&JDMC={4}&FJDBH={5}&PXM={6}";
        /// <summary>
        /// These endpoints take only the host, so any data has to travel in the request body.
        /// </summary>
        public static readonly string api_url_activation_info = "http://{0}/BIM-SOFTWARE/software/insertAppUseRecord";
        public static readonly string api_url_activation = "http://{0}/BIM-SOFTWARE/software/insertAppLicenceActivates";
        public static readonly string api_url_update = "http://{0}/BIM-SOFTWARE/software/selectToUpdate";

        public static readonly string api_url_login = "http://{0}/BIM-RZ/user/project/login";
        public static readonly string api_url_project = "http://{0}/TELROBEX-BIM/project/queryDataProject";
        public static readonly string api_url_codelib = "http://{0}/BIM-SJ/modelversion/selectMoldCodeLibratyMap";
        public static readonly string api_url_uploadModelZip = "http://{0}/BIM-SJ/modelversion/uploadModelZip";
        public static readonly string api_url_insertFile = "http://{0}/TELROBEX-BIM/file/insertFile";
        public static readonly string api_url_preparedUpload = "http://{0}/BIM-ZY/file/preparedUpload";
        public static readonly string api_url_upload = "http://{0}/BIM-ZY/file/upload";
    }

    /// <summary>
    /// Http请求的工具类
    /// </summary>
    public class HttpHelper
    {
        /// <summary>
        /// 创建Get方式的Http请求
        /// </summary>
        /// <param name="url">请求的URL</param>
        /// <param name="cookies">请求的Cookie</param>
        /// <returns></returns>
        public static HttpWebResponse CreateGetHttpResponse(string url, CookieCollection cookies)
        {
            // Returns the live response, which the caller owns and must close, for example after
            // reading it with GetResponseString.
            HttpWebRequest request = null;
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                request = WebRequest.Create(url) as HttpWebRequest;
            }
            else
            {
                request = WebRequest.Create(url) as HttpWebRequest;
            }

            request.Method = "GET";
            request.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.1; Trident/5.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; .NET4.0C; .NET4.0E)";
            // 6000 ms; a slower server makes GetResponse throw a WebException, and so does any
            // non-success status code.
            request.Timeout = 6000;

            if (cookies != null)
            {
                // A fresh container is made per call, so only the cookies passed in are sent and
                // nothing is shared between calls.
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(cookies);
            }
            return request.GetResponse() as HttpWebResponse;
        }



        /// <summary>
        /// 创建POST方式的HTTP请求
        /// </summary>
        /// <param name="url">请求的URL</param>
        /// <param name="parameters">随同请求POST的参数名称及参数值字典</param>
        /// <param name="userAgent">客户端的userAgent</param>
        /// <param name="cookies">Cookies容器</param>
        /// <returns></returns>
        public static HttpWebResponse CreatePostHttpResponse(string url, IDictionary<string, string> parameters, string userAgent, CookieCollection cookies)
        {
            HttpWebRequest request = null;
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                request = WebRequest.Create(url) as HttpWebRequest;
            }
            else
            {
                request = WebRequest.Create(url) as HttpWebRequest;
            }

            request.Accept = "*/*";
            request.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.1; Trident/5.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; .NET4.0C; .NET4.0E)";
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded"; //Content-Type
            request.KeepAlive = true;
            request.Headers.Add("Accept-Encoding", "gzip, deflate");
            // Responses are decompressed automatically, so GetResponseString reads plain text even
            // when the server sends gzip or deflate.
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            // 1500 ms, far shorter than the GET limit, and it applies both to getting the request
            // stream and to getting the response.
            request.Timeout = 1500;
            //设置Cookies
            if (cookies != null)
            {
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(cookies);
            }

            //设置提交数据
            if (parameters != null && parameters.Count > 0)
            {
                StringBuilder buffer = new StringBuilder();
                // i only flags the first pair: it becomes 1 after the first key and then stays
                // there, so every later pair gets a leading ampersand. Values are escaped and keys
                // are not, so {a: "x y", b: "1"} gives a=x%20y&b=1.
                int i = 0;
                foreach (string key in parameters.Keys)
                {
                    if (i > 0)
                    {
                        buffer.AppendFormat("&{0}={1}", key, Uri.EscapeDataString(parameters[key]));
                    }
                    else
                    {
                        buffer.AppendFormat("{0}={1}", key, Uri.EscapeDataString(parameters[key]));
                        i++;
                    }
                }

                byte[] data = Encoding.UTF8.GetBytes(buffer.ToString());
                // The using block closes the request stream before GetResponse sends the request.
                // With no parameters, no body is written at all.
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            //获取请求的Content-Type
            String[] _ctype = request.Headers.GetValues("Content-Type");
            return request.GetResponse() as HttpWebResponse;
        }


        /// <summary>
        /// 获取Http响应的字符串
        /// </summary>
        /// <param name="webresponse">响应</param>
        /// <returns></returns>
        public static string GetResponseString(HttpWebResponse webresponse)
        {
            // Decodes as UTF-8 whatever charset the response declares. Only the stream is
            // disposed; the response object itself stays with the caller.
            using (Stream se = webresponse.GetResponseStream())
            {
                StreamReader sr = new StreamReader(se, Encoding.UTF8);
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// HTTPS请求时，验证服务器是否回传了通过的证书
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
                return true;
            return false;
        }

        /// <summary>
        /// post方式传递多个参数
        /// </summary>
        /// <param name="url"></param>
        /// <param name="postDataStr">$"appkey={Const.APPKEY}&method={method}&data={data}";</param>
        /// <returns>服务器返回string</returns>
        public static string HttpPostNew(string url, string postDataStr, string token = "")
        {
            // The body is sent exactly as given, so the caller must already have joined and
            // escaped the pairs. ContentLength is set from the UTF-8 byte count before the stream
            // is written.
            byte[] bytes = Encoding.GetEncoding("utf-8").GetBytes(postDataStr);
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            // 1000000 ms, about 16.7 minutes.
            request.Timeout = 1000000;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            if (!string.IsNullOrEmpty(token))
            {
                // The token travels in a custom header named token and is left out when empty.
                request.Headers.Add("token", token);
            }
            request.ContentLength = bytes.Length;
            Stream stream = request.GetRequestStream();
            stream.Write(bytes, 0, bytes.Length);
            stream.Close();
            // A non-success status throws a WebException here, before any reading.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream responseStream = response.GetResponseStream();
            StreamReader streamReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
            string message = streamReader.ReadToEnd();
            streamReader.Close();
            responseStream.Close();
            return message;
        }



        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="url">API完整地址</param>
        /// <param name="fileBytes">文件流</param>
        /// <param name="formFields">传入的参数</param>
        /// <returns></returns>
        public static string HttpUploadFile(string url, byte[] fileBytes, Dictionary<string, string> formFields, string token)
        {
            string message = string.Empty;
            string fileHeader;
            byte[] fileHeaderBytes;
            byte[] endBoundaryBytes;
            WebResponse response = null;
            // The boundary is the current tick count in hex after a run of dashes. Every part is
            // preceded by CRLF, two dashes, the boundary and CRLF, which is why the body begins
            // with a blank line.
            string boundary = @"---------------------------" + DateTime.Now.Ticks.ToString("x");//分割符
            byte[] boundarybytes = System.Text.Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");//定义下载文件分割符
            HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(url);

            wr.ContentType = "multipart/form-data;charset=utf-8; boundary=" + boundary;
            wr.Method = "POST";
            wr.KeepAlive = true;

            // Sends the current Windows user's default credentials if the server asks for
            // authentication.
            wr.Credentials = CredentialCache.DefaultCredentials;
            if (!string.IsNullOrEmpty(token))
            {
                wr.Headers.Add("token", token);
            }


            Stream rs = wr.GetRequestStream();

            // formFields must not be null. Each field becomes one part, whose value follows a
            // blank line after its Content-Disposition header.
            foreach (string key in formFields.Keys)
            {
                rs.Write(boundarybytes, 0, boundarybytes.Length);
                string formitem = "Content-Disposition: form-data; name=\"" + key + "\"\r\n\r\n" + formFields[key];
                byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                rs.Write(formitembytes, 0, formitembytes.Length);
            }
            rs.Write(boundarybytes, 0, boundarybytes.Length);

            // The file part is always named file, has the file name 1, and is sent as
            // application/octet-stream after the form fields.
            fileHeader = "Content-Disposition: form-data; name=\"file\"; filename=\"1\"\r\nContent-Type:application/octet-stream\r\n\r\n";
            fileHeaderBytes = System.Text.Encoding.UTF8.GetBytes(fileHeader);
            rs.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);
            rs.Write(fileBytes, 0, fileBytes.Length);

            // The closing boundary ends with two extra dashes, which marks the end of the
            // multipart body.
            endBoundaryBytes = System.Text.Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            rs.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);//包结束
            // Closing the request stream completes the body before GetResponse is called.
            rs.Close();

            try
            {
                response = wr.GetResponse();
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {

                    message = sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                // Runs whether reading succeeded or threw, so the response is always closed while
                // any exception still reaches the caller.
                if (response != null)
                {
                    response.Close();
                    response = null;
                }

                if (rs != null)
                {
                    rs.Close();
                    rs = null;
                }

                if (wr != null) wr = null;
            }
            return message;

        }

    }
}
