// The sync jobs against the BIM server stand-in, which the fixture starts on a free local port and
// the add-in's setting points at.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using IXRONO.Core;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXRONO.Tests
{
    public sealed class BimServerFixture : IDisposable
    {
        public readonly string Url, Dir = Host.TempDir();
        /// <summary>
        /// Lines are appended on the output-reader thread under lock(Log); tests count upload lines
        /// in this text, so it grows across every test in the class.
        /// </summary>
        public readonly StringBuilder Log = new StringBuilder();
        private readonly Process server;
        /// <summary>
        /// userConfig holds the add-in's previous config text, or null if the file did not exist,
        /// so Dispose can either restore it or delete the file.
        /// </summary>
        private readonly string config = Path.Combine(Host.Bin, "IXRONO.dll.config"), userConfig;

        public BimServerFixture()
        {
            // Binding to port 0 makes the OS pick a free loopback port. The listener is stopped at
            // once so the server process can bind that same number.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Url = "127.0.0.1:" + port;
            // This must run before the next line overwrites the file, or the user's settings would
            // be lost.
            userConfig = File.Exists(config) ? File.ReadAllText(config) : null;
            File.WriteAllText(config, "<configuration><appSettings>" + string.Concat(new[] { "server_ip", "server_rz_ip", "server_synch_ip" }.Select(k => "<add key=\"" + k + "\" value=\"" + Url + "\" />")) + "</appSettings></configuration>");
            // Runs BimServer.exe under mono with the chosen port, the temp Dir and the codes.json
            // found under Host.Bin/../stubs/BimServer. Stdout is redirected so the constructor can
            // tell when the server has started.
            server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" --port {1} --dir \"{2}\" --codes \"{3}\"", Path.Combine(Host.Bin, "BimServer.exe"), port, Dir, Path.Combine(Host.Bin, "..", "stubs", "BimServer", "codes.json"))) { UseShellExecute = false, RedirectStandardOutput = true });
            // The first output line of any kind sets the event. The constructor waits at most 10
            // seconds and then returns whether or not the event was set.
            System.Threading.ManualResetEvent started = new System.Threading.ManualResetEvent(false);
            server.OutputDataReceived += (s, e) =>
            {
                lock (Log)
                {
                    Log.AppendLine(e.Data);
                }
                started.Set();
            };
            server.BeginOutputReadLine();
            started.WaitOne(10000);
        }

        public JObject State()
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return JObject.Parse(client.DownloadString("http://" + Url + "/_state"));
            }
        }

        /// <summary>
        /// Kills the server first, then puts back the config as it was found: the saved text is
        /// rewritten, or the file is removed if there was none.
        /// </summary>
        public void Dispose()
        {
            server.Kill();
            if (userConfig == null)
            {
                File.Delete(config);
            }
            else
            {
                File.WriteAllText(config, userConfig);
            }
        }
    }

    /// <summary>
    /// xUnit builds one BimServerFixture for the whole class, so server state and Log accumulate
    /// across tests. That is why tests read links.Last and count log lines relative to a snapshot.
    /// </summary>
    public class SyncTests : IClassFixture<BimServerFixture>
    {
        private readonly BimServerFixture server;

        public SyncTests(BimServerFixture server)
        {
            this.server = server;
        }

        /// <summary>Answers the login form (first with the given password) and the level dialog.</summary>
        private static void Answer(Form form, string password, int project, int package = 0)
        {
            // The first login uses the caller's password, so an empty one yields the refusal
            // message. The second login then uses a fixed password, after which project and
            // package are picked by combo index.
            if (form is IXRONO.Synch.LoginForm)
            {
                Host.Control<TextBox>(form, "tbUser").Text = "zhang";
                Host.Control<TextBox>(form, "tbPassword").Text = password;
                Host.Click(form, "btnLogin");
                Host.Control<TextBox>(form, "tbPassword").Text = "secret";
                Host.Click(form, "btnLogin");
                // The project index selects the project. Index 1 leads to projectId "1002" and
                // index 0 to "1001", as the tests assert.
                Host.Control<ComboBox>(form, "cbProject").SelectedIndex = project;
                Host.Control<ComboBox>(form, "cbPackage").SelectedIndex = package;
                Host.Click(form, "btnOK");
            }
            else if (form is ExportLevel)
            {
                Host.Click(form, "btnOK");
            }
        }

        /// <summary>Clicks 更新 and, once the push has ended, runs then on the form's thread.</summary>
        private static void Update(Form form, Action then)
        {
            // The loop below assumes btnUpdate is already disabled when PerformClick returns. If
            // the button were still enabled, `then` would run at once.
            Button update = Host.Control<Button>(form, "btnUpdate");
            update.PerformClick();
            // Polling runs off the UI thread so the form's message loop keeps pumping while the
            // push runs. BeginInvoke then marshals `then` back because it touches controls.
            System.Threading.Tasks.Task.Run(() =>
            {
                while (!update.Enabled)
                {
                    System.Threading.Thread.Sleep(100);
                }
                form.BeginInvoke(then);
            });
        }

        [Fact]
        public void Login_RefusesAnEmptyPasswordThenKeepsTokenProjectAndCodeMap()
        {
            // Empty password and project index 1. The run must show the refusal, then succeed, and
            // leave the static GlobalObject holding project "1002" and code keys A001 and A002.
            string output = Host.Run(form => Answer(form, "", 1), Host.Example, "--run", "Login");
            Assert.Contains("MessageBox: 用户名或密码不能为空", output);
            Assert.Contains("Login: Succeeded", output);
            Assert.Equal("1002", GlobalObject.projectId);
            Assert.Equal(new[] { "A001", "A002" }, GlobalObject.codeMap.Keys.OrderBy(k => k));
        }

        [Fact]
        public void Synch_UploadsTheMatchedElementsToTheProjectAndSelectsTheRest()
        {
            string saved = Path.Combine(Host.TempDir(), "out.json");
            // Selects 1001, 1101 and 1103, saves the resulting selection to out.json, and uses
            // project index 0.
            string output = Host.Run(form => Answer(form, "secret", 0), "--select", "1001,1101,1103", "--save", saved, Host.Example, "--run", "Login", "Synch");
            Assert.Contains("MessageBox: 上传完成！", output);
            // links.Last is the link created by this run, because earlier tests in the class may
            // have added links to the shared server.
            JToken link = server.State()["links"].Last;
            Assert.Equal("1001", (string)link["projectId"]);
            using (ZipFile zip = new ZipFile((string)link["path"]))
            {
                string[] names = zip.Cast<ZipEntry>().Select(e => e.Name).ToArray();
                Assert.Equal(2, names.Count(n => n.EndsWith(".obj")));
                // The uploaded zip holds two OBJ files plus exactly mtMaterial.json and
                // upload.json.
                Assert.Equal(new[] { "mtMaterial.json", "upload.json" }, names.Where(n => n.EndsWith(".json")).OrderBy(n => n));
            }
            // Only 1103 remains selected afterward, so the saved selection holds just the element
            // that did not match.
            Assert.Equal(new[] { 1103 }, JObject.Parse(File.ReadAllText(saved))["selection"].Select(i => (int)i));

            // a material without colour, a code without separator, a wall whose one face can't be triangulated
            JObject model = JObject.Parse(File.ReadAllText(Host.Example));
            ((JObject)model["elements"].Single(e => (int)e["id"] == 4001)).Remove("color");
            // The code "A001" has no separator. Element 1402 below gets a face of only two points,
            // which cannot form a triangle.
            model["elements"].Single(e => (int)e["id"] == 1101)["params"].Single(p => (string)p["name"] == "IFD编码")["value"] = "A001";
            model["elements"].Last.AddAfterSelf(new JObject { ["id"] = 1402, ["class"] = "Wall", ["name"] = "墙", ["category"] = -2000011, ["type"] = 2001,
                ["geometry"] = JArray.Parse("[{\"faces\":[{\"pts\":[[0,0,0],[1,0,0]]}],\"material\":4001}]"), ["params"] = JArray.Parse("[{\"name\":\"IFD编码\",\"group\":\"PG_GENERAL\",\"value\":\"A001-03\"}]") });
            string file = Path.Combine(Host.TempDir(), "odd.json");
            File.WriteAllText(file, model.ToString());
            output = Host.Run(form => Answer(form, "secret", 0), "--select", "1001,1101,1402", "--save", saved, file, "--run", "Login", "Synch");
            Assert.Contains("MessageBox: 上传完成！", output);
            // With the odd model the upload still completes, and 1101 is the element left
            // selected.
            Assert.Equal(new[] { 1101 }, JObject.Parse(File.ReadAllText(saved))["selection"].Select(i => (int)i));
        }
    
        [Fact]
        public void Synch_SendsALargeZipInChunksAndReportsWhenNothingMatches()
        {
            // one element of 12000 random triangles: its OBJ zips to more than 1 MiB
            JObject model = JObject.Parse(File.ReadAllText(Host.Example));
            // A fixed seed keeps the 12000 triangles, and so the zip size, the same on every run.
            Random random = new Random(1);
            JArray faces = new JArray(Enumerable.Range(0, 12000).Select(i => new JObject { ["pts"] = new JArray(Enumerable.Range(0, 3).Select(j => new JArray(random.NextDouble() * 100, random.NextDouble() * 100, random.NextDouble() * 100))) }));
            model["elements"].Last.AddAfterSelf(new JObject
            {
                ["id"] = 1401, ["class"] = "FamilyInstance", ["name"] = "大板", ["category"] = -2000080, ["type"] = 2101, ["level"] = 311,
                ["geometry"] = new JArray(new JObject { ["faces"] = faces, ["material"] = 4002 }),
                ["params"] = JArray.Parse("[{\"name\":\"IFD编码\",\"group\":\"PG_GENERAL\",\"value\":\"A001-09\"}]")
            });
            string file = Path.Combine(Host.TempDir(), "large.json");
            File.WriteAllText(file, model.ToString());
            // Upload requests logged by earlier runs against the shared server are counted first,
            // so only this run's chunks are measured.
            int before = server.Log.ToString().Split('\n').Count(l => l.Contains("/BIM-ZY/file/upload"));
            string output = Host.Run(form => Answer(form, "secret", 0), "--select", "1401", file, "--run", "Login", "Synch");
            Assert.Contains("MessageBox: 上传完成！", output);
            JToken link = server.State()["links"].Last;
            Assert.True((long)link["fileSize"] > 1048576, output);
            // The expected chunk count is floor(size / 1 MiB) + 1. For example, a 2.5 MiB zip
            // gives 2 + 1 = 3 upload requests.
            Assert.Equal((int)((long)link["fileSize"] / 1048576) + 1, server.Log.ToString().Split('\n').Count(l => l.Contains("/BIM-ZY/file/upload")) - before);

            // Selecting only 1103 gives nothing to upload, so the no-match message is expected.
            output = Host.Run(form => Answer(form, "secret", 0), "--select", "1103", Host.Example, "--run", "Login", "Synch");
            Assert.Contains("MessageBox: 暂无可匹配上传构件", output);
        }
    
        [Fact]
        public void SynchTree_PushesTheCodeTreeAndExportsTheCodesWithF12()
        {
            string dir = Host.TempDir();
            // One handler serves every form. SynchForm pushes and then exports, the folder dialog
            // is pointed at dir, and anything else gets login answers with project 1 and package
            // 1.
            string output = Host.Run(form =>
            {
                if (form is IXRONO.Synch.SynchForm)
                {
                    Update(form, () =>
                    {
                        Control tree = form.Controls.Find("treeListView1", true).Single();
                        // OnKeyUp is protected on Control, so reflection invokes it to simulate
                        // F12 being released on the tree.
                        typeof(Control).GetMethod("OnKeyUp", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(tree, new object[] { new KeyEventArgs(Keys.F12) });
                        form.Close();
                    });
                }
                else if (Host.Dialog(form) is FolderBrowserDialog folder)
                {
                    // The dialog's private okButton is clicked to accept dir without user input.
                    folder.SelectedPath = dir;
                    ((Button)Host.Field(folder, "okButton")).PerformClick();
                }
                else
                {
                    Answer(form, "secret", 1, 1);
                }
            }, Host.Example, "--run", "Login", "SynchTree");
            // The confirmation counts the 5 elements to be pushed.
            Assert.Contains("MessageBox: 确定执行更新操作，构件个数【5】", output);
            Assert.Contains("MessageBox: 导出完成", output);

            JObject state = server.State();
            JToken[] scenes = state["scenes"].ToArray();
            Assert.Equal(17, scenes.Length);
            Func<string, JToken> node = code => scenes.Single(n => (string)n["JDBM"] == code);
            // The parent of node 01_02_03_04_D-1 carries JDBM "04", the code's last underscore
            // segment before the name.
            Assert.Equal("04", (string)scenes.Single(n => (string)n["JDBH"] == (string)node("01_02_03_04_D-1")["FJDBH"])["JDBM"]);
            // Every scene node is either a root (FJDBH "0") or has a parent present in the list,
            // so the pushed tree has no dangling links.
            Assert.All(scenes, n => Assert.True((string)n["FJDBH"] == "0" || scenes.Any(p => (string)p["JDBH"] == (string)n["FJDBH"])));
            JToken desk = state["models"].Single(m => (string)m["GJID3"] == "1101");
            Assert.Equal("01_02_03_04_D-1", (string)desk["GJBM"]);
            Assert.Contains("D-1", (string)desk["GJSX"]);
            Assert.Contains("办公桌&椅", (string)desk["GJSX"]);
            // Exactly five models have a real element id and non-empty attributes, matching the
            // five elements in the confirmation.
            Assert.Equal(5, state["models"].Count(m => (string)m["GJID3"] != "0" && !string.IsNullOrEmpty((string)m["GJSX"])));
            // Every scene and model record carries the same XMBBH, taken from the project and
            // package chosen at login.
            Assert.All(scenes.Concat(state["models"]), n => Assert.Equal("B1002-2", (string)n["XMBBH"]));

            string csv = Directory.GetFiles(dir, "ixrono_code_*.csv").Single();
            // The CSV has one "id,code" line per coded element; sorting makes the comparison
            // independent of export order.
            Assert.Equal(new[] { "1001,02_01_01_01_W-1", "1101,01_02_03_04_D-1", "1102,01_02_03_04_D-2", "1103,01_02_03_04_标志", "1201,03_01_02_01_R-1" }, File.ReadAllLines(csv).OrderBy(l => l));

            // an element without a type, two parameters of one name, a value with a quote
            JObject model = JObject.Parse(File.ReadAllText(Host.Example));
            model["elements"].Last.AddAfterSelf(new JObject { ["id"] = 1501, ["class"] = "Room", ["name"] = "房间 1" });
            ((JArray)model["elements"].Single(e => (int)e["id"] == 1101)["params"]).Merge(JArray.Parse("[{\"name\":\"说明\",\"group\":\"PG_DATA\",\"value\":\"B\"},{\"name\":\"说明\",\"group\":\"PG_IDENTITY_DATA\",\"value\":\"C\"},{\"name\":\"备注\",\"group\":\"PG_DATA\",\"value\":\"12\\\" 宽\"}]"));
            string file = Path.Combine(Host.TempDir(), "odd.json");
            File.WriteAllText(file, model.ToString());
            // This run only clicks update and closes the form; it answers no login form.
            Host.Run(form => Update(form, form.Close), "--select", "1101,1501", file, "--run", "SynchTree");
            desk = server.State()["models"].Single(m => (string)m["GJID3"] == "1101");
            // GJSX is a JSON object body without braces. Wrapping it in braces parses it, proving
            // the embedded quote in 备注 survives escaping.
            Assert.Equal("12\" 宽", (string)JObject.Parse("{" + (string)desk["GJSX"] + "}")["基础信息"]["备注"]);

            // With an empty selection, any form that appears fails the test, and only the console
            // message is expected.
            output = Host.Run(form => Assert.Fail("no form without a selection: " + form.Text), "--select", "", Host.Example, "--run", "SynchTree");
            Assert.Contains("数据同步: 请至少选择一个元素！", output);
        }
    }
}
