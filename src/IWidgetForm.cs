namespace DRAVEVIO.Robotics.ProductionScreen {
    using System.Drawing;

    /// <summary>
    /// A widget of the screen: its size in grid cells, and where it stands on its page.
    /// </summary>
    public interface IWidgetForm {
        Size WidgetSize { get; }

        Point ScreenOffset { get; }

        Point ScreenLocation { get; }

        Size ScreenSize { get; }
    }
}
