// Stand-in for the Office host program: Office itself (Word, Excel, PowerPoint) and the VSTO
// runtime that loads an add-in cannot be had here. It hands the add-in its Application
// (Office.cs), task panes, ribbon factory, ribbon tab and language settings, starts it and loads
// its ribbon as Office does. The add-in declares the Office interfaces it uses itself (embedded
// interop types), so, as with COM, the host's objects reach it through Dispatch: each call goes to
// the host object's member of the same name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;

namespace OfficeHost
{
    public class Host
    {
        readonly AddInBase addIn;
        readonly OfficeApplicationBase application;
        readonly Assembly types;
        public readonly Tab Tab;
        public readonly RibbonUIStandIn RibbonUI = new RibbonUIStandIn();
        public readonly TaskPanes TaskPanes;

        /// <summary>Hands the add-in its objects.</summary>
        public Host(AddInBase addIn, OfficeApplicationBase application, int uiLanguage)
        {
            this.addIn = addIn;
            this.application = application;
            types = addIn.GetType().Assembly;
            Tab = new Tab(types);
            TaskPanes = new TaskPanes(types);
            application.LanguageSettings = Dispatch.Wrap(new Languages(uiLanguage), types, "Microsoft.Office.Core.LanguageSettings");
            addIn.HostItems["Application"] = application;
            addIn.HostItems["CustomTaskPanes"] = Dispatch.Wrap(TaskPanes, types, "Microsoft.Office.Tools.CustomTaskPaneCollection");
            addIn.HostItems["RibbonFactory"] = Dispatch.Wrap(new Factory(types), types, "Microsoft.Office.Tools.Ribbon.RibbonFactory");
            addIn.HostItems["RibbonTab"] = Dispatch.Wrap(Tab, types, "Microsoft.Office.Tools.Ribbon.RibbonTab");
        }

        /// <summary>Starts the add-in: InternalStartup, then Startup.</summary>
        public void Start()
        {
            addIn.Start();
        }

        /// <summary>Shows the ribbon, on the thread that runs the host's window.</summary>
        public void LoadRibbon()
        {
            addIn.LoadRibbon(Dispatch.Wrap(RibbonUI, types, "Microsoft.Office.Core.IRibbonUI"));
        }

        /// <summary>Adds a built-in command that the add-in can find by id.</summary>
        public void AddControl(int id, Control control)
        {
            application.CommandBars.Controls[id] = Dispatch.Wrap(control, types, "Microsoft.Office.Core.CommandBarControl");
        }

        /// <summary>The add-in's buttons on the host's tab.</summary>
        public IEnumerable<object> Buttons
        {
            get { return Tab.Groups.Cast<object>().SelectMany(group => ((Group)Dispatch.Of(group).Target).Items.Cast<object>()); }
        }

        /// <summary>The user clicks the add-in's ribbon button of that name.</summary>
        public void Click(string buttonName)
        {
            object button = Buttons.First(control => ((Button)Dispatch.Of(control).Target).Name == buttonName);
            Dispatch.Of(button).Raise("Click", button, new RibbonControlEventArgs(button));
        }

        public void Close()
        {
            addIn.Stop();
        }
    }

    /// <summary>Reaches a host object through an interface that the add-in declares.</summary>
    public class Dispatch : RealProxy
    {
        public readonly object Target;
        readonly Dictionary<string, Delegate> handlers = new Dictionary<string, Delegate>();

        Dispatch(Type type, object target) : base(type) { Target = target; }

        public static object Wrap(object target, Assembly addIn, string interfaceName)
        {
            return Wrap(target, addIn.GetType(interfaceName, true));
        }

        static object Wrap(object target, Type type)
        {
            return new Dispatch(type, target).GetTransparentProxy();
        }

        public static Dispatch Of(object proxy)
        {
            return (Dispatch)RemotingServices.GetRealProxy(proxy);
        }

        /// <summary>Raises the event of that name on the add-in's handlers.</summary>
        public void Raise(string name, params object[] args)
        {
            Delegate handler;
            if (handlers.TryGetValue(name, out handler) && handler != null)
                handler.DynamicInvoke(args);
        }

        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            string name = call.MethodName;
            Delegate handler;
            handlers.TryGetValue(name.Substring(name.IndexOf('_') + 1), out handler);
            if (name.StartsWith("add_"))
                handlers[name.Substring(4)] = Delegate.Combine(handler, (Delegate)call.Args[0]);
            else if (name.StartsWith("remove_"))
                handlers[name.Substring(7)] = Delegate.Remove(handler, (Delegate)call.Args[0]);
            else
            {
                MethodInfo method = Target.GetType().GetMethod(name);
                if (method == null)
                    return new ReturnMessage(new NotSupportedException(name), call);
                object result;
                object[] args = call.Args;
                try
                {
                    result = method.Invoke(Target, args);
                }
                catch (TargetInvocationException e)
                {
                    return new ReturnMessage(e.InnerException, call);
                }
                Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
                if (result != null && !returnType.IsInstanceOfType(result))
                    result = Wrap(result, returnType);
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
        }
    }

    /// <summary>A built-in command: Execute counts the runs and calls OnExecute.</summary>
    public class Control
    {
        public bool Enabled { get; set; } = true;
        /// <summary>Its place on the screen.</summary>
        public System.Drawing.Rectangle Bounds;
        public int Executed { get; private set; }
        public Action OnExecute;

        public void Execute()
        {
            Executed++;
            OnExecute?.Invoke();
        }

        public void accLocation(out int left, out int top, out int width, out int height, object child)
        {
            left = Bounds.Left; top = Bounds.Top; width = Bounds.Width; height = Bounds.Height;
        }
    }

    public class Languages
    {
        readonly int ui;
        public Languages(int ui) { this.ui = ui; }
        // The add-in's indexer LanguageSettings[id]; every language id gets the UI language.
        public int get_LanguageID(object id) { return ui; }
    }

    public class RibbonUIStandIn
    {
        public string ActiveTab { get; private set; }
        public void ActivateTab(string ControlID) { ActiveTab = ControlID; }
    }

    /// <summary>Task panes: each shows its control in a window of its own while visible.</summary>
    public class TaskPanes
    {
        readonly Assembly types;
        public readonly List<TaskPane> Panes = new List<TaskPane>();

        public TaskPanes(Assembly types) { this.types = types; }

        public object Add(UserControl control, string title, object window)
        {
            var pane = new TaskPane(control, title);
            Panes.Add(pane);
            object proxy = Dispatch.Wrap(pane, types, "Microsoft.Office.Tools.CustomTaskPane");
            pane.Form.VisibleChanged += (sender, e) => Dispatch.Of(proxy).Raise("VisibleChanged", proxy, e);
            return proxy;
        }

        public void Dispose() { Panes.ForEach(pane => pane.Dispose()); }
    }

    public class TaskPane
    {
        public readonly Form Form = new Form();

        public TaskPane(UserControl control, string title)
        {
            Form.Text = title;
            control.Dock = DockStyle.Fill;
            Form.Controls.Add(control);
        }

        public object DockPosition { get; set; }
        public int Width { get { return Form.Width; } set { Form.Width = value; } }
        public bool Visible { get { return Form.Visible; } set { Form.Visible = value; } }
        public void Dispose() { Form.Dispose(); }
    }

    public class Factory
    {
        readonly Assembly types;
        public Factory(Assembly types) { this.types = types; }
        // The add-in's ribbon makes buttons and groups only.
        public Button CreateRibbonButton() { return new Button(); }
        public Group CreateRibbonGroup() { return new Group(types); }
    }

    public class Button
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string ScreenTip { get; set; }
        public object ControlSize { get; set; }
    }

    public class Group
    {
        public string Name { get; set; }
        public readonly IList Items;
        public Group(Assembly types) { Items = List(types, "Microsoft.Office.Tools.Ribbon.RibbonControl"); }
        public IList get_Items() { return Items; }

        internal static IList List(Assembly types, string elementType)
        {
            return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(types.GetType(elementType, true)));
        }
    }

    public class Tab
    {
        public readonly IList Groups;
        public string Label { get; set; }
        public Tab(Assembly types) { Groups = Group.List(types, "Microsoft.Office.Tools.Ribbon.RibbonGroup"); }
        public IList get_Groups() { return Groups; }
    }
}
