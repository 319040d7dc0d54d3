/*
 * Static gateway from the add-in to its HTTP back ends. Each public method fills an endpoint
 * template from Utility.API_Url with a server address and session values, sends it through
 * HttpHelper and returns the raw response string. The access token, pro_id and pro_pkg_id are kept
 * in static fields that the setters fill and Logout clears, and IsLogin needs all three. Server
 * addresses start from compiled defaults, the static constructor can override them from config,
 * and SetIp can change one later. Every request method catches exceptions and returns an empty
 * string, so callers must treat "" as failure.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using System.Security.Cryptography;
using IXRONO.Core.Utility;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Configuration;
namespace IXRONO.Core
{
    class API
    {
        /// <summary>
        /// Server addresses, each passed as the first format argument of a template.
        /// server_synch_ip serves login, project, code library and upload calls. server_ip serves
        /// the package, scene, task and model calls. server_rz_ip is used only for the login URL.
        /// server_activation_ip serves the activation and update calls.
        /// </summary>
        private static string server_synch_ip = "192.168.0.67";
        private static string server_ip = "203.0.113.10:9080";
        private static string server_rz_ip = "203.0.113.10:8081";
        private static string server_activation_ip = "203.0.113.20:2080";
        /// <summary>
        /// Used only by GetLoginUrl. Neither this nor server_activation_ip is read from the config
        /// file.
        /// </summary>
        private static string client_id = "YOUR_CLIENT_ID";


        /// <summary>
        /// These start as null, are set by SetTokenId, SetProId and SetProPkgId, and are reset to
        /// "" by Logout. IsLogin treats null and "" alike as logged out.
        /// </summary>
        private static string access_token;
        private static string pro_id;
        private static string pro_pkg_id;

        /// <summary>
        /// appSettings in IXRONO.dll.config beside the add-in may point the servers elsewhere.
        /// </summary>
        static API()
        {
            // The static constructor runs once, before the first use of any API member. It opens
            // the .config file beside this assembly's own location, not the host executable's, and
            // reads its appSettings.
            KeyValueConfigurationCollection settings = ConfigurationManager.OpenExeConfiguration(typeof(API).Assembly.Location).AppSettings.Settings;
            // If a key is missing, the indexer yields null and ?? keeps the compiled default. If a
            // key is present with an empty value, it replaces the default with "".
            server_ip = settings["server_ip"]?.Value ?? server_ip;
            server_rz_ip = settings["server_rz_ip"]?.Value ?? server_rz_ip;
            server_synch_ip = settings["server_synch_ip"]?.Value ?? server_synch_ip;
        }

        /// <summary>
        /// 判断是否已经登录
        /// </summary>
        /// <returns>bool值，true为已经读取；否则为没有登录</returns>
        public static bool IsLogin()
        {
            bool loggedIn = false;
            // Being logged in needs both a token and a chosen project and package. A token alone,
            // for example right after login but before SelectPro, still counts as not logged in.
            if (!string.IsNullOrEmpty(access_token) && !string.IsNullOrEmpty(pro_id) && !string.IsNullOrEmpty(pro_pkg_id))
            {
                loggedIn = true;
            }
            return loggedIn;
        }
        /// <summary>
        /// 退出
        /// </summary>
        /// <returns>bool值，true为退出；否则为未退出</returns>
        public static bool Logout()
        {
            // Setting empty strings is enough for IsLogin to return false afterwards. Server
            // addresses are left unchanged.
            access_token = "";
            pro_id = "";
            pro_pkg_id = "";
            return true;
        }

        public static void SetIp(string ip)
        {
            // Only the sync server is changed. Because this runs after the static constructor, it
            // overrides any server_synch_ip value taken from config.
            server_synch_ip = ip;
        }

        public static void SetTokenId(string id)
        {
            access_token = id;
        }

        public static void SetProId(string id)
        {
            pro_id = id;
        }

        public static void SetProPkgId(string id)
        {
            pro_pkg_id = id;
        }

        public static string GetLoginUrl()
        {
            // server_rz_ip and client_id fill the template's first two slots; no session value is
            // needed.
            return String.Format(Utility.API_Url.api_url_oauth, server_rz_ip, client_id);
        }
        /// <summary>
        /// 获取项目的一级管控文件，即包
        /// </summary>
        /// <returns>返回地string字符串；空为请求无资，非空则返回相应的信息</returns>
        public static string GetProPkgList()
        {
            string res = "";
            // The token, project id and later node codes are passed into the URL string itself,
            // not as form fields or headers.
            string url = String.Format(Utility.API_Url.api_url_pkg, server_ip, access_token, pro_id);
            try
            {
                // The request is a POST with no form parameters. Any exception, such as a network
                // failure, leaves res as "".
                res = HttpHelper.GetResponseString(HttpHelper.CreatePostHttpResponse(url, null, "", null));
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        public static string GetSceneTreeNode(string FJDBH)
        {
            // FJDBH is the fourth format argument, after server, token and package id.
            string url = String.Format(Utility.API_Url.api_url_scene_tree_node_query, server_ip, access_token, pro_pkg_id, FJDBH);
            string res = "";
            try
            {
                res = HttpHelper.GetResponseString(HttpHelper.CreatePostHttpResponse(url, null, "", null));
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        public static string GetSceneNode(string JDBM, string FJDBH)
        {
            // JDBM comes before FJDBH here, so they fill the fourth and fifth slots.
            string url = String.Format(Utility.API_Url.api_url_scene_node_query, server_ip, access_token, pro_pkg_id, JDBM, FJDBH);
            string res = "";
            try
            {
                res = HttpHelper.GetResponseString(HttpHelper.CreatePostHttpResponse(url, null, "", null));
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        public static string AddSceneNode(string JDBM, string JDMC, string FJDBH, string SFMX)
        {
            string url = String.Format(Utility.API_Url.api_url_scene_node_add, server_ip, access_token, pro_pkg_id, JDBM, JDMC, FJDBH, SFMX);
            string res = "";
            try
            {
                res = HttpHelper.GetResponseString(HttpHelper.CreatePostHttpResponse(url, null, "", null));
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        public static string GetTaskNode(string JDBM, string FJDBH)
        {
            // FJDBH is placed before JDBM, the reverse of GetSceneNode, so this template's slots
            // must expect the parent code first.
            string url = String.Format(Utility.API_Url.api_url_task_node_query, server_ip, access_token, pro_pkg_id, FJDBH, JDBM);
            string res = "";
            try
            {
                res = HttpHelper.GetResponseString(HttpHelper.CreatePostHttpResponse(url, null, "", null));
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        public static string AddTaskNode(string JDBM, string JDMC, string FJDBH, int PXM)
        {
            // The int PXM is formatted as its decimal text, for example 3 becomes "3" in the URL.
            string url = String.Format(Utility.API_Url.api_url_task_node_add, server_ip, access_token, pro_pkg_id, JDBM, JDMC, FJDBH, PXM);
            string res = "";
            try
            {
                res = HttpHelper.GetResponseString(HttpHelper.CreatePostHttpResponse(url, null, "", null));
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        public static string GetModel(string GJBM)
        {
            string url = String.Format(Utility.API_Url.api_url_model_query, server_ip, access_token, pro_pkg_id, GJBM);
            string res = "";
            try
            {
                res = HttpHelper.GetResponseString(HttpHelper.CreatePostHttpResponse(url, null, "", null));
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        public static string AddModel(string FJDBH, string GJBM, string GJID3, string GJUID3)
        {
            string url = String.Format(Utility.API_Url.api_url_model_add, server_ip, access_token, pro_pkg_id, FJDBH, GJBM, GJID3, GJUID3);
            string res = "";
            try
            {
                res = HttpHelper.GetResponseString(HttpHelper.CreatePostHttpResponse(url, null, "", null));
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        public static string UpdateModelBaseInfo(string GJBH, string GJSX)
        {
            // GJBH and GJSX go in the POST body as form parameters rather than in the URL, which
            // carries only the server and the token.
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("GJBH", GJBH);
            parameters.Add("GJSX", GJSX);
            string url = String.Format(Utility.API_Url.api_url_model_base_info_update, server_ip, access_token);
            string res = "";
            try
            {
                res = HttpHelper.GetResponseString(HttpHelper.CreatePostHttpResponse(url, parameters, "", null));
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        /// <summary>
        /// 用户登陆
        /// </summary>
        /// <param name="user">user用户</param>
        /// <param name="pwd">pwd是密码</param>
        /// <returns>返回bool结果；始终为false</returns>
        public bool UserLogin(string user, string pwd)
        {
            return false;
        }
        public static string ActivationInfo(string data)
        {
            // Activation calls pass data unchanged as the body and an empty token string, so they
            // work without a login.
            string url = String.Format(Utility.API_Url.api_url_activation_info, server_activation_ip);
            string res = "";
            try
            {
                res = HttpHelper.HttpPostNew(url, data, "");
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        public static string Activation(string data)
        {
            string url = String.Format(Utility.API_Url.api_url_activation, server_activation_ip);
            string res = "";
            try
            {
                res = HttpHelper.HttpPostNew(url, data, "");
            }
            catch (Exception ex)
            {
            }
            return res;
        }
        public static string Update(string data)
        {
            string url = String.Format(Utility.API_Url.api_url_update, server_activation_ip);
            string res = "";
            try
            {
                res = HttpHelper.HttpPostNew(url, data, "");
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        public static string Login(string data)
        {
            // Login sends no token, since the token is obtained from this response and stored
            // later with SetTokenId.
            string url = String.Format(Utility.API_Url.api_url_login, server_synch_ip);
            string res = "";
            try
            {
                res = HttpHelper.HttpPostNew(url, data, "");
            }
            catch (Exception ex)
            {
                // Login is the only request method that tells the user about a failure. It still
                // returns "".
                MessageBox.Show("请联系管理员。");
            }
            return res;
        }

        public static string SelectPro(string data)
        {
            string url = String.Format( Utility.API_Url.api_url_project, server_synch_ip);
            string res = "";
            try
            {
                // Unlike Login, the calls to the sync server after it pass the stored access_token
                // as the third argument. If IsLogin is false, that value may be null or "".
                res = HttpHelper.HttpPostNew(url, data, API.access_token);
            }
            catch (Exception ex)
            {
            }
            return res;
        }
        public static string CodeLib(string data)
        {
            string url = String.Format(Utility.API_Url.api_url_codelib, server_synch_ip);           
            string res = "";
            try
            {
                res = HttpHelper.HttpPostNew(url, data, API.access_token);
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        public static string FileUpload(byte[] fileBytes, Dictionary<string, string> formFields)
        {
            string url = String.Format(Utility.API_Url.api_url_upload, server_synch_ip);
            string res = "";
            try
            {
                // The file bytes and form fields are sent together through HttpUploadFile, with
                // the same token.
                res = HttpHelper.HttpUploadFile(url, fileBytes, formFields, API.access_token);
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        public static string FileInsertFile(string data)
        {
            string url = String.Format(Utility.API_Url.api_url_insertFile, server_synch_ip);
            string res = "";
            try
            {
                res = HttpHelper.HttpPostNew(url, data, API.access_token);
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        public static string FilePreparedUpload(string data)
        {
            string url = String.Format(Utility.API_Url.api_url_preparedUpload, server_synch_ip);
            string res = "";
            try
            {
                res = HttpHelper.HttpPostNew(url, data, API.access_token);
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        public static string UploadModelZip(string data)
        {
            string url = String.Format(Utility.API_Url.api_url_uploadModelZip, server_synch_ip);
            string res = "";
            try
            {
                res = HttpHelper.HttpPostNew(url, data, API.access_token);
            }
            catch (Exception ex)
            {
            }
            return res;
        }
    }

    /// <summary>
    /// Plain data holder for a named color. The channel values and transparency are strings, so
    /// users must parse them into numbers.
    /// </summary>
    public class ColorCategory
    {
        public string id;
        public string name;
        public string red;
        public string green;
        public string blue;
        public string transparency;
    }
}
