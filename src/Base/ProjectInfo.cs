namespace DRAVEVIO.Robotics.ProductionScreen.Base {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Xml.Serialization;

    using DRAVEVIO.Robotics.Tps.Windows.Forms;

    /// <summary>
    /// The setup of the screen, ProductionSetup.xml: its apps, its widgets and the titles of the
    /// three widget pages, saved as plain XML.
    /// </summary>
    [XmlRoot("ProductionSetup")]
    public class ProjectInfo {
        internal const string CURRENT_MODULE = "ProjectInfo";
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(ProjectInfo));
        private List<string> _widgetPages = new List<string>(new string[] { "Widget page 1", "Widget page 2", "Widget page 3" });

        public ProjectInfo() {
            Apps = new List<AppInfo>();
            Widgets = new List<WidgetInfo>();
        }

        #region Properties BEGIN
        [XmlArrayItem("App")]
        public List<AppInfo> Apps { get; set; }

        [XmlArrayItem("Widget")]
        public List<WidgetInfo> Widgets { get; set; }

        [XmlIgnore]
        public List<string> WidgetPages {
            get { return _widgetPages; }
            set { _widgetPages = value; }
        }

        /// <summary>
        /// The page titles as they are saved; a list would be added to the default titles.
        /// </summary>
        [XmlArray("WidgetPages"), XmlArrayItem("Title")]
        public string[] WidgetPageTitles {
            get { return _widgetPages.ToArray(); }
            set { _widgetPages = new List<string>(value); }
        }

        /// <summary>
        /// The apps are placed in Index order without gaps.
        /// </summary>
        [XmlAttribute]
        public bool NoEmptyAppSlots { get; set; }

        /// <summary>
        /// The widget pages show their grid.
        /// </summary>
        [XmlAttribute]
        public bool Grid { get; set; }

        /// <summary>
        /// The widget area shows its lower separator.
        /// </summary>
        [XmlAttribute]
        public bool Separator { get; set; }

        internal bool HasApps {
            get { return Apps.Count > 0; }
        }

        internal bool HasWidgets {
            get { return Widgets.Count > 0; }
        }
        #endregion Properties END

        #region File BEGIN
        /// <summary>
        /// Replaces this setup with the file's; false, and nothing changed, when it cannot be read.
        /// </summary>
        public bool LoadProjectFromFile(string path) {
            try {
                ProjectInfo pi;
                using (FileStream stream = File.OpenRead(path)) {
                    pi = (ProjectInfo)_serializer.Deserialize(stream);
                }
                Apps = pi.Apps;
                Widgets = pi.Widgets;
                WidgetPages = pi.WidgetPages;
                NoEmptyAppSlots = pi.NoEmptyAppSlots;
                Grid = pi.Grid;
                Separator = pi.Separator;
                return true;
            } catch (Exception e) {
                ErrorHandler.AddErrorMessage(CURRENT_MODULE, string.Format("Failed to load '{0}'.", path), e);
                return false;
            }
        }

        public bool SaveProjectToFile(string path) {
            try {
                using (FileStream stream = File.Create(path)) {
                    _serializer.Serialize(stream, this);
                }
                return true;
            } catch (Exception e) {
                ErrorHandler.AddErrorMessage(CURRENT_MODULE, string.Format("Failed to save '{0}'.", path), e);
                return false;
            }
        }
        #endregion File END
    }

    /// <summary>
    /// An app button of the setup.
    /// </summary>
    public class AppInfo {
        /// <summary>
        /// A placeholder: the slot stays empty.
        /// </summary>
        [XmlAttribute]
        public bool IsEmpty { get; set; }

        /// <summary>
        /// The slot, from 1; four slots a page.
        /// </summary>
        [XmlAttribute]
        public int Index { get; set; }

        [XmlAttribute]
        public string ApplicationName { get; set; }

        [XmlAttribute]
        public string ImageName { get; set; }

        [XmlAttribute]
        public string AssemblyName { get; set; }

        [XmlAttribute]
        public string TypeName { get; set; }

        [XmlAttribute]
        public string AlertSignalName { get; set; }

        [XmlAttribute]
        public string ErrorSignalName { get; set; }

        [XmlAttribute]
        public bool AutoLaunch { get; set; }

        public string InData { get; set; }

        /// <summary>
        /// A slot in range, and an assembly and a type unless it is a placeholder.
        /// </summary>
        internal bool IsValid {
            get {
                return Index >= 1 && Index <= ProductionScreenSettings.MaxNumberOfApps &&
                    (IsEmpty || (!string.IsNullOrEmpty(AssemblyName) && !string.IsNullOrEmpty(TypeName)));
            }
        }

        public override string ToString() {
            return string.Format("{0} ({1}, {2}, index {3})", ApplicationName, AssemblyName, TypeName, Index);
        }
    }

    /// <summary>
    /// A widget of the setup: where it stands, in grid cells from 1, and what it is bound to.
    /// </summary>
    public class WidgetInfo : IDisposable {
        /// <summary>
        /// Above every saved z index; ReorderZForPage renumbers the page afterwards.
        /// </summary>
        internal const int MaxZIndex = int.MaxValue;

        public WidgetInfo() {
            ControllerBindings = new List<ControllerBinding>();
        }

        /// <summary>
        /// The widget created from the assembly and type; not saved.
        /// </summary>
        [XmlIgnore]
        public TpsControl Widget { get; set; }

        [XmlAttribute]
        public string WidgetName { get; set; }

        [XmlAttribute]
        public string AssemblyName { get; set; }

        [XmlAttribute]
        public string TypeName { get; set; }

        [XmlAttribute]
        public int PageId { get; set; }

        [XmlAttribute]
        public int ZIndex { get; set; }

        [XmlAttribute]
        public bool PositionLocked { get; set; }

        public Point Position { get; set; }

        public Size Size { get; set; }

        public string InData { get; set; }

        [XmlArrayItem("Binding")]
        public List<ControllerBinding> ControllerBindings { get; set; }

        public override string ToString() {
            return string.Format("{0} ({1}, {2}, page {3}, cell {4},{5})", WidgetName, AssemblyName, TypeName, PageId, Position.X, Position.Y);
        }

        public void Dispose() {
            if (Widget != null) {
                Widget.Dispose();
                Widget = null;
            }
        }
    }

    public enum ControllerDataType {
        Signal,
        RapidData
    }

    /// <summary>
    /// Binds the widget property Property to the signal or RAPID data ("task/module/name") DataName.
    /// </summary>
    public class ControllerBinding {
        [XmlAttribute]
        public string Property { get; set; }

        [XmlAttribute]
        public ControllerDataType DataType { get; set; }

        [XmlAttribute]
        public string DataName { get; set; }
    }
}
