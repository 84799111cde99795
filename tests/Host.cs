namespace DRAVEVIO.Robotics.ProductionScreen.Tests {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    using DRAVEVIO.Robotics.Controllers;
    using DRAVEVIO.Robotics.ProductionScreen.Base;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using DRAVEVIO.Robotics.WinCore.TPAppFwk;

    /// <summary>
    /// The program as the host joins it, on a controller folder of the test's own: a MainFrame
    /// that creates, installs and activates the view.
    /// </summary>
    internal sealed class Host : IDisposable {
        internal const string ASSEMBLY = "ProductionScreen.Tests.dll";
        private const string SIGNALS = "state MotorsOn\ndigital ProdScrIsRunning 0\ndigital ProdScrForceMain 0\ngroup ProdScrWidgetPage 1\ngroup ProdScrAppPage 1\n";

        internal readonly string Folder;
        internal MainFrame Frame;

        /// <summary>
        /// Starts the program with the given setup (XML text or a ProjectInfo; none: the first
        /// start), controller lines and new configurations in tps/ (file name, then XML).
        /// </summary>
        internal Host(object setup = null, string controller = "", params string[] tps) {
            Folder = Path.Combine(Path.GetTempPath(), "prodscr-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, "tps"));
            File.WriteAllText(Path.Combine(Folder, "controller.cfg"), SIGNALS + controller);
            if (setup is ProjectInfo) {
                ((ProjectInfo)setup).SaveProjectToFile(SetupFile);
            } else if (setup != null) {
                File.WriteAllText(SetupFile, (string)setup);
            }
            for (int i = 0; i + 1 < tps.Length; i += 2) {
                File.WriteAllText(Path.Combine(Root, "tps", tps[i]), tps[i + 1]);
            }
            Environment.SetEnvironmentVariable("PRODSCR_CONTROLLER", Folder);
            Start();
        }

        /// <summary>
        /// Starts the program (again) on the same controller.
        /// </summary>
        internal void Start() {
            if (Frame != null) {
                Frame.Close();
                Frame.Dispose();
            }
            GTPUMessageBox.Open.Clear();
            Frame = new MainFrame();
            Frame.Show();
            Pump();
        }

        internal string Root {
            get { return Path.Combine(Folder, "HOME", "ProductionScreen"); }
        }

        internal string SetupFile {
            get { return Path.Combine(Root, "ProductionSetup.xml"); }
        }

        /// <summary>
        /// An app of the test assembly in the given slot.
        /// </summary>
        internal static AppInfo App(int index, Type type = null, string name = null) {
            AppInfo app = new AppInfo();
            app.Index = index;
            app.ApplicationName = name ?? "App" + index;
            app.ImageName = "ProdScrIcon32.png";
            app.AssemblyName = ASSEMBLY;
            app.TypeName = (type ?? typeof(TestApp)).FullName;
            return app;
        }

        /// <summary>
        /// A widget of the test assembly on the given page and cell.
        /// </summary>
        internal static WidgetInfo Widget(string name, int page, int x, int y, Type type = null) {
            WidgetInfo widget = new WidgetInfo();
            widget.WidgetName = name;
            widget.AssemblyName = ASSEMBLY;
            widget.TypeName = (type ?? typeof(TestWidget)).FullName;
            widget.PageId = page;
            widget.Position = new System.Drawing.Point(x, y);
            widget.Size = new System.Drawing.Size(2, 1);
            return widget;
        }

        internal static ProjectInfo Setup(AppInfo[] apps, params WidgetInfo[] widgets) {
            ProjectInfo setup = new ProjectInfo();
            setup.Apps.AddRange(apps);
            setup.Widgets.AddRange(widgets);
            return setup;
        }

        internal ProductionScreen View {
            get { return (ProductionScreen)Frame.View; }
        }

        /// <summary>
        /// The texts of the message boxes shown now.
        /// </summary>
        internal List<string> Messages {
            get { return GTPUMessageBox.Open.Select(box => box.Text).ToList(); }
        }

        /// <summary>
        /// Runs the message loop for the given time.
        /// </summary>
        internal void Pump(int ms = 50) {
            Stopwatch watch = Stopwatch.StartNew();
            do {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            } while (watch.ElapsedMilliseconds < ms);
        }

        /// <summary>
        /// Runs the message loop until the condition holds, at most five seconds.
        /// </summary>
        internal bool WaitFor(Func<bool> condition) {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition()) {
                if (watch.ElapsedMilliseconds > 5000) {
                    return false;
                }
                Pump(20);
            }
            return true;
        }

        /// <summary>
        /// The value of a signal as the controller file holds it.
        /// </summary>
        internal string Signal(string name) {
            foreach (string line in File.ReadAllLines(Path.Combine(Folder, "controller.cfg"))) {
                string[] parts = line.Split(' ');
                if (parts.Length == 3 && parts[1] == name) {
                    return parts[2];
                }
            }
            return null;
        }

        /// <summary>
        /// Writes a signal as another program of the controller does.
        /// </summary>
        internal void WriteSignal(string name, float value) {
            using (Controller controller = new Controller()) {
                controller.IOSystem.GetSignal(name).Value = value;
            }
            Pump();
        }

        internal T Find<T>(Control parent = null) where T : Control {
            return FindAll<T>(parent).FirstOrDefault();
        }

        internal IEnumerable<T> FindAll<T>(Control parent = null) where T : Control {
            foreach (Control c in (parent ?? Frame).Controls) {
                if (c is T) {
                    yield return (T)c;
                }
                foreach (T child in FindAll<T>(c)) {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Presses the message box's button.
        /// </summary>
        internal void Answer(DialogResult result) {
            GTPUMessageBox box = GTPUMessageBox.Open.Last();
            box.Controls.OfType<System.Windows.Forms.Button>().First(b => b.DialogResult == result).PerformClick();
            Pump();
        }

        public void Dispose() {
            if (!Frame.IsDisposed) {
                Frame.Close();
                Frame.Dispose();
            }
            Pump(10);
            Environment.SetEnvironmentVariable("PRODSCR_CONTROLLER", null);
            try {
                Directory.Delete(Folder, true);
            } catch (IOException) {
            }
        }
    }
}
