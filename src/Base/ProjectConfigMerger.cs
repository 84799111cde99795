namespace DRAVEVIO.Robotics.ProductionScreen.Base {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Merges the new configurations that add-ins drop in HOME/ProductionScreen/tps: setup-format
    /// files whose apps and widgets join those of the project. A new entry with the identity of a
    /// project entry (an app's assembly and type, a widget's name) replaces it. Merged files are
    /// moved to tps/merged, so the next start finds no new configuration.
    /// </summary>
    internal class ProjectConfigMerger {
        internal const string CURRENT_MODULE = "ProjectConfigMerger";
        private const string MERGED_DIRECTORY = "merged";
        private string _tpsDirectory;
        private List<AppInfo> _apps;
        private List<WidgetInfo> _widgets;

        internal ProjectConfigMerger() {
            string root = Path.Combine(ProductionScreen.Controller.FileSystem.GetEnvironmentVariableValue("HOME"), ProductionScreenSettings.RootDirectory);
            _tpsDirectory = Path.Combine(root, "tps");
        }

        #region Properties BEGIN
        internal List<AppInfo> Apps {
            get { return _apps; }
        }

        internal List<WidgetInfo> Widgets {
            get { return _widgets; }
        }

        /// <summary>
        /// An app came twice in the new configurations; the later one is dropped.
        /// </summary>
        internal bool DuplicateAppsDetected { get; private set; }

        /// <summary>
        /// An app found no free slot; it is dropped.
        /// </summary>
        internal bool AppRemoved { get; private set; }

        /// <summary>
        /// An app's Index was taken or out of range; it is moved to the first free slot.
        /// </summary>
        internal bool AppPositionChanged { get; private set; }

        /// <summary>
        /// A widget name came twice in the new configurations; the later one is dropped.
        /// </summary>
        internal bool DuplicateWidgetDetected { get; private set; }

        /// <summary>
        /// A widget's cells overlap another widget of its page; it is dropped.
        /// </summary>
        internal bool OverlappingWidgetDetected { get; private set; }

        /// <summary>
        /// A widget's assembly or type does not load; it is dropped.
        /// </summary>
        internal bool WidgetLoadError { get; private set; }
        #endregion Properties END

        internal bool NewConfigExists() {
            return NewConfigFiles().Length > 0;
        }

        /// <summary>
        /// Merges every new configuration into the project's apps and widgets, giving Apps and
        /// Widgets; false when a problem was found.
        /// </summary>
        internal bool ConfigurationCheck(ProjectInfo project) {
            _apps = new List<AppInfo>(project.Apps);
            _widgets = new List<WidgetInfo>(project.Widgets);
            List<AppInfo> newApps = new List<AppInfo>();
            List<WidgetInfo> newWidgets = new List<WidgetInfo>();
            foreach (string file in NewConfigFiles()) {
                ProjectInfo config = new ProjectInfo();
                if (config.LoadProjectFromFile(file)) {
                    config.Apps.ForEach(delegate(AppInfo app) { MergeApp(app, newApps); });
                    config.Widgets.ForEach(delegate(WidgetInfo widget) { MergeWidget(widget, newWidgets); });
                }
                MoveAside(file);
            }
            return !(DuplicateAppsDetected || AppRemoved || AppPositionChanged ||
                DuplicateWidgetDetected || OverlappingWidgetDetected || WidgetLoadError);
        }

        #region Merging BEGIN
        private void MergeApp(AppInfo app, List<AppInfo> newApps) {
            Predicate<AppInfo> same = delegate(AppInfo a) { return a.AssemblyName == app.AssemblyName && a.TypeName == app.TypeName; };
            if (newApps.Exists(same)) {
                DuplicateAppsDetected = true;
                return;
            }
            newApps.Add(app);
            _apps.RemoveAll(same);
            if (app.Index < 1 || app.Index > ProductionScreenSettings.MaxNumberOfApps || IsSlotTaken(app.Index)) {
                int free = 1;
                while (free <= ProductionScreenSettings.MaxNumberOfApps && IsSlotTaken(free)) {
                    free++;
                }
                if (free > ProductionScreenSettings.MaxNumberOfApps) {
                    AppRemoved = true;
                    return;
                }
                app.Index = free;
                AppPositionChanged = true;
            }
            _apps.Add(app);
        }

        private bool IsSlotTaken(int index) {
            return _apps.Exists(delegate(AppInfo a) { return a.Index == index; });
        }

        private void MergeWidget(WidgetInfo widget, List<WidgetInfo> newWidgets) {
            Predicate<WidgetInfo> same = delegate(WidgetInfo w) { return w.WidgetName == widget.WidgetName; };
            if (newWidgets.Exists(same)) {
                DuplicateWidgetDetected = true;
                return;
            }
            newWidgets.Add(widget);
            Assembly assembly = ProductionScreen.LoadAssembly(widget.AssemblyName);
            if (assembly == null || assembly.GetType(widget.TypeName, false) == null) {
                ErrorHandler.AddErrorMessage(CURRENT_MODULE, string.Format("Faulty widget configuration: {0}", widget));
                WidgetLoadError = true;
                return;
            }
            Rectangle cells = Cells(widget);
            if (_widgets.Exists(delegate(WidgetInfo w) {
                return !same(w) && w.PageId == widget.PageId && cells.IntersectsWith(Cells(w));
            })) {
                OverlappingWidgetDetected = true;
                return;
            }
            _widgets.RemoveAll(same);
            _widgets.Add(widget);
        }

        /// <summary>
        /// The cells that a widget covers: at least one, also when its file gives no Size.
        /// </summary>
        private static Rectangle Cells(WidgetInfo widget) {
            return new Rectangle(widget.Position, new Size(Math.Max(1, widget.Size.Width), Math.Max(1, widget.Size.Height)));
        }
        #endregion Merging END

        #region Files BEGIN
        private string[] NewConfigFiles() {
            if (!Directory.Exists(_tpsDirectory)) {
                return new string[0];
            }
            string[] files = Directory.GetFiles(_tpsDirectory, "*.xml");
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        private void MoveAside(string file) {
            string merged = Path.Combine(_tpsDirectory, MERGED_DIRECTORY);
            Directory.CreateDirectory(merged);
            string target = Path.Combine(merged, Path.GetFileName(file));
            if (File.Exists(target)) {
                File.Delete(target);
            }
            File.Move(file, target);
        }
        #endregion Files END
    }
}
