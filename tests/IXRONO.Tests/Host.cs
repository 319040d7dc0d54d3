// Runs the host example in this process, the way Revit starts the add-in, and answers the dialogs
// the commands open: each form is handed once to the test's answer; message boxes are closed and
// their text is kept with the standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXRONO.Tests
{
    public static class Host
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The example model is read from stubs/Revit/example.json, one folder above the test
        /// output directory.
        /// </summary>
        public static readonly string Example = Path.Combine(Bin, "..", "stubs", "Revit", "example.json");

        // Revit runs every command on its one UI thread; so do the tests, across runs.
        private static readonly System.Collections.Concurrent.BlockingCollection<Action> uiQueue = StartUiThread();

        /// <summary>
        /// Windows Forms dialogs need a single-threaded apartment, so the thread is STA; it is a
        /// background thread so it never keeps the test process alive, and it runs queued actions
        /// one at a time in order.
        /// </summary>
        private static System.Collections.Concurrent.BlockingCollection<Action> StartUiThread()
        {
            var queue = new System.Collections.Concurrent.BlockingCollection<Action>();
            var thread = new System.Threading.Thread(() =>
            {
                foreach (Action action in queue.GetConsumingEnumerable())
                {
                    action();
                }
            }) { IsBackground = true };
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            return queue;
        }

        public static string Run(Action<Form> answer, params string[] args)
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // The synchronized writer lets the UI thread write while this thread reads it for the
            // timeout message.
            Console.SetOut(TextWriter.Synchronized(output));
            HashSet<Form> seen = new HashSet<Form>();
            TaskCompletionSource<int> done = new TaskCompletionSource<int>();
            // The completion source carries Main's return code from the UI thread back to this
            // waiting thread.
            uiQueue.Add(() => done.SetResult(Revit.Program.Main(args)));
            Task<int> run = done.Task;
            DateTime deadline = DateTime.Now.AddSeconds(120);
            try
            {
                // A modal dialog keeps Main from returning until it is answered, so the loop
                // answers dialogs every 200 ms until Main ends or 120 seconds pass; Console.Out is
                // restored even when the timeout assertion throws.
                while (!run.Wait(200))
                {
                    Assert.True(DateTime.Now < deadline, "timed out: " + output);
                    Form[] forms;
                    try
                    {
                        // The UI thread changes OpenForms while it is enumerated here, which can
                        // throw; the scan is then retried on the next tick.
                        forms = Application.OpenForms.Cast<Form>().ToArray();
                    }
                    catch (InvalidOperationException)
                    {
                        continue;
                    }
                    // seen.Add returns false for a form already handed over, so each form is
                    // answered once though it stays open across ticks; BeginInvoke needs the
                    // handle to exist.
                    foreach (Form form in forms.Where(f => f.IsHandleCreated && f.Visible && seen.Add(f)))
                    {
                        // The answer runs on the UI thread that owns the form, posted without
                        // waiting so polling goes on during the modal loop.
                        form.BeginInvoke(new Action(() =>
                        {
                            // Message boxes are recognised by type name and read through private
                            // fields, as their form class is not public.
                            if (form.GetType().Name == "MessageBoxForm")
                            {
                                // answered as a user confirming: the first button (OK or Yes)
                                Console.WriteLine("MessageBox: " + Field(form, "msgbox_text"));
                                ((Button[])Field(form, "buttons"))[0].PerformClick();
                            }
                            else
                            {
                                answer(form);
                            }
                        }));
                    }
                }
            }
            finally
            {
                Console.SetOut(console);
            }
            // Tests search this text, which is the captured output followed by "rc=" and Main's
            // return code.
            return output + "rc=" + run.Result;
        }

        /// <summary>
        /// GetField with NonPublic does not find private fields declared on base classes, hence the
        /// walk up the type chain; a name no type declares ends past object with a
        /// NullReferenceException.
        /// </summary>
        public static object Field(object o, string name)
        {
            for (Type t = o.GetType(); ; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                {
                    return field.GetValue(o);
                }
            }
        }

        /// <summary>The common dialog (file or folder) a form belongs to, or null.</summary>
        public static CommonDialog Dialog(Form form)
        {
            return form.GetType().Name == "DialogForm" ? (CommonDialog)Field(form, "owner") : null;
        }

        public static T Control<T>(Form form, string name) where T : Control
        {
            // Find with true searches nested controls as well, and Single throws when the name is
            // missing or repeated.
            return (T)form.Controls.Find(name, true).Single();
        }

        public static void Click(Form form, string name)
        {
            Control<Button>(form, name).PerformClick();
        }

        public static string TempDir()
        {
            // The "N" format gives 32 hex digits without dashes, so each call gets a fresh folder;
            // it is never deleted.
            string dir = Path.Combine(Path.GetTempPath(), "ixrono-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
