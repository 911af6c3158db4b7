/*
 * Starts the whole program for one test and tears it down. A Rig makes a fresh folder and settings
 * whose control port is ttyA. It starts socat to join ttyA and ttyB, runs the Mount program on
 * ttyB, then runs main on its own STA thread and waits until a star is read. Tests reach the form
 * through UI, Call and Field, which run on that thread, read Mount's logged commands through
 * Commands, and poll with Until. Dialogs answers the modal boxes an action opens. Test parallelism
 * is turned off because each Rig changes the process's current directory and environment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StarTrek.Tests
{
    /// <summary>
    /// The program as a user starts it: a pty pair (socat), the controller stand-in on its far end, and the
    /// main window on its own UI thread with the control port set to the near end, in a fresh folder.
    /// </summary>
    sealed class Rig : IDisposable
    {
        public static readonly string Top = FindTop();
        public readonly string Dir;
        public readonly Setting S;
        public main Form;
        Process socat, mount;
        /// <summary>
        /// mountLog is filled from the process output event thread and read by Commands, so both
        /// lock it.
        /// </summary>
        readonly List<string> mountLog = new List<string>();
        Thread ui;

        public Rig(Action<settings> configure = null, string dir = null, bool controller = true)
        {
            // Passing dir reuses an earlier Rig's folder, so files left there, such as the dark
            // image, are read at this start.
            Dir = dir ?? Path.Combine(Path.GetTempPath(), "startrek-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            // The current directory and STARTREK_SKY belong to the whole process, so only one Rig
            // can be live at a time.
            Environment.CurrentDirectory = Dir;
            Environment.SetEnvironmentVariable("STARTREK_SKY", Path.Combine(Dir, "sky"));
            S = new Setting(Path.Combine(Dir, main.settingfile));
            S.current.ComPort = Path.Combine(Dir, "ttyA");
            // configure edits the settings before the controller and window start, so main is
            // built with them.
            if (configure != null) configure(S.current);
            if (controller) StartController();
            var created = new ManualResetEventSlim();
            ui = new Thread(() =>
            {
                Form = new main(S);
                // created is set on Load, so the constructor waits up to 30 s for the window to
                // load. It then polls up to 20 s until the average reading has x of 0 or more.
                Form.Load += (o, e) => created.Set();
                Application.Run(Form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            // As a background thread, the UI thread does not keep the test process alive if its
            // message loop never ends.
            ui.IsBackground = true;
            ui.Start();
            Assert.True(created.Wait(30000), "main window did not open");
            Until(() => UI(() => Form.P.getaverage(Form.S, 1, 0).p.x >= 0), 20, "no star reading");
        }

        static string FindTop()
        {
            // FindTop climbs from the test binaries' folder until a parent holds a stubs folder.
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(d, "stubs"))) d = Path.GetDirectoryName(d);
            return d;
        }

        public void StartController()
        {
            // Old links are deleted first, so the wait for ttyB sees the new pair. rawer puts both
            // ptys in raw mode.
            foreach (string l in new[] { "ttyA", "ttyB" }) File.Delete(Path.Combine(Dir, l));
            socat = Process.Start(new ProcessStartInfo("socat",
                "pty,rawer,link=" + Path.Combine(Dir, "ttyA") + " pty,rawer,link=" + Path.Combine(Dir, "ttyB")) { UseShellExecute = false });
            Until(() => File.Exists(Path.Combine(Dir, "ttyB")), 5, "no pty");
            string exe = Directory.GetFiles(Path.Combine(Top, "stubs", "Mount", "bin"), "Mount.exe", SearchOption.AllDirectories).First();
            mount = Process.Start(new ProcessStartInfo("mono", exe + " " + Path.Combine(Dir, "ttyB"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            mount.OutputDataReceived += (o, e) => { if (e.Data != null) lock (mountLog) mountLog.Add(e.Data); };
            mount.BeginOutputReadLine();
            // The sky file, named through STARTREK_SKY, appearing is what shows Mount has started.
            // The Rig waits up to 10 s for it.
            Until(() => File.Exists(Path.Combine(Dir, "sky")), 10, "controller stand-in did not start");
        }

        public void StopController()
        {
            // Only Mount is killed. socat keeps both ptys open, so tests can still write to ttyB.
            mount.Kill();
            mount.WaitForExit();
        }

        /// <summary>The controller stand-in's log: time and command, one a line.</summary>
        public List<(DateTime t, string c)> Commands
        {
            get
            {
                lock (mountLog)
                    return mountLog.Select(l => (DateTime.ParseExact(l.Substring(0, 12), "HH:mm:ss.fff", null), l.Substring(13))).ToList();
            }
        }

        /// <summary>
        /// Control.Invoke runs the delegate on the form's thread and waits for it, and an exception
        /// it throws comes back to the caller.
        /// </summary>
        public void UI(Action a) { Form.Invoke(a); }

        public T UI<T>(Func<T> f) { return (T)Form.Invoke(f); }

        /// <summary>Calls a private member of main (an event handler) on the UI thread.</summary>
        public object Call(string name, params object[] args)
        {
            MethodInfo m = typeof(main).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
            // args go to the handler as given, so event handlers get their sender and event
            // arguments here.
            return UI(() => m.Invoke(Form, args));
        }

        public T Field<T>(string name)
        {
            return (T)typeof(main).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        /// <summary>The averaged star position in the GUIDE monitor, relative to its centre.</summary>
        public point Offset()
        {
            return UI(() =>
            {
                position p = Form.P.getaverage(Form.S, 1, 0);
                // Subtracting CenterPoint makes (0, 0) mean the averaged star is at the monitor's
                // centre.
                return new point(p.p.x - Form.CenterPoint.x, p.p.y - Form.CenterPoint.y);
            });
        }

        public static void Until(Func<bool> done, double seconds, string what)
        {
            var clock = Stopwatch.StartNew();
            // done is tested before any sleep, so a condition already true returns at once. Past
            // the limit, the test fails with what.
            while (!done())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, what);
                Thread.Sleep(50);
            }
        }

        /// <summary>Closes the window; gives the texts of the boxes that closing showed (they are answered).</summary>
        public List<string> Close()
        {
            // Close runs inside Answer because closing may show boxes. A form that is null or
            // already disposed is skipped, and Join waits up to 20 s for the message loop to end.
            var texts = Dialogs.Answer(() => { if (Form != null && !Form.IsDisposed) UI(() => Form.Close()); });
            ui.Join(20000);
            return texts;
        }

        public void Dispose()
        {
            Close();
            // A process that has exited or was never started makes HasExited or Kill throw
            // InvalidOperationException, which is ignored so the other process is still killed.
            foreach (Process p in new[] { mount, socat })
            {
                try { if (p != null && !p.HasExited) p.Kill(); } catch (InvalidOperationException) { }
            }
        }
    }

    /// <summary>Answers the modal boxes that an action opens, and tells what they said.</summary>
    static class Dialogs
    {
        /// <summary>The k-th box gets answers[k] (the last one for the rest; OK with none).</summary>
        public static List<string> Answer(Action action, params DialogResult[] answers)
        {
            return Answer(action, 60, answers);
        }

        public static List<string> Answer(Action action, double seconds, params DialogResult[] answers)
        {
            var texts = new List<string>();
            // Forms already open before the action are marked seen, so only new ones are read and
            // answered.
            var seen = new HashSet<Form>(Open());
            Exception error = null;
            // The action runs on its own STA thread, so a modal box blocks that thread while this
            // loop answers it. An exception is kept and rethrown, wrapped, once the thread ends.
            var t = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            var clock = Stopwatch.StartNew();
            while (t.IsAlive)
            {
                // The loop lasts while the action's thread is alive. Past the limit it fails,
                // listing the texts seen so far.
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "action did not end: " + string.Join(" | ", texts));
                foreach (Form f in Open())
                {
                    // A form is taken only once it has a handle and is visible, and each form only
                    // once.
                    if (seen.Contains(f) || !f.IsHandleCreated || !f.Visible) continue;
                    seen.Add(f);
                    texts.Add(Text(f));
                    // Counting boxes from 1, box k gets answers[k-1], with the last answer for
                    // later boxes. With {Cancel, OK}, box 1 gets Cancel and every later box gets
                    // OK.
                    DialogResult answer = answers.Length == 0 ? DialogResult.OK : answers[Math.Min(texts.Count, answers.Length) - 1];
                    // DialogResult is set through BeginInvoke on the form's own thread. On a modal
                    // form this closes it and lets the action go on.
                    f.BeginInvoke((MethodInvoker)(() => f.DialogResult = answer));
                }
                Thread.Sleep(50);
            }
            if (error != null) throw new Exception("action failed", error);
            return texts;
        }

        static List<Form> Open()
        {
            // OpenForms is read from this thread while other threads open forms. If enumeration
            // throws, this round sees no forms.
            try { return Application.OpenForms.Cast<Form>().ToList(); }
            catch (InvalidOperationException) { return new List<Form>(); }
        }

        static string Text(Form f)
        {
            // A form with a msgbox_text field reports that text. Any other form gives its title
            // and the texts of its direct child controls.
            FieldInfo box = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            if (box != null) return (string)box.GetValue(f);
            return f.Text + ": " + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text));
        }
    }
}
