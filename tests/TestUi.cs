using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EvleTra.ActiveDirectoryJanitor;
using Microsoft.Win32;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ActiveDirectoryJanitor.Tests
{
    /// <summary>
    /// Drives the program as a user does: starts FormMain, clicks its controls through their own
    /// click paths and answers the message boxes it raises, recording their texts.
    /// </summary>
    internal static class TestUi
    {
        public static readonly List<string> Messages = new List<string>();
        private static readonly Queue<DialogResult> answers = new Queue<DialogResult>();
        private static readonly Dictionary<Type, Delegate> dialogs = new Dictionary<Type, Delegate>();
        private static System.Windows.Forms.Timer timer;
        private static FormMain main;

        static TestUi()
        {
            string home = Path.Combine(Path.GetTempPath(), "adj-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            Program.TraceFile = Path.Combine(home, "trace.log");
        }

        /// <summary>Starts FormMain as Program.Main does; clean drops the stored settings first.</summary>
        public static FormMain StartMain(bool clean = true)
        {
            if (main != null)
                main.Dispose();
            if (clean)
            {
                Registry.CurrentUser.DeleteSubKeyTree("Software\\SpecopsSoft", false);
                Registry.CurrentUser.DeleteSubKeyTree("Software\\CaltafenSoft", false);
            }
            Program.CurrentScanOperation = null;
            // Each start reads the sample directory and loads the trusted domains again, as a new process does.
            Type forest = typeof(System.DirectoryServices.DirectoryEntry).Assembly.GetType("System.DirectoryServices.Forest");
            ((IList)forest.GetField("Roots").GetValue(null)).Clear();
            forest.TypeInitializer.Invoke(null, null);
            DomainManager.Domains.RemoveRange(1, DomainManager.Domains.Count - 1);
            Messages.Clear();
            answers.Clear();
            dialogs.Clear();
            if (timer != null)
                timer.Dispose();
            timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += AnswerDialogs;
            timer.Start();
            main = new FormMain();
            main.Show();
            Pump();
            return main;
        }

        /// <summary>The next message boxes get these answers; without one the first button is pressed.</summary>
        public static void Answer(params DialogResult[] results)
        {
            foreach (DialogResult r in results)
                answers.Enqueue(r);
        }

        /// <summary>Runs act on the next dialog of type T that opens; act must close it. Other modal windows are cancelled.</summary>
        public static void OnDialog<T>(Action<T> act) where T : Form
        {
            dialogs[typeof(T)] = act;
        }

        private static void AnswerDialogs(object sender, EventArgs e)
        {
            foreach (Form form in new ArrayList(Application.OpenForms))
            {
                if (!form.Visible || form.IsDisposed)
                    continue;
                Delegate act;
                if (dialogs.TryGetValue(form.GetType(), out act))
                {
                    dialogs.Remove(form.GetType());
                    act.DynamicInvoke(form);
                }
                else if (form.GetType().Name == "MessageBoxForm")
                {
                    Messages.Add(Field<string>(form, "msgbox_text"));
                    if (answers.Count > 0)
                        form.DialogResult = answers.Dequeue();
                    else
                        Field<Button[]>(form, "buttons").First(b => b != null).PerformClick();
                }
                else if (form.Modal)
                {
                    // Any other modal window would stop the test: it is cancelled and its title noted.
                    Messages.Add(form.Text);
                    form.DialogResult = DialogResult.Cancel;
                }
            }
        }

        /// <summary>Clicks the menu item of that name in the left menu.</summary>
        public static void Menu(string itemName)
        {
            Click(Find<Control>(main, itemName));
        }

        /// <summary>On the pick panel, adds the objects whose names start with prefix by name.</summary>
        public static Panel2Pick Pick(string prefix)
        {
            Panel2Pick pick = Field<Panel2Pick>(main, "_pnlPick");
            if (!Find<Panel>(pick, "pnlName").Visible)
                Click(Find<Control>(pick, "lnkName"));
            Find<TextBox>(pick, "txtName").Text = prefix;
            Click(Find<Button>(pick, "btnAddName"));
            return pick;
        }

        /// <summary>
        /// From the menu item (Scan computers or Scan users), adds the objects whose names start
        /// with prefix by name and starts scanning; returns the scan panel once the summary that
        /// ends the scan is shown to onSummary (which may read it) and closed.
        /// </summary>
        public static Panel3Scan Scan(string menuItem, string prefix, Action<ScanSummaryDialog> onSummary = null)
        {
            Menu(menuItem);
            Panel2Pick pick = Pick(prefix);
            bool done = false;
            OnDialog<ScanSummaryDialog>(dlg =>
            {
                if (onSummary != null)
                    onSummary(dlg);
                dlg.Close();
                done = true;
            });
            Click(Find<Control>(pick, "lnkStart"));
            WaitUntil(() => done);
            return Field<Panel3Scan>(main, "_pnlScan");
        }

        /// <summary>Clicks a control through its own click path (a disabled link ignores it).</summary>
        public static void Click(Control control)
        {
            Button button = control as Button;
            if (button != null)
                button.PerformClick();
            else
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
            Pump();
        }

        /// <summary>The control of that Name (or Text) below root; without a name, the first of type T.</summary>
        public static T Find<T>(Control root, string name = null) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c is T && (name == null || c.Name == name || (c.Name == "" && c.Text == name)))
                    return (T)c;
                T found = Find<T>(c, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>A private field of obj, looked up along its base classes.</summary>
        public static T Field<T>(object obj, string name)
        {
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null)
                    return (T)f.GetValue(obj);
            }
            throw new MissingFieldException(obj.GetType().Name, name);
        }

        public static void Pump(int ms = 100)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            } while (DateTime.Now < end);
        }

        public static void WaitUntil(Func<bool> condition, int timeoutMs = 30000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("The program did not get there in time.");
                Pump(50);
            }
        }
    }
}
