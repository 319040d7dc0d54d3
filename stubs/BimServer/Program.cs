// Stand-in for the project's BIM server: login, projects and their packages, code library, chunked upload and the old scene/model API.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BimServer
{
    class Program
    {
        static string dir;
        static JObject codes = new JObject();
        static Dictionary<string, string> tokens = new Dictionary<string, string>();
        static JArray projects = JArray.Parse("[{\"id\":\"1001\",\"name\":\"演示项目一\"},{\"id\":\"1002\",\"name\":\"演示项目二\"}]");
        // Each project's packages (XMBBH), which the old API's scene and model records are filed under.
        static JObject packages = JObject.Parse("{\"1001\":[{\"XMBBH\":\"B1001-1\",\"XMBMC\":\"一期工程\"}],\"1002\":[{\"XMBBH\":\"B1002-1\",\"XMBMC\":\"土建包\"},{\"XMBBH\":\"B1002-2\",\"XMBMC\":\"机电包\"}]}");
        static JArray scenes = new JArray(), models = new JArray(), files = new JArray(), chunks = new JArray(), links = new JArray();
        static int seq;
        static string note;

        static void Main(string[] args)
        {
            int port = 8765;
            dir = Path.Combine(Path.GetTempPath(), "BimServer");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--dir") dir = Path.GetFullPath(args[i + 1]);
                else if (args[i] == "--codes") codes = JObject.Parse(File.ReadAllText(args[i + 1], Encoding.UTF8));
            }
            Directory.CreateDirectory(Path.Combine(dir, ".parts"));
            // A plain HTTP/1.1 server: Mono's HttpListener refuses (411) the client's body-less POSTs.
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Log("BimServer on http://127.0.0.1:" + port + "/ dir=" + dir + " codes=" + codes.Count);
            while (true)
            {
                using (TcpClient c = listener.AcceptTcpClient())
                {
                    c.ReceiveTimeout = 10000;
                    note = "";
                    try
                    {
                        Handle(c.GetStream());
                    }
                    catch (Exception e)
                    {
                        Log("error: " + note + " " + e.Message);
                    }
                }
            }
        }

        static void Log(string s)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + s);
            Console.Out.Flush();
        }

        // Compressed with gzip when the client accepts it, as web servers do.
        static void Send(Stream ns, int status, string s, bool gzip)
        {
            byte[] o = Encoding.UTF8.GetBytes(s);
            if (gzip)
            {
                MemoryStream z = new MemoryStream();
                using (GZipStream g = new GZipStream(z, CompressionMode.Compress))
                {
                    g.Write(o, 0, o.Length);
                }
                o = z.ToArray();
            }
            byte[] h = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\nContent-Type: application/json;charset=utf-8\r\n" + (gzip ? "Content-Encoding: gzip\r\n" : "") + "Content-Length: " + o.Length + "\r\nConnection: close\r\n\r\n");
            ns.Write(h, 0, h.Length);
            ns.Write(o, 0, o.Length);
        }

        static void Handle(NetworkStream ns)
        {
            MemoryStream ms = new MemoryStream();
            while (ms.Length < 4 || Encoding.ASCII.GetString(ms.ToArray(), (int)ms.Length - 4, 4) != "\r\n\r\n")
            {
                int x = ns.ReadByte();
                if (x < 0) return;
                ms.WriteByte((byte)x);
            }
            string[] lines = Encoding.UTF8.GetString(ms.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] first = lines[0].Split(' ');
            Dictionary<string, string> hd = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < lines.Length; i++)
            {
                int k = lines[i].IndexOf(':');
                hd[lines[i].Substring(0, k).Trim()] = lines[i].Substring(k + 1).Trim();
            }
            if (Get(hd, "Expect").ToLower() == "100-continue")
            {
                byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                ns.Write(cont, 0, cont.Length);
            }
            byte[] body = new byte[hd.ContainsKey("Content-Length") ? int.Parse(hd["Content-Length"]) : 0];
            for (int n = 0, r; n < body.Length; n += r)
            {
                r = ns.Read(body, n, body.Length - n);
                if (r <= 0) throw new IOException("body cut short");
            }
            int qi = first[1].IndexOf('?');
            string path = qi < 0 ? first[1] : first[1].Substring(0, qi);
            Dictionary<string, string> p = Parse(qi < 0 ? "" : first[1].Substring(qi + 1), new Dictionary<string, string>());
            string ct = Get(hd, "Content-Type");
            byte[] file = null;
            if (ct.StartsWith("multipart/"))
            {
                string b = ct.Substring(ct.IndexOf("boundary=") + 9).Split(';')[0].Trim('"');
                file = Multipart(body, b, p);
            }
            else
            {
                Parse(Encoding.UTF8.GetString(body), p);
            }
            string token = Get(hd, "token");
            int status = 200;
            string res;
            if (path.StartsWith("/BIM/system/resource/"))
            {
                res = Old(path.Substring(21), p);
            }
            else if (path == "/_state")
            {
                res = new JObject { ["users"] = new JArray(tokens.Values), ["projects"] = projects, ["codes"] = codes, ["scenes"] = scenes, ["models"] = models, ["files"] = files, ["chunks"] = chunks, ["links"] = links }.ToString();
            }
            else if (path == "/BIM-RZ/user/project/login")
            {
                res = Login(p);
            }
            else if (!tokens.ContainsKey(token) && (path.StartsWith("/TELROBEX-BIM/") || path.StartsWith("/BIM-")))
            {
                res = Fail(401, "未登录或登录已过期");
            }
            else
            {
                res = New(path, p, file);
            }
            if (res == null)
            {
                status = 404;
                res = "";
                note += "not found";
            }
            Log(first[0] + " " + path + " " + note);
            Send(ns, status, res, Get(hd, "Accept-Encoding").Contains("gzip"));
        }

        static Dictionary<string, string> Parse(string s, Dictionary<string, string> d)
        {
            foreach (string pair in s.Split('&'))
            {
                if (pair.Length == 0) continue;
                int i = pair.IndexOf('=');
                d[Uri.UnescapeDataString(i < 0 ? pair : pair.Substring(0, i))] = i < 0 ? "" : Uri.UnescapeDataString(pair.Substring(i + 1));
            }
            return d;
        }

        static string Get(Dictionary<string, string> p, params string[] keys)
        {
            foreach (string k in keys)
            {
                if (p.ContainsKey(k)) return p[k];
            }
            return "";
        }

        static int Find(byte[] b, byte[] m, int from)
        {
            for (int i = from; i <= b.Length - m.Length; i++)
            {
                int j = 0;
                while (j < m.Length && b[i + j] == m[j]) j++;
                if (j == m.Length) return i;
            }
            return -1;
        }

        // Fields go into d; the file part's bytes are returned.
        static byte[] Multipart(byte[] b, string boundary, Dictionary<string, string> d)
        {
            byte[] file = null;
            byte[] m = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] sep = Encoding.ASCII.GetBytes("\r\n\r\n");
            int pos = Find(b, m, 0);
            while (pos >= 0)
            {
                int start = pos + m.Length + 2;
                int end = Find(b, m, start);
                if (end < 0) break;
                int he = Find(b, sep, start);
                string head = Encoding.UTF8.GetString(b, start, he - start);
                byte[] data = new byte[end - 2 - (he + 4)];
                Buffer.BlockCopy(b, he + 4, data, 0, data.Length);
                int ni = head.IndexOf("name=\"") + 6;
                string name = head.Substring(ni, head.IndexOf('"', ni) - ni);
                if (head.Contains("filename=")) file = data;
                else d[name] = Encoding.UTF8.GetString(data);
                pos = end;
            }
            return file;
        }

        static string Ok(JToken result)
        {
            return new JObject { ["code"] = 200, ["result"] = result }.ToString(Formatting.None);
        }

        static string Fail(int code, string msg)
        {
            note += " refused " + code + ": " + msg;
            return new JObject { ["code"] = code, ["msg"] = msg, ["result"] = msg }.ToString(Formatting.None);
        }

        static JObject Find(JArray a, Func<JObject, bool> f)
        {
            foreach (JObject o in a)
            {
                if (f(o)) return o;
            }
            return null;
        }

        static string Login(Dictionary<string, string> p)
        {
            string user = Get(p, "userName", "username", "user"), pwd = Get(p, "password", "pwd");
            note = "user=" + user;
            if (user == "" || pwd == "") return Fail(400, "用户名或密码不能为空");
            string t = Guid.NewGuid().ToString("N");
            tokens[t] = user;
            note += " token=" + t;
            return Ok(new JObject { ["token"] = t, ["userName"] = user });
        }

        static string Md5(string file)
        {
            using (FileStream fs = File.OpenRead(file))
            {
                return BitConverter.ToString(MD5.Create().ComputeHash(fs)).Replace("-", "").ToLower();
            }
        }

        static JObject Prepared(JObject ch)
        {
            return new JObject { ["fileChildId"] = ch["id"], ["start"] = ch["received"], ["status"] = (bool)ch["complete"] ? 0 : 1 };
        }

        static string New(string path, Dictionary<string, string> p, byte[] file)
        {
            switch (path)
            {
                case "/TELROBEX-BIM/project/queryDataProject":
                    note = projects.Count + " projects";
                    return Ok(projects);
                case "/BIM-SJ/modelversion/selectMoldCodeLibratyMap":
                    note = codes.Count + " codes";
                    return Ok(codes);
                case "/TELROBEX-BIM/file/insertFile":
                {
                    string name = Get(p, "fileName"), md5 = Get(p, "fileMd5").ToLower();
                    note = "fileName=" + name + " fileSize=" + Get(p, "fileSize") + " fileMd5=" + md5;
                    if (name == "" || md5 == "") return Fail(400, "文件信息不完整");
                    string id = "F" + (++seq);
                    files.Add(new JObject { ["id"] = id, ["projectId"] = Get(p, "projectId"), ["fileName"] = name, ["fileSize"] = long.Parse(Get(p, "fileSize")), ["fileMd5"] = md5 });
                    note += " -> " + id;
                    return Ok(id);
                }
                case "/BIM-ZY/file/preparedUpload":
                {
                    string id = Get(p, "fileChildId"), md5 = Get(p, "fileMd5").ToLower();
                    long size = long.Parse(Get(p, "fileSize"));
                    note = "fileMd5=" + md5 + " fileSize=" + size + " fileStep=" + Get(p, "fileStep");
                    JObject ch = Find(chunks, o => id != "" ? (string)o["id"] == id : (string)o["fileMd5"] == md5 && (long)o["fileSize"] == size);
                    if (ch == null)
                    {
                        if (id != "") return Fail(404, "分片不存在");
                        id = "C" + (++seq);
                        ch = new JObject { ["id"] = id, ["fileMd5"] = md5, ["fileSize"] = size, ["received"] = 0L, ["complete"] = false, ["path"] = Path.Combine(dir, ".parts", id) };
                        chunks.Add(ch);
                    }
                    JObject r = Prepared(ch);
                    note += " -> " + r.ToString(Formatting.None);
                    return Ok(r);
                }
                case "/BIM-ZY/file/upload":
                {
                    string id = Get(p, "fileChildId");
                    note = "fileChildId=" + id + " start=" + Get(p, "start") + " fileStep=" + Get(p, "fileStep") + " bytes=" + (file == null ? 0 : file.Length);
                    JObject ch = Find(chunks, o => (string)o["id"] == id);
                    if (ch == null || file == null) return Fail(404, "分片不存在");
                    long start = long.Parse(Get(p, "start")), received = (long)ch["received"];
                    string part = (string)ch["path"];
                    using (FileStream fs = new FileStream(part, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                        fs.Seek(start, SeekOrigin.Begin);
                        fs.Write(file, 0, file.Length);
                    }
                    if (start <= received) ch["received"] = Math.Max(received, start + file.Length);
                    if ((long)ch["received"] >= (long)ch["fileSize"])
                    {
                        string md5 = Md5(part);
                        if (md5 != (string)ch["fileMd5"])
                        {
                            ch["received"] = 0L;
                            File.Delete(part);
                            return Fail(500, "文件MD5校验失败: " + md5);
                        }
                        ch["complete"] = true;
                    }
                    JObject r = Prepared(ch);
                    note += " -> " + r.ToString(Formatting.None);
                    return Ok(r);
                }
                case "/BIM-SJ/modelversion/uploadModelZip":
                {
                    string id = Get(p, "fileId"), pid = Get(p, "projectId");
                    note = "fileId=" + id + " projectId=" + pid;
                    JObject f = Find(files, o => (string)o["id"] == id);
                    if (f == null) return Fail(404, "文件不存在");
                    if (Find(projects, o => (string)o["id"] == pid) == null) return Fail(404, "项目不存在");
                    JObject ch = Find(chunks, o => (bool)o["complete"] && (string)o["fileMd5"] == (string)f["fileMd5"] && (long)o["fileSize"] == (long)f["fileSize"]);
                    if (ch == null) return Fail(500, "文件未上传完成");
                    string to = Path.Combine(dir, pid, Path.GetFileName((string)f["fileName"]));
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.Copy((string)ch["path"], to, true);
                    links.Add(new JObject { ["fileId"] = id, ["projectId"] = pid, ["fileName"] = f["fileName"], ["fileSize"] = f["fileSize"], ["path"] = to, ["remark"] = Get(p, "remark") });
                    note += " -> " + to;
                    return Ok("上传成功");
                }
            }
            return null;
        }

        // The old API: plain JSON records, or an empty body when nothing is found.
        static string Old(string route, Dictionary<string, string> p)
        {
            string xm = Get(p, "XMBBH");
            note = "access_token=" + Get(p, "access_token") + " XMBBH=" + xm;
            switch (route)
            {
                case "project/taskHeadInfo":
                {
                    string pid = Get(p, "proId");
                    note += " proId=" + pid;
                    if (!tokens.ContainsKey(Get(p, "access_token")) || packages[pid] == null)
                    {
                        note += " -> none";
                        return "";
                    }
                    note += " -> " + ((JArray)packages[pid]).Count + " packages";
                    return packages[pid].ToString(Formatting.None);
                }
                case "scene/querySceneNode":
                case "scene/addSceneNode":
                {
                    string bm = Get(p, "JDBM"), fj = Get(p, "FJDBH");
                    note += " JDBM=" + bm + " FJDBH=" + fj;
                    JObject n = Find(scenes, o => (string)o["XMBBH"] == xm && (string)o["JDBM"] == bm && (string)o["FJDBH"] == fj);
                    if (n == null && route == "scene/addSceneNode")
                    {
                        n = new JObject { ["JDBH"] = "JD" + (++seq), ["XMBBH"] = xm, ["JDBM"] = bm, ["JDMC"] = Get(p, "JDMC"), ["FJDBH"] = fj, ["SFMX"] = Get(p, "SFMX") };
                        scenes.Add(n);
                        note += " added";
                    }
                    note += " -> " + (n == null ? "none" : (string)n["JDBH"]);
                    return n == null ? "" : n.ToString(Formatting.None);
                }
                case "model/queryModel":
                case "model/addModel":
                {
                    string bm = Get(p, "GJBM");
                    note += " GJBM=" + bm;
                    JObject m = Find(models, o => (string)o["XMBBH"] == xm && (string)o["GJBM"] == bm);
                    if (route == "model/addModel")
                    {
                        if (m == null)
                        {
                            m = new JObject { ["BH"] = "GJ" + (++seq), ["XMBBH"] = xm, ["GJBM"] = bm, ["GJSX"] = null };
                            models.Add(m);
                        }
                        m["FJDBH"] = Get(p, "FJDBH");
                        m["GJID3"] = Get(p, "GJID3");
                        m["GJUID3"] = Get(p, "GJUID3");
                        note += " GJID3=" + m["GJID3"] + " GJUID3=" + m["GJUID3"];
                    }
                    note += " -> " + (m == null ? "none" : (string)m["BH"]);
                    return m == null ? "" : m.ToString(Formatting.None);
                }
                case "model/updateModelBaseInfo":
                {
                    string bh = Get(p, "GJBH"), sx = Get(p, "GJSX");
                    note += " GJBH=" + bh + " GJSX=" + sx.Length + " chars";
                    JObject m = Find(models, o => (string)o["BH"] == bh);
                    if (m == null)
                    {
                        note += " -> none";
                        return "";
                    }
                    m["GJSX"] = sx;
                    return new JObject { ["BH"] = bh }.ToString(Formatting.None);
                }
            }
            return null;
        }
    }
}
