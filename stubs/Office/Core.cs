// Stand-in for the Office Core interop (ribbon, custom task panes, command bars) and the task-pane factory of a plain in-memory Outlook.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility { string GetCustomUI(string RibbonID); }
    public interface ICustomTaskPaneConsumer { void CTPFactoryAvailable(ICTPFactory CTPFactoryInst); }
    public interface ICTPFactory { CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow); }
    public interface IRibbonControl { string Id { get; } string Tag { get; } }
    public interface IRibbonUI { void Invalidate(); void InvalidateControl(string ControlID); }

    public enum MsoCTPDockPosition { msoCTPDockPositionLeft, msoCTPDockPositionTop, msoCTPDockPositionRight, msoCTPDockPositionBottom, msoCTPDockPositionFloating }
    public enum MsoCTPDockPositionRestrict { msoCTPDockPositionRestrictNone, msoCTPDockPositionRestrictNoChange, msoCTPDockPositionRestrictNoHorizontal, msoCTPDockPositionRestrictNoVertical }

    public delegate void _CustomTaskPaneEvents_VisibleStateChangeEventHandler(CustomTaskPane CustomTaskPaneInst);
    public delegate void _CustomTaskPaneEvents_DockPositionStateChangeEventHandler(CustomTaskPane CustomTaskPaneInst);

    public class CustomTaskPane
    {
        private bool visible;
        private MsoCTPDockPosition dockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;

        internal CustomTaskPane(object ContentControl) => this.ContentControl = ContentControl;

        public object ContentControl { get; }
        public int Width { get; set; }
        public int Height { get; set; }
        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }

        public bool Visible
        {
            get => visible;
            set { if (visible != value) { visible = value; VisibleStateChange?.Invoke(this); } }
        }

        public MsoCTPDockPosition DockPosition
        {
            get => dockPosition;
            set { if (dockPosition != value) { dockPosition = value; DockPositionStateChange?.Invoke(this); } }
        }

        public event _CustomTaskPaneEvents_VisibleStateChangeEventHandler VisibleStateChange;
        public event _CustomTaskPaneEvents_DockPositionStateChangeEventHandler DockPositionStateChange;
    }

    // A window's command bars: ExecuteMso runs the window's built-in command of that id.
    public class CommandBars
    {
        private readonly Action<string> execute;

        internal CommandBars(Action<string> Execute) => execute = Execute;

        public void ExecuteMso(string idMso) => execute(idMso);
    }

    // The in-memory host's factory: there is no COM here, so the control is found by its [ProgId] among the loaded assemblies.
    public class CTPFactory : ICTPFactory
    {
        /// <summary>
        /// CTPTitle and CTPParentWindow are ignored here, unlike Office, which shows the title on
        /// the pane and attaches the pane to the given window.
        /// </summary>
        public CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types)
                .First(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == CTPAxID);
            return new CustomTaskPane(Activator.CreateInstance(type));
        }

        private static Type[] Types(Assembly aAssembly)
        {
            try { return aAssembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }
    }
}
