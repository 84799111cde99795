namespace DRAVEVIO.Robotics.ProductionScreen.Base {
    /// <summary>
    /// The fixed settings of the screen. The widget grid is made of square cells that fill the
    /// 600 x 240 page: 10 columns and 4 rows of 60 pixels.
    /// </summary>
    internal static class ProductionScreenSettings {
        /// <summary>
        /// The folder under the controller's HOME that holds the setup and its tps folder.
        /// </summary>
        internal const string RootDirectory = "ProductionScreen";
        internal const int NumberOfWidgetPages = 3;
        internal const int NumberOfAppsPerPage = 4;
        internal const int MaxNumberOfApps = 16;
        internal const int MaxNumberOfWidgets = 16;
        internal const int MaxNumberOfRunningApps = 4;
        internal const int MinColumnNumber = 1;
        internal const int MaxColumnNumber = 10;
        internal const int MinRowNumber = 1;
        internal const int MaxRowNumber = 4;
        internal const int WidgetCellWidth = 60;
        internal const int WidgetCellHeight = 60;
    }
}
