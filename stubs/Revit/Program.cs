// Host example, a stand-in for Revit itself: opens model files, runs the add-in's commands named in the
// manifests (*.addin) beside it, and saves the active model. Nothing more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Revit
{
    /// <summary>
    /// Takes model paths, then --run and every command Text after it; --select and --save each take
    /// the next argument. Opens each model, making the first one active, and sets the selection.
    /// Finds each command by its Text in the *.addin manifests next to the program, then runs it
    /// and prints its result. Saves the active model at the end. Returns 2 on bad usage or an
    /// unknown Text, and 1 if any command failed.
    /// </summary>
    public static class Program
    {
        // Like Revit, every command runs on the one UI thread.
        [STAThread]
        public static int Main(string[] args)
        {
            List<string> models = new List<string>(), run = new List<string>();
            string save = null, select = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--select") select = args[++i];
                else if (args[i] == "--save") save = args[++i];
                else if (args[i] == "--run")
                {
                    run.AddRange(args.Skip(i + 1));
                    break;
                }
                else models.Add(args[i]);
            }
            if (models.Count == 0 || run.Count == 0)
            {
                Console.Error.WriteLine("usage: Revit.exe [--select id,id] [--save out.json] model.json [more.json ...] --run Text [Text ...]");
                return 2;
            }
            Application app = new Application();
            Document active = null;
            foreach (string m in models)
            {
                Document doc = app.OpenDocumentFile(Path.GetFullPath(m));
                active = active ?? doc;
            }
            UIApplication uiapp = new UIApplication(app);
            if (select != null)
            {
                uiapp.ActiveUIDocument.Selection.SetElementIds(select.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => new ElementId(int.Parse(s))).ToList());
            }
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            var addins = Directory.GetFiles(dir, "*.addin").SelectMany(f => XDocument.Load(f).Root.Elements("AddIn")).ToList();
            int rc = 0;
            foreach (string text in run)
            {
                XElement addin = addins.FirstOrDefault(a => (string)a.Element("Text") == text);
                if (addin == null)
                {
                    Console.Error.WriteLine("No command with Text " + text + " in " + dir);
                    return 2;
                }
                Assembly asm = Assembly.LoadFrom(Path.Combine(dir, (string)addin.Element("Assembly")));
                IExternalCommand cmd = (IExternalCommand)Activator.CreateInstance(asm.GetType((string)addin.Element("FullClassName"), true));
                Result result = Result.Failed;
                string message = "";
                try
                {
                    result = cmd.Execute(new ExternalCommandData(uiapp), ref message, new ElementSet());
                }
                catch (Exception ex)
                {
                    message = ex.ToString();
                }
                Console.WriteLine(text + ": " + result + (string.IsNullOrEmpty(message) ? "" : " " + message));
                if (result == Result.Failed)
                {
                    rc = 1;
                }
            }
            if (save != null)
            {
                active.SaveAs(Path.GetFullPath(save));
            }
            return rc;
        }
    }
}
