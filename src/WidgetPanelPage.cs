/*
 * Hosts widgets on a page laid out in grid cells, installs and activates them with the page, and
 * takes over their mouse input. The constructor places each widget from its cell position and
 * size. Install sets up each widget, moves the original MouseDown, MouseUp and Click handlers of
 * its nested controls into three dictionaries, and subscribes the page's own handlers; Uninstall
 * removes those subscriptions again. When ProductionScreen.IsWidgetsMovable is false, presses
 * replay the stored handlers at once. Otherwise they go through a shared MouseActions instance,
 * whose click, double-click and tap-and-hold callbacks replay the handlers, raise
 * WidgetPanelDoubleClick with a page position, or raise WidgetSelected for the last pressed
 * widget. The dictionaries stay empty and the gesture callbacks unhooked until Install runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using DRAVEVIO.Robotics.ProductionScreen.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.ProductionScreen
{
  /// <summary>
  /// Display panel with controls (widgets).
  /// </summary>
  internal class WidgetPanelPage : ControlBase
  {
    /// <summary>
    /// Module name passed to ErrorHandler.AddErrorMessage when OnWidgetSelected or Install catch an
    /// exception.
    /// </summary>
    private const string CURRENT_MODULE_NAME = "WidgetPanelPage";

    /// <summary>
    /// Raised when a widget need to be selected.
    /// </summary>
    internal event WidgetSelectedHandler WidgetSelected;

    /// <summary>
    /// Raised when a widget need to be selected.
    /// </summary>
    /// <param name="e">The selected widget.</param>
    protected virtual void OnWidgetSelected(WidgetSelectedEventArgs e)
    {
      try
      {
        // A widget whose position is locked is not passed on for selection; the lock overlay
        // starts on it instead, and the page repaints.
        if (e.Widget.PositionLocked)
        {
          _lockControl.Start(e.Widget.Widget as IWidgetForm);
          Invalidate();
        }
        else
        {
          // An unlocked widget goes to WidgetSelected subscribers; with no subscriber the
          // selection is dropped.
          if (this.WidgetSelected != null)
            this.WidgetSelected(this, e);
        }
      }
      catch (Exception ex)
      {
        // Exceptions are logged under CURRENT_MODULE_NAME and not rethrown, so they never reach
        // the MouseActions callback that started the selection.
        ErrorHandler.AddErrorMessage(CURRENT_MODULE_NAME, ex);
      }
    }

    /// <summary>
    /// The list passed to the constructor is kept by reference, so AddWidget and RemoveWidget also
    /// change the caller's list.
    /// </summary>
    private List<WidgetInfo> _widgets;
    /// <summary>
    /// WidgetInfo under the most recent press while widgets are movable; tap-and-hold selects it.
    /// </summary>
    private WidgetInfo _lastDownWidget;
    /// <summary>
    /// Gesture recognizer created at the end of the constructor; its callbacks are hooked in
    /// Install and unhooked in Uninstall.
    /// </summary>
    private MouseActions _mouseActions;
    /// <summary>
    /// Original handlers taken from nested controls by HijackMouseEvents, keyed by control, so the
    /// page can replay them itself. Dictionary.Add throws if the same control is stored twice in
    /// one dictionary.
    /// </summary>
    private Dictionary<Control, Delegate> _mouseDowns = new Dictionary<Control, Delegate>();
    private Dictionary<Control, Delegate> _mouseUps = new Dictionary<Control, Delegate>();
    private Dictionary<Control, Delegate> _mouseClicks = new Dictionary<Control, Delegate>();
    /// <summary>
    /// Controls whether OnPaint draws the cell grid. The constructor clears it, and Install sets it
    /// only when its data is a boolean true.
    /// </summary>
    private bool _grid = true;
    /// <summary>
    /// Overlay started on position-locked widgets in OnWidgetSelected. It is created and added in
    /// InitializeComponent, before any widget.
    /// </summary>
    private WidgetLockControl _lockControl;

    /// <summary>
    /// Handle mouse actions as show menu etc.
    /// </summary>
    internal event MouseActionSwipeHandler MouseActionSwipe
    {
      // Swipe subscriptions go straight to the MouseActions instance; the page never raises or
      // stores this event itself.
      add { _mouseActions.MouseActionSwipe += value; }
      remove { _mouseActions.MouseActionSwipe -= value; }
    }

    /// <summary>
    /// Raised when the panel page has been double clicked.
    /// </summary>
    internal event WidgetPanelDoubelClickHandler WidgetPanelDoubleClick;

    /// <summary>
    /// Raised when the panel page has been double clicked.
    /// </summary>
    /// <param name="e">The clicked position.</param>
    protected virtual void OnPanelPageDoubleClick(WidgetPanelEventArgs e)
    {
      if (this.WidgetPanelDoubleClick != null)
        this.WidgetPanelDoubleClick(this, e);
    }

    /// <summary>
    /// Creates a new widget panel page.
    /// </summary>
    internal WidgetPanelPage(List<WidgetInfo> infos)
    {
      // InitializeComponent sets WhiteSmoke and adds the lock control. The lines after it override
      // the colour with white and turn the grid off, which leaves the grid decision to Install.
      InitializeComponent();

      _grid = false;

      BackColor = Color.White;

      MouseDown += new MouseEventHandler(Page_MouseDown);
      MouseUp += new MouseEventHandler(Page_MouseUp);

      _widgets = infos;

      foreach (WidgetInfo info in _widgets)
      {
        // Entries with a null Widget are skipped here but stay in the list. Size is the cell count
        // times the cell pixels: 2 by 1 cells of 100 by 60 pixels give 200 by 60.
        if (info.Widget != null)
        {
          // placering och storlek
          info.Widget.Size = new Size(info.Size.Width * ProductionScreenSettings.WidgetCellWidth,
            info.Size.Height * ProductionScreenSettings.WidgetCellHeight);
          // Positions are 1-based cells. With the same cell size, cell (3, 2) gives location
          // ((3-1)*100, (2-1)*60) = (200, 60).
          info.Widget.Location = new Point((info.Position.X - 1) * ProductionScreenSettings.WidgetCellWidth,
            (info.Position.Y - 1) * ProductionScreenSettings.WidgetCellHeight);

          // stäng av event hanteringen då den bör ske i panelID
          info.Widget.IsEventEnabled = false;

          // placera alla (synliga och osynliga) widgets
          Controls.Add(info.Widget);
          // Each widget moves to the front when added, so later widgets lie above earlier ones and
          // above the lock control added first.
          info.Widget.BringToFront();
        }
      }

      // TapAndHold
      _mouseActions = new MouseActions(1500, -1, -1);
    }


    /// <summary>
    /// The 600 by 240 size and WhiteSmoke colour set here are defaults; the constructor then sets
    /// the colour to white.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // WidgetPanelPage
      // 
      AutoScaleMode = AutoScaleMode.Inherit;
      BackColor = Color.WhiteSmoke;
      Size = new Size(600, 240);

      _lockControl = new WidgetLockControl();
      Controls.Add(_lockControl);

      this.ResumeLayout(false);
    }


    /// <summary>
    /// Called when control is beeing disposed.
    /// </summary>
    /// <param name="disposing">Indicates whether disposing is ongoing.</param>
    protected override void Dispose(bool disposing)
    {
      // The IsDisposed check makes a second Dispose call do nothing. The finally block calls
      // base.Dispose even if disposing a member throws.
      if (!IsDisposed)
      {
        try
        {
          // Every widget is disposed and the list set to null. After this, the methods that loop
          // over _widgets cannot be used.
          if (disposing)
          {
            // bind ur sidan för att frigöra baserad på sidan
            if (_widgets != null)
            {
              foreach (WidgetInfo info in _widgets)
              {
                if (info.Widget != null)
                {
                  info.Widget.Dispose();
                  info.Widget = null;
                }
              }
              _widgets = null;
            }

            if (_mouseActions != null)
            {
              _mouseActions.Dispose();
              _mouseActions = null;
            }

            if (_lastDownWidget != null)
            {
              _lastDownWidget.Dispose();
              _lastDownWidget = null;
            }

            if (_mouseDowns != null)
            {
              _mouseDowns.Clear();
              _mouseDowns = null;
            }

            if (_mouseUps != null)
            {
              _mouseUps.Clear();
              _mouseUps = null;
            }

            if (_mouseClicks != null)
            {
              _mouseClicks.Clear();
              _mouseClicks = null;
            }

            if (_lockControl != null)
            {
              _lockControl.Dispose();
              _lockControl = null;
            }
          }
        }
        finally
        {
          base.Dispose(disposing);
        }
      }
    }

    /// <summary>
    /// Called to unbind the model when this widget panel page is unloaded (when active page is changed for instance).
    /// </summary>
    /// <remarks>This function is called from a idle handler and must not be called directly from the Activate function.</remarks>
    public override void Uninstall()
    {
      // Mirrors the wiring part of Install: removes the page handlers from each widget and all its
      // nested controls, then lets the widget unbind. The delegates taken by HijackMouseEvents
      // stay in the dictionaries and are not put back on the controls.
      foreach (WidgetInfo info in _widgets)
      {
        info.Widget.MouseDown -= new MouseEventHandler(Widget_MouseDown);
        info.Widget.MouseUp -= new MouseEventHandler(Widget_MouseUp);
        DisableMouseDown(info.Widget.Controls);
        DisableMouseUp(info.Widget.Controls);
        // An exception from one widget's Uninstall is reported, and the loop continues with the
        // next widget.
        try
        {
          // A widget can implement both setup interfaces; in that case both Uninstall methods run.
          if (info.Widget is DRAVEVIO.Robotics.Tps.Taf.ITpsViewSetup)
            (info.Widget as DRAVEVIO.Robotics.Tps.Taf.ITpsViewSetup).Uninstall();
          if (info.Widget is DRAVEVIO.Robotics.Taf.Base.ITacSetup)
            (info.Widget as DRAVEVIO.Robotics.Taf.Base.ITacSetup).Uninstall();
        }
        catch (Exception ex)
        {
          ExceptionHandler.HandleException(this, "WidgetPanelPage.Uninstall", ex);
        }
      }

      // Unhooking the gesture callbacks stops a hidden page's MouseActions from driving selection
      // or clicks. Install hooks them again.
      if (_mouseActions != null)
      {
        _mouseActions.MouseActionTapAndHold -= new MouseActionTapAndHoldHandler(MouseAction_TapAndHold);
        _mouseActions.MouseActionClick -= new MouseActionClickHandler(MouseAction_MouseClick);
        _mouseActions.MouseActionDoubleClick -= new MouseActionDoubleClickHandler(MouseAction_DoubleClick);
      }
    }

    /// <summary>
    /// Called to bind the model when this widget panel page is loaded.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="data">The data.</param>
    /// <returns> false if failed to install</returns>
    public override bool Install(object sender, object data)
    {
      // Only a boxed true turns the grid on. Any other data, including null or false, leaves _grid
      // unchanged: false from the constructor, or true from an earlier Install.
      bool gridSetInData = (data is bool && (bool)data);
      if (gridSetInData)
      {
        this._grid = true;
        this.BackColor = Color.WhiteSmoke;
      }

      // For each widget: install, bind, read back its size, then take over its mouse handlers. An
      // exception hides that widget and shows a message, and the loop goes on, so Install returns
      // true even when widgets fail.
      foreach (WidgetInfo info in _widgets)
      {
        try
        {
          // WidgetScreenForm widgets also get controller bindings. A WidgetBindingException here
          // is shown with a reason, but the widget stays visible and still gets its mouse handlers
          // wired below.
          if (info.Widget is WidgetScreenForm)
          {
            string reason;
            try
            {
              if (info.Widget is DRAVEVIO.Robotics.Tps.Taf.ITpsViewSetup)
                (info.Widget as DRAVEVIO.Robotics.Tps.Taf.ITpsViewSetup).Install(this, info.InData);
              if (info.Widget is DRAVEVIO.Robotics.Taf.Base.ITacSetup)
                (info.Widget as DRAVEVIO.Robotics.Taf.Base.ITacSetup).Install(this, info.InData);

              // (Re)bind widgets to signals and rapid data
              if (info.ControllerBindings != null && info.ControllerBindings.Count > 0)
              {
                (info.Widget as WidgetScreenForm).SetupBindings(info.ControllerBindings);
              }
            }

            catch (WidgetBindingException reasonException)
            {
              // Maps the binding error code to the reason text shown after the widget name; any
              // code not listed becomes "Missing value".
              switch (reasonException.ErrorCode)
              {
                case WidgetBindingException.ErrorCodes.IllegalRapidDataName:
                  reason = "Illegal Rapid data";
                  break;
                case WidgetBindingException.ErrorCodes.IllegalSignalName:
                  reason = "Illegal I/O signal";
                  break;
                case WidgetBindingException.ErrorCodes.MissingRapidDataName:
                  reason = "Missing Rapid data";
                  break;
                case WidgetBindingException.ErrorCodes.MissingSignalName:
                  reason = "Missing I/O signal";
                  break;

                default:
                  reason = "Missing value";
                  break;
              }
              // The message shows the fixed prefix and the quoted widget name, then after a blank
              // line the reason and the data name, e.g. "Illegal I/O signal: " followed by the
              // signal name.
              GTPUMessageBox.Show(null, null,
                String.Format("{0} '{1}'.\n\n{2}: {3}", "Failed to bind value for widget", info.WidgetName,
                  reason, reasonException.DataName), "ProductionScreen", MessageBoxIcon.Hand, MessageBoxButtons.OK);
            }
          }
          else
          {
            if (info.Widget is DRAVEVIO.Robotics.Tps.Taf.ITpsViewSetup)
              (info.Widget as DRAVEVIO.Robotics.Tps.Taf.ITpsViewSetup).Install(this, info.InData);
            if (info.Widget is DRAVEVIO.Robotics.Taf.Base.ITacSetup)
              (info.Widget as DRAVEVIO.Robotics.Taf.Base.ITacSetup).Install(this, info.InData);
          }

          // The size is read back after Install. For a widget that is not an IWidgetForm the cast
          // yields null, and the resulting exception goes to the outer catch as a failed install.
          info.Size = (info.Widget as IWidgetForm).WidgetSize;

          // komponenter
          info.Widget.MouseDown += new MouseEventHandler(Widget_MouseDown);
          info.Widget.MouseUp += new MouseEventHandler(Widget_MouseUp);
          // Hijacking comes before Enable so that only the original handlers are stored. On the
          // desktop path the whole delegate under each key is removed, which would also drop
          // Widget_MouseDown and Widget_MouseUp if they were already attached.
          HijackMouseEvents(info.Widget.Controls);
          EnableMouseDown(info.Widget.Controls);
          EnableMouseUp(info.Widget.Controls);
        }
        catch (Exception ex)
        {
          // The failed widget is hidden but stays in _widgets, so Activate, Deactivate and
          // Uninstall still visit it.
          info.Widget.Visible = false;
          ErrorHandler.AddErrorMessage(CURRENT_MODULE_NAME, ex);
          GTPUMessageBox.Show(null, null,
            String.Format("{0} '{1}'.\n\n{2}", ProductionScreen.ResourceManager.GetString("PRODSCR_INSTALL_WIDGET_FAIL"), info.WidgetName, ex.Message),
            "ProductionScreen", MessageBoxIcon.Hand, MessageBoxButtons.OK);
        }
      }
      // Each Install call adds one subscription per gesture event, and Uninstall removes one, so
      // the two calls must alternate to avoid duplicate callbacks.
      if (_mouseActions != null)
      {
        _mouseActions.MouseActionTapAndHold += new MouseActionTapAndHoldHandler(MouseAction_TapAndHold);
        _mouseActions.MouseActionClick += new MouseActionClickHandler(MouseAction_MouseClick);
        _mouseActions.MouseActionDoubleClick += new MouseActionDoubleClickHandler(MouseAction_DoubleClick);
      }

      return true;
    }

    /// <summary>
    /// Called when the page is about to be deactivated (hidden).
    /// </summary>
    public override void Deactivate()
    {
      // Each widget's data bindings are suspended before its own Deactivate runs. A failing
      // Deactivate is shown and logged, and the loop continues with the next widget.
      foreach (WidgetInfo info in _widgets)
      {
        foreach (Binding binding in info.Widget.DataBindings)
        {
          binding.BindingManagerBase.SuspendBinding();
        }

        try
        {
          if (info.Widget is DRAVEVIO.Robotics.Tps.Taf.ITpsViewActivation)
            (info.Widget as DRAVEVIO.Robotics.Tps.Taf.ITpsViewActivation).Deactivate();
          if (info.Widget is DRAVEVIO.Robotics.Taf.Base.ITacActivation)
            (info.Widget as DRAVEVIO.Robotics.Taf.Base.ITacActivation).Deactivate();
        }
        catch (Exception ex)
        {
          GTPUMessageBox.Show(null, null,
            ProductionScreen.ResourceManager.GetString("PRODSCR_DEACTIVATE_WIDGET_FAIL") + " '" + info.TypeName + "'.");
          ExceptionHandler.HandleException(this, "WidgetPanel.Deactivate", ex);
        }
      }
    }

    /// <summary>
    /// Called when the page is about to be activated (shown).
    /// </summary>
    public override void Activate()
    {
      // The reverse of Deactivate: bindings are resumed first, then the widget's Activate runs,
      // with the same per-widget error handling.
      foreach (WidgetInfo info in _widgets)
      {
        foreach (Binding binding in info.Widget.DataBindings)
        {
          binding.BindingManagerBase.ResumeBinding();
        }

        try
        {
          if (info.Widget is DRAVEVIO.Robotics.Tps.Taf.ITpsViewActivation)
            (info.Widget as DRAVEVIO.Robotics.Tps.Taf.ITpsViewActivation).Activate();
          if (info.Widget is DRAVEVIO.Robotics.Taf.Base.ITacActivation)
            (info.Widget as DRAVEVIO.Robotics.Taf.Base.ITacActivation).Activate();
        }
        catch (Exception ex)
        {
          GTPUMessageBox.Show(null, null,
            ProductionScreen.ResourceManager.GetString("PRODSCR_ACTIVATE_WIDGET_FAIL") + " '" + info.TypeName + "'.");
          ExceptionHandler.HandleException(this, "WidgetPanel.Activate", ex);
        }
      }
    }

    /// <summary>
    /// On Windows CE, Control keeps each event delegate in a private instance field named after the
    /// event. Each delegate found is cleared from the control and stored, recursing through the
    /// nested controls; a field that cannot be found is skipped.
    /// </summary>
    private void HijackMouseEvents(Control.ControlCollection inControl)
    {
      if (ProductionScreen.RunningUnderWinCE)
      { // WEC 7.0
        // Hack, remove all events, we will manage them ourself.
        FieldInfo click = typeof(Control).GetField("Click", BindingFlags.NonPublic | BindingFlags.Instance);
        FieldInfo mousedown = typeof(Control).GetField("MouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
        FieldInfo mouseup = typeof(Control).GetField("MouseUp", BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (Control control in inControl)
        {
          Delegate del;
          if (mousedown != null)
          {
            del = mousedown.GetValue(control) as Delegate;
            if (del != null)
            {
              mousedown.SetValue(control, null);
              // Dictionary.Add throws if this control already has an entry, for example if the
              // same tree is hijacked twice with handlers present.
              _mouseDowns.Add(control, del);
            }
          }
          if (mouseup != null)
          {
            del = mouseup.GetValue(control) as Delegate;
            if (del != null)
            {
              mouseup.SetValue(control, null);
              _mouseUps.Add(control, del);
            }
          }
          if (click != null)
          {
            del = click.GetValue(control) as Delegate;
            if (del != null)
            {
              click.SetValue(control, null);
              _mouseClicks.Add(control, del);
            }
          }
          HijackMouseEvents(control.Controls);
        }
      }
      else
      {
        // On the desktop framework the handlers are taken from the control's Events list instead.
        HijackMouseEventsVC(inControl);
      }
    }

    /// <summary>
    /// On the desktop framework the handlers live in the control's private Events list, keyed by
    /// static objects on Control (EventMouseDown, EventMouseUp, EventClick; under Mono
    /// MouseDownEvent, MouseUpEvent, ClickEvent). The combined delegate
    /// is stored and then removed from the list. A missing field or property makes the reflection
    /// calls throw, and Install catches that per widget.
    /// </summary>
    private void HijackMouseEventsVC(Control.ControlCollection inControl)
    {
      FieldInfo eventKeyField;

      foreach (Control control in inControl)
      {
        eventKeyField = typeof(Control).GetField("EventMouseDown", BindingFlags.NonPublic | BindingFlags.Static) ?? typeof(Control).GetField("MouseDownEvent", BindingFlags.NonPublic | BindingFlags.Static);
        // The key field is static, so the control argument to GetValue has no effect.
        object key = eventKeyField.GetValue(control);
        PropertyInfo p = control.GetType().GetProperty("Events", BindingFlags.NonPublic | BindingFlags.Instance);
        System.ComponentModel.EventHandlerList myEventList = (System.ComponentModel.EventHandlerList)p.GetValue(control, null);
        if (myEventList[key] != null)
        {
          Delegate del = myEventList[key];
          _mouseDowns.Add(control, del);
        }
        // Removing the stored combined delegate empties that key, so the control's earlier
        // MouseDown subscribers are no longer called by the framework.
        myEventList.RemoveHandler(key, myEventList[key]);
        eventKeyField = typeof(Control).GetField("EventMouseUp", BindingFlags.NonPublic | BindingFlags.Static) ?? typeof(Control).GetField("MouseUpEvent", BindingFlags.NonPublic | BindingFlags.Static);
        key = eventKeyField.GetValue(control);
        p = control.GetType().GetProperty("Events", BindingFlags.NonPublic | BindingFlags.Instance);
        myEventList = (System.ComponentModel.EventHandlerList)p.GetValue(control, null);
        if (myEventList[key] != null)
        {
          Delegate del = myEventList[key];
          _mouseUps.Add(control, del);
        }
        myEventList.RemoveHandler(key, myEventList[key]);
        eventKeyField = typeof(Control).GetField("EventClick", BindingFlags.NonPublic | BindingFlags.Static) ?? typeof(Control).GetField("ClickEvent", BindingFlags.NonPublic | BindingFlags.Static);
        key = eventKeyField.GetValue(control);
        p = control.GetType().GetProperty("Events", BindingFlags.NonPublic | BindingFlags.Instance);
        myEventList = (System.ComponentModel.EventHandlerList)p.GetValue(control, null);
        if (myEventList[key] != null)
        {
          Delegate del = myEventList[key];
          _mouseClicks.Add(control, del);
        }
        myEventList.RemoveHandler(key, myEventList[key]);
        // The recursion covers controls at any depth, so every nested control that receives a
        // press can be matched by its own key.
        HijackMouseEventsVC(control.Controls);
      }
    }

    /// <summary>
    /// Drops the dictionary entries for a control tree; the handlers are not reattached to the
    /// controls.
    /// </summary>
    private void ReleaseHijackedMouseEvents(Control.ControlCollection inControl)
    {
      foreach (Control control in inControl)
      {
        _mouseDowns.Remove(control);
        _mouseClicks.Remove(control);
        _mouseUps.Remove(control);
        ReleaseHijackedMouseEvents(control.Controls);
      }
    }

    /// <summary>
    /// Removing before adding keeps a single Widget_MouseDown subscription per control, even when
    /// the same tree is enabled again. In C#, removing a handler that is not attached does nothing.
    /// </summary>
    private void EnableMouseDown(Control.ControlCollection inControl)
    {
      foreach (Control control in inControl)
      {
        control.MouseDown -= new MouseEventHandler(Widget_MouseDown);
        control.MouseDown += new MouseEventHandler(Widget_MouseDown);
        EnableMouseDown(control.Controls);
      }
    }

    /// <summary>
    /// Applies to nested controls only; callers detach the widget's own handler themselves.
    /// </summary>
    private void DisableMouseDown(Control.ControlCollection inControl)
    {
      foreach (Control control in inControl)
      {
        control.MouseDown -= new MouseEventHandler(Widget_MouseDown);
        DisableMouseDown(control.Controls);
      }
    }

    private void EnableMouseUp(Control.ControlCollection inControl)
    {
      foreach (Control control in inControl)
      {
        control.MouseUp -= new MouseEventHandler(Widget_MouseUp);
        control.MouseUp += new MouseEventHandler(Widget_MouseUp);
        EnableMouseUp(control.Controls);
      }
    }

    private void DisableMouseUp(Control.ControlCollection inControl)
    {
      foreach (Control control in inControl)
      {
        control.MouseUp -= new MouseEventHandler(Widget_MouseUp);
        DisableMouseUp(control.Controls);
      }
    }

    // Kan bara användas fram till OnSelected() för att styra mouseUps hijackking
    private bool IsHijackedControl(Control control)
    {
      if(control is System.Windows.Forms.PictureBox && control.Parent is DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox)
      {//Special fix för att lösa problem med GTPUPictureBox och WidgetContol
        return false;
      }
      // A control counts as hijacked if any of its three handlers was taken. Widget_MouseUp then
      // reports its release as ControlUp so that MouseActions can recognize a click.
      if (_mouseClicks.ContainsKey(control))
        return true;

      if (_mouseDowns.ContainsKey(control))
        return true;

      if (_mouseUps.ContainsKey(control))
        return true;

      return false;
    }

    /// <summary>
    /// Walks up the parents until it reaches a control that is a widget in _widgets. Returns null
    /// when the top is reached without a match, for example for the page itself.
    /// </summary>
    private WidgetInfo FindWidget(Control control)
    {
      WidgetInfo info = this._widgets.Find( x => { return x.Widget == control; });
      if (info == null && control.Parent != null)
      {
        return FindWidget(control.Parent);
      }
      return info;
    }

    /// <summary>
    /// Adds up Location values from the control up to and including its widget, giving the
    /// control's origin in page coordinates. A button at (10, 5) inside a widget at (200, 60) gives
    /// (210, 65).
    /// </summary>
    private Point CalculateControlOffset(Control control, Point offset)
    {
      Point newOffset = new Point(offset.X + control.Location.X, offset.Y + control.Location.Y);
      WidgetInfo info  = this._widgets.Find(x => { return x.Widget == control; });

      if (info == null && control.Parent != null)
      {
        return CalculateControlOffset(control.Parent , newOffset);
      }
      return newOffset;
    }

    /// <summary>
    /// Removes a Widget from the page.
    /// </summary>
    /// <param name="info">The widget to be removed.</param>
    /// <returns>Returns true if the control was removed otherwise false.</returns>
    internal bool RemoveWidget(WidgetInfo info)
    {
      // Matches by WidgetName and removes only the first match; the widget is not disposed.
      // Returning right after List.Remove stops the foreach from moving on over the changed list.
      foreach (WidgetInfo item in this._widgets)
      {
        if (item.WidgetName == info.WidgetName)
        {
          item.Widget.MouseDown -= new MouseEventHandler(Widget_MouseDown);
          item.Widget.MouseUp -= new MouseEventHandler(Widget_MouseUp);
          DisableMouseDown(item.Widget.Controls);
          DisableMouseUp(item.Widget.Controls);
          this._widgets.Remove(item);
          Controls.Remove(item.Widget);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Adds a Widget to the page.
    /// </summary>
    /// <param name="info">The widget to be added.</param>
    internal void AddWidget(WidgetInfo info)
    {
      // Unlike Install, this neither calls the widget's Install nor takes its handlers, so its
      // nested controls keep their own handlers next to Widget_MouseDown and Widget_MouseUp.
      // Setting Parent adds the widget to this page's Controls.
      this._widgets.Add(info);
      info.Widget.Parent = this;
      info.Widget.MouseDown += Widget_MouseDown;
      info.Widget.MouseUp += Widget_MouseUp;
      EnableMouseDown(info.Widget.Controls);
      EnableMouseUp(info.Widget.Controls);
    }

    /// <summary>
    /// Background painting is skipped because OnPaint fills the whole client area itself.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
      //Avbryt!
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      // Draws into an off-screen bitmap the size of the page and copies it in one step. The
      // bitmap, graphics and pen are all released by using blocks.
      using (Bitmap buffert = new Bitmap(Width, Height))
      {
        using (Graphics g = Graphics.FromImage(buffert))
        {
          g.Clear(Color.White);
          if (_grid)
          {
            using (Pen pen = new Pen(Color.LightGray))
            {
              // Vertical lines are spaced by WidgetCellWidth and horizontal lines by
              // WidgetCellHeight, as the widgets are placed.
              for (int i = 0; i < (Width / ProductionScreenSettings.WidgetCellWidth) + 1; i++)
              {
                // With Width 600 and a cell width of 100, i runs from 0 to 6 and lines are drawn
                // at x = 0 to 600. The line at 600 falls outside the client area, so the right
                // edge is drawn again at Width - 1.
                g.DrawLine
                (pen, i * ProductionScreenSettings.WidgetCellWidth, 0, i * ProductionScreenSettings.WidgetCellWidth, Height);
              }
              for (int i = 0; i < (Height / ProductionScreenSettings.WidgetCellHeight) + 1; i++)
              {
                g.DrawLine
                (pen, 0, i * ProductionScreenSettings.WidgetCellHeight, Width, i * ProductionScreenSettings.WidgetCellHeight);
              }
              //sista raden
              g.DrawLine(pen, 0, Height - 1, Width - 1, Height - 1);
              //högersidan
              g.DrawLine(pen, Width - 1, 0, Width - 1, Height - 1);
            }
          }
          // Without the grid the page is plain white. base.OnPaint runs after the copy, so Paint
          // subscribers draw on top.
          e.Graphics.DrawImage(buffert, 0, 0);
        }
      }

      base.OnPaint(e);
    }

    /// <summary>
    ///  Tap and hold to move widget
    /// </summary>
    void MouseAction_TapAndHold(object sender, EventArgs e)
    {
      // _lastDownWidget is set only in Widget_MouseDown while widgets are movable. A tap-and-hold
      // on the empty page selects whichever widget was pressed last, or null.
      OnWidgetSelected(new WidgetSelectedEventArgs(this._lastDownWidget));
    }

    /// <summary>
    /// Dispatches the MouseDown message to the appropriate widgets
    /// </summary>
    private void Page_MouseDown(object sender, MouseEventArgs e)
    {
      // Page presses go to MouseActions as FormDown, which lets it detect double-clicks and
      // tap-and-hold on the empty page.
      _mouseActions.MouseDown(MouseActionType.FormDown, sender, e);
      OnSelected(EventArgs.Empty);
    }

    /// <summary>
    /// Dispatches the MouseUp message to the appropriate widgets
    /// </summary>
    private void Page_MouseUp(object sender, MouseEventArgs e)
    {
      // Releases on the page are also reported with the FormDown type.
      _mouseActions.MouseUp(MouseActionType.FormDown, sender, e);
    }

    private void MouseAction_DoubleClick(object sender, MouseEventArgs e)
    {
      // The position is in page coordinates. For a control inside a widget it is the control
      // offset plus the event point; for the page itself it is the event point; for anything else
      // it stays (0, 0).
      Control senderControl = sender as Control;
      WidgetInfo info = FindWidget(senderControl);
      Point controlPosition = new Point();
      if (info != null)
      {
        Point offset = CalculateControlOffset(senderControl, new Point());
        controlPosition.X = offset.X + e.X;
        controlPosition.Y = offset.Y + e.Y;
      }
      else if (senderControl is WidgetPanelPage)
      {
        controlPosition.X = e.X;
        controlPosition.Y = e.Y;
      }
      OnPanelPageDoubleClick(new WidgetPanelEventArgs(controlPosition));
    }

    private void MouseActions_MouseUpEvent(object sender, MouseEventArgs e)
    {
      // These replays run only when widgets are not movable, and nothing runs while the reorganize
      // panel is active.
      if (!ProductionScreen.IsWidgetsMovable)
      {
        Delegate del;
        Control senderControl = sender as Control;
        if (senderControl == null)
          return;

        // Detta test gör att vi inte kan klicka på knappar i widgeten om den ska rearrangeras.
        if (WidgetReorganizePanel.Instance.Active)
          return;

        if (_mouseUps.TryGetValue(senderControl, out del))
        {
          MouseEventHandler handler = del as MouseEventHandler;
          if (handler != null)
          {
            // Each subscriber in the stored delegate is invoked in order, with the real control as
            // sender; an exception stops the remaining ones.
            foreach (MouseEventHandler invoke in handler.GetInvocationList())
            {
              invoke(senderControl, e);
            }
          }
        }
      }
    }

    private void MouseActions_MouseDownEvent(object sender, MouseEventArgs e)
    {
      if (!ProductionScreen.IsWidgetsMovable)
      {
        Delegate del;
        Control senderControl = sender as Control;
        if (senderControl == null)
          return;

        // Detta test gör att vi inte kan klicka på knappar i widgeten om den ska rearrangeras.
        if (WidgetReorganizePanel.Instance.Active)
          return;

        // In this mode a press replays the stored MouseDown handlers and then the Click handlers,
        // so a click fires on press. The matching MouseUp handlers run on release in
        // MouseActions_MouseUpEvent.
        if (_mouseDowns.TryGetValue(senderControl, out del))
        {
          MouseEventHandler handler = del as MouseEventHandler;
          if (handler != null)
          {
            foreach (MouseEventHandler invoke in handler.GetInvocationList())
            {
              invoke(senderControl, e);
            }
          }
        }
        // OnClick
        if (_mouseClicks.TryGetValue(senderControl, out del))
        {
          EventHandler handler = del as EventHandler;
          if (handler != null)
          {
            foreach (EventHandler invoke in handler.GetInvocationList())
            {
              invoke(senderControl, EventArgs.Empty);
            }
          }
        }
      }
    }

    /// <summary>
    /// Dispatches the MouseDown message to the appropriate widgets
    /// </summary>
    void Widget_MouseDown(object sender, MouseEventArgs e)
    {
      // When widgets are not movable, the press is replayed directly. Otherwise it goes to
      // MouseActions twice: as ControlDown, then as WidgetDown after the owning widget is
      // recorded. The stored handlers run later, from MouseAction_MouseClick.
      if (!ProductionScreen.IsWidgetsMovable)
      {
        MouseActions_MouseDownEvent(sender, e);
        OnSelected(EventArgs.Empty);
        return;
      }
      
      _mouseActions.MouseDown(MouseActionType.ControlDown, sender, e);
      if (sender is Control)
      {
        Control senderControl = sender as Control;
        WidgetInfo info = FindWidget(senderControl);
        this._lastDownWidget = info;
        _mouseActions.MouseDown(MouseActionType.WidgetDown, sender, e);
      }
      OnSelected( EventArgs.Empty);
    } 

    /// <summary>
    /// Dispatches the MouseUp message to the appropriate widgets
    /// </summary>
    private void Widget_MouseUp(object sender, MouseEventArgs e)
    {
      if (!ProductionScreen.IsWidgetsMovable)
      {
        MouseActions_MouseUpEvent(sender, e);
        return;
      }

      // Controls without stored handlers, such as the widget itself, pass the release on with no
      // type. Hijacked controls pass ControlUp so that MouseActions can raise a click.
      if (!IsHijackedControl(sender as Control))
      {
        _mouseActions.MouseUp(sender, e);
        return;
      }

      // MouseAction_MouseClick, here we go!
      _mouseActions.MouseUp(MouseActionType.ControlUp, sender, e);
    }

    /// <summary>
    /// For a recognized click, the stored handlers are replayed in the order a normal click
    /// produces: MouseDown, then Click, then MouseUp, all with the click's event args. Nothing runs
    /// while the reorganize panel is active.
    /// </summary>
    void MouseAction_MouseClick(object sender, MouseEventArgs e)
    {
      Delegate del;
      Control senderControl = sender as Control;
      if (senderControl == null)
        return;

      // Detta test gör att vi inte kan klicka på knappar i widgeten om den ska rearrangeras.
      if (WidgetReorganizePanel.Instance.Active)
        return;

      if (_mouseDowns.TryGetValue(senderControl, out del))
      {
        MouseEventHandler handler = del as MouseEventHandler;
        if (handler != null)
        {
          foreach (MouseEventHandler invoke in handler.GetInvocationList())
          {
            invoke(senderControl, e);
          }
        }
      }
      if (_mouseClicks.TryGetValue(senderControl, out del))
      {
        EventHandler handler = del as EventHandler;
        if (handler != null)
        {
          foreach (EventHandler invoke in handler.GetInvocationList())
          {
            invoke(senderControl, EventArgs.Empty);
          }
        }
      }
      if (_mouseUps.TryGetValue(senderControl, out del))
      {
        MouseEventHandler handler = del as MouseEventHandler;
        if (handler != null)
        {
          foreach (MouseEventHandler invoke in handler.GetInvocationList())
          {
            invoke(senderControl, e);
          }
        }
      }
    }
  }
}
