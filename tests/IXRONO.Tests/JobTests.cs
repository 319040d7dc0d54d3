// One test a job, each started through the host example and the add-in's manifest, plus the rules
// the jobs rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXRONO.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Maps each element id to the value of its 唯一标识 parameter, skipping elements without it;
        /// ToDictionary throws if two elements share an id.
        /// </summary>
        private static Dictionary<int, string> UniqueIds(string model)
        {
            return JObject.Parse(File.ReadAllText(model))["elements"]
                .Where(e => e["params"] != null && e["params"].Any(p => (string)p["name"] == "唯一标识"))
                .ToDictionary(e => (int)e["id"], e => (string)e["params"].First(p => (string)p["name"] == "唯一标识")["value"]);
        }

        [Fact]
        public void CreateID_FillsEmptyIdsKeepsFilledOnesAndBindsTheSharedParameter()
        {
            // The second file is saved from a run on the first, so ids can be compared across two
            // runs.
            string dir = Host.TempDir(), first = Path.Combine(dir, "1.json"), second = Path.Combine(dir, "2.json");
            // No form answer is given, so this run must open no form but message boxes.
            string output = Host.Run(null, Host.Example, "--save", first, "--run", "CreateID");
            Assert.Contains("CreateID: Succeeded", output);
            Dictionary<int, string> ids = UniqueIds(first);
            // the walls and the railing lacked the parameter: it is bound to their categories
            Assert.Subset(new HashSet<int>(ids.Keys), new HashSet<int> { 1001, 1002, 1101, 1102, 1103, 1201 });
            Assert.All(ids.Values, v => Assert.Matches("^[0-9a-f]{32}$", v));
            // Distinct values as many as keys means no two elements got the same id.
            Assert.Equal(ids.Count, ids.Values.Distinct().Count());
            // 1101's expected value is fixed, so a job that overwrote filled ids would fail here.
            Assert.Equal("9c1d2e3f4a5b46c7d8e9f0a1b2c3d4e5", ids[1101]);

            // Rerunning on the saved output must leave every id as it was, none regenerated.
            Host.Run(null, first, "--save", second, "--run", "CreateID");
            Assert.Equal(ids, UniqueIds(second));
        }

        [Fact]
        public void Check_WritesTheSelectedInstanceTrianglesMovedByItsTransform()
        {
            // The test creates the fixed folder whose uv.obj it reads after the job.
            Directory.CreateDirectory("F:/UV测试");
            string output = Host.Run(null, "--select", "1001,1101", Host.Example, "--run", "Check");
            Assert.Contains("验证: ", output);
            string[] lines = File.ReadAllLines("F:/UV测试/uv.obj");
            double[][] v = lines.Where(l => l.StartsWith("v ")).Select(l => l.Split(' ').Skip(1).Select(double.Parse).ToArray()).ToArray();
            // A box gives 12 triangles, and 36 positions and 36 texture coordinates mean three of
            // each per triangle, none shared.
            Assert.Equal(12, lines.Count(l => l.StartsWith("f ")));
            Assert.Equal(36, v.Length);
            Assert.Equal(36, lines.Count(l => l.StartsWith("vt ")));
            // the last selected element's box 4 x 2 x 2.5 ft, turned 90 degrees and moved to (10, 5): x 8..10, y 5..9; written as (x, z, -y) in metres
            Assert.Equal(8 * 0.3048, v.Min(p => p[0]), 6);
            Assert.Equal(10 * 0.3048, v.Max(p => p[0]), 6);
            Assert.Equal(2.5 * 0.3048, v.Max(p => p[1]), 6);
            // Negating y turns y 5..9 into -9..-5, so the lowest third coordinate comes from the
            // highest y: -9 ft × 0.3048 = -2.7432 m.
            Assert.Equal(-9 * 0.3048, v.Min(p => p[2]), 6);
            Assert.Equal(-5 * 0.3048, v.Max(p => p[2]), 6);
        }
    
        [Fact]
        public void Export_WritesThePackageAtTheChosenPathAndNothingWhenCancelled()
        {
            string dir = Host.TempDir(), package = Path.Combine(dir, "out.telrobexRVT");
            string output = Host.Run(Save(package), Host.Example, "--run", "Export");
            Assert.Contains("MessageBox: 导出完成！", output);
            // Only the package is left in the folder; the failed run below shows that the loose
            // json is written beside it, so a good run removes it after zipping.
            Assert.Equal(new[] { package }, Directory.GetFiles(dir));
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(package))
            {
                // The entries are named after the package's base name, here out.
                Assert.Equal(new[] { "out.fbx", "out.json" }, zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Select(e => e.Name).OrderBy(n => n));
                JObject data = JObject.Parse(new StreamReader(zip.GetInputStream(zip.GetEntry("out.json"))).ReadToEnd());
                Assert.Equal("标高 1", (string)data["levels"].Single()["name"]);
                Assert.Contains(data["familyInstances"], i => (int)i["id"] == 1101 && i["memberInfo"].Any());
                // Reading the fbx as text finds the element id 1101 in it.
                Assert.Contains("1101", new StreamReader(zip.GetInputStream(zip.GetEntry("out.fbx"))).ReadToEnd());
            }

            // Closing the save dialog counts as cancelling: a message box asks for a path and no
            // second file appears.
            output = Host.Run(form => form.Close(), Host.Example, "--run", "Export");
            Assert.Contains("MessageBox: 请选择正确路径！", output);
            Assert.Single(Directory.GetFiles(dir));

            // a visible stair goes out once
            JObject model = JObject.Parse(File.ReadAllText(Host.Example));
            // The stair gets a model category and level 311 so it counts as visible; the package
            // named stairs holds stairs.json.
            model["categories"].Last.AddAfterSelf(new JObject { ["id"] = -2000120, ["name"] = "楼梯", ["type"] = "Model" });
            model["elements"].Last.AddAfterSelf(new JObject { ["id"] = 1401, ["class"] = "Stairs", ["name"] = "整体浇筑楼梯", ["category"] = -2000120, ["level"] = 311 });
            string stairs = Path.Combine(dir, "stairs.json");
            File.WriteAllText(stairs, model.ToString());
            package = Path.Combine(dir, "stairs.telrobexRVT");
            Host.Run(Save(package), stairs, "--run", "Export");
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(package))
            {
                JObject data = JObject.Parse(new StreamReader(zip.GetInputStream(zip.GetEntry("stairs.json"))).ReadToEnd());
                // Single with a predicate fails on zero matches as well as on two.
                Assert.Single(data["familyInstances"], i => (int)i["id"] == 1401);
            }

            // a package that can't be written: no completion, the temporary files stay
            package = Path.Combine(dir, "locked.telrobexRVT");
            // FileShare.None keeps the package file locked for the whole run, so the job cannot
            // write it.
            using (new FileStream(package, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                output = Host.Run(Save(package), Host.Example, "--run", "Export");
            }
            Assert.DoesNotContain("导出完成！", output);
            // The json named after the package stays beside it when packaging fails.
            Assert.True(File.Exists(Path.Combine(dir, "locked.json")), output);
        }

        /// <summary>
        /// Types the path into the save dialog's file name box and presses its save button, both
        /// reached through the dialog's private fields.
        /// </summary>
        private static Action<System.Windows.Forms.Form> Save(string package)
        {
            return form =>
            {
                ((System.Windows.Forms.ComboBox)Host.Field(Host.Dialog(form), "fileNameComboBox")).Text = package;
                ((System.Windows.Forms.Button)Host.Field(Host.Dialog(form), "openSaveButton")).PerformClick();
            };
        }
    
        /// <summary>
        /// Extra arguments go before the example model, so a model given here is opened first; the
        /// result is read back from example.telrobexModel in the chosen folder.
        /// </summary>
        private static JObject NewExport(bool split, params string[] args)
        {
            string dir = Host.TempDir();
            string output = Host.Run(form =>
            {
                // Only the ExportLevel form is filled in; any other form is left open.
                if (form is IXRONO.Core.ExportLevel)
                {
                    Host.Control<System.Windows.Forms.TextBox>(form, "tbPath").Text = dir;
                    Host.Control<System.Windows.Forms.CheckBox>(form, "chkSplit").Checked = split;
                    Host.Click(form, "btnOK");
                }
            }, args.Concat(new[] { Host.Example, "--run", "NewExport" }).ToArray());
            Assert.Contains("导出: 导出完成！", output);
            return JObject.Parse(File.ReadAllText(Path.Combine(dir, "example.telrobexModel")));
        }

        [Fact]
        public void NewExport_WritesTheTreeAndCentredTrianglesOfEachVisibleModel()
        {
            JObject model = NewExport(false);
            Dictionary<string, string> tree = model["tree"].ToDictionary(n => (string)n["id"], n => (string)n["name"]);
            JToken desk = model["geometries"].Single(g => ((string)g["name"]).Contains("[1101]"));
            // The desk geometry's parent node is its type, and that node's parent is the family
            // 书桌.
            Assert.Equal("800 x 1200mm", tree[(string)desk["pId"]]);
            Assert.Equal("书桌", tree[(string)model["tree"].Single(n => (string)n["id"] == (string)desk["pId"])["pId"]]);
            // the hidden wall 1002 stays out; the grouped 1102 and 1103 go out as their group
            Assert.Equal(new[] { "1001", "1101", "1201", "1301" }, model["geometries"].Select(g => Regex.Match((string)g["name"], @"\[(\d+)\]").Groups[1].Value).OrderBy(n => n));
            foreach (JToken g in model["geometries"])
            {
                // Facets are triangles with unshared vertices, so vertices and indices both count
                // three per facet.
                Assert.Equal(3 * (int)g["facetCount"], (int)g["vertexCount"]);
                Assert.Equal(3 * (int)g["facetCount"], g["indices"].Count());
                double[] v = g["vertices"].Select(x => (double)x).ToArray();
                for (int axis = 0; axis < 3; axis++)
                {
                    // Vertices are flat x, y, z triples and i % 3 picks one axis; min + max = 0
                    // means each geometry is centred, for example x from -2 to 2.
                    IEnumerable<double> c = v.Where((x, i) => i % 3 == axis);
                    Assert.Equal(0, c.Min() + c.Max(), 4);
                }
            }
            // The desk's box gives 12 triangles.
            Assert.Equal(12, (int)desk["facetCount"]);
            // the group holds 1102's box, 1103's faces and 1103's mesh
            Assert.Equal(12 + 6 + 2, (int)model["geometries"].Single(g => ((string)g["name"]).Contains("[1301]"))["facetCount"]);
            // Colours are RGBA from 0 to 255, and alpha 255 is opaque.
            Assert.Equal(new[] { 150, 100, 50, 255 }, desk["color"].Select(x => (int)x));
            // the view filter's colour (transparency 30) wins over the wall's material colour
            Assert.Equal(new[] { 255, 0, 0, 178 }, model["geometries"].Single(g => ((string)g["name"]).Contains("[1001]"))["color"].Select(x => (int)x));
            // 混凝土 has no appearance asset: its own colour, not the one read for the material before it
            Assert.All(model["geometries"].Single(g => ((string)g["name"]).Contains("[1201]"))["pUvColor"].Take(3), c => Assert.Equal(128 / 255.0, (double)c, 4));

            // a copy (opened first, as the active model) with an element whose only face fails to
            // triangulate, then one whose first face has no material and whose second fails below detail 0.4
            JObject copy = JObject.Parse(File.ReadAllText(Host.Example));
            // Both new elements name family and type through element 2101, shown as 书桌.
            string names = "'params': [ { 'name': '族', 'storage': 'ElementId', 'value': 2101, 'display': '书桌' }, { 'name': '类型', 'storage': 'ElementId', 'value': 2101 } ]";
            copy["elements"].Last.AddAfterSelf(new[] {
                JObject.Parse("{ 'id': 1401, 'class': 'DirectShape', 'category': -2000151, " + names + ", 'geometry': [ { 'faces': [ { 'pts': [ [ 0, 0, 0 ], [ 1, 0, 0 ] ] } ] } ] }"),
                JObject.Parse("{ 'id': 1402, 'class': 'DirectShape', 'category': -2000151, " + names + ", 'geometry': [ { 'faces': [ { 'pts': [ [ 0, 0, 0 ], [ 1, 0, 0 ], [ 0, 1, 0 ] ] }, " +
                    "{ 'pts': [ [ 0, 0, 1 ], [ 1, 0, 1 ], [ 0, 1, 1 ] ], 'material': 4002, 'minDetail': 0.4 } ] } ] }") });
            string file = Path.Combine(Host.TempDir(), "faces.json");
            File.WriteAllText(file, copy.ToString());
            model = NewExport(false, file);
            // An element whose every face fails gets no geometry entry at all.
            Assert.DoesNotContain(model["geometries"], g => ((string)g["name"]).Contains("[1401]"));
            JToken two = model["geometries"].Single(g => ((string)g["name"]).Contains("[1402]"));
            Assert.Equal(2, (int)two["facetCount"]);
            // The first face has no material, so the texture comes from the second face's material
            // 4002.
            Assert.Equal(",Finishes.Wood.Beech.jpg", (string)two["uvTexture"]);
        }

        [Fact]
        public void NewExport_SplitsGroupsWhenAskedAndReportsAnEmptySelection()
        {
            // With splitting on, the grouped 1102 goes out on its own and the group 1301 does not.
            JObject model = NewExport(true);
            Assert.Contains(model["geometries"], g => ((string)g["name"]).Contains("[1102]"));
            Assert.DoesNotContain(model["geometries"], g => ((string)g["name"]).Contains("[1301]"));

            string output = Host.Run(form =>
            {
                if (form is IXRONO.Core.ExportLevel)
                {
                    Host.Control<System.Windows.Forms.TextBox>(form, "tbPath").Text = Host.TempDir();
                    Host.Control<System.Windows.Forms.CheckBox>(form, "chkSelect").Checked = true;
                    Host.Click(form, "btnOK");
                }
            }, "--select", "", Host.Example, "--run", "NewExport");
            // isExportSelect is static and outlives the run, so it is reset before the assertion
            // can throw and before later runs in this process see it.
            IXRONO.Core.GlobalObject.isExportSelect = false;
            Assert.Contains("导出: 无选中构件！", output);
        }
    }
}
