using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LyncPlus;
using LyncPlusExample;

/// <summary>What the tests do in the host's place, with the example's data.</summary>
static class Host
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    public static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, Any).GetValue(target);
    }

    /// <summary>Calls a protected or private method, as the control's own events would.</summary>
    public static object Call(object target, string name, params object[] args)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            MethodInfo method = type.GetMethod(name, Any | BindingFlags.DeclaredOnly);
            if (method != null)
                return method.Invoke(target, args);
        }
        throw new MissingMethodException(name);
    }

    /// <summary>Hands a window message to the control, as the host does.</summary>
    public static IntPtr Send(Control control, int msg, IntPtr wParam, IntPtr lParam)
    {
        Message m = Message.Create(control.Handle, msg, wParam, lParam);
        control.WindowTarget.OnMessage(ref m);
        return m.Result;
    }

    /// <summary>Fills the client and the controls' shared data from the example's data file.</summary>
    public static void LoadExampleData()
    {
        ExampleHost.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml"));
    }

    /// <summary>Loads the example's data and shows the address book in the form.</summary>
    public static LyncPlusOrganizationCtrl ShowAddressBook(Form form)
    {
        LoadExampleData();
        LyncPlusOrganizationCtrl book = new LyncPlusOrganizationCtrl { Dock = DockStyle.Fill };
        form.Size = new Size(300, 500);
        form.Controls.Add(book);
        form.Show();
        Application.DoEvents();
        return book;
    }

    public static TreeView Tree(LyncPlusOrganizationCtrl book)
    {
        return Field<TreeView>(book, "LyncPlusOrganTreeCtrl");
    }

    /// <summary>Runs an action that shows a modal message box, closes the box and gives its text.</summary>
    public static string CloseMessageBox(Action action)
    {
        string text = null;
        using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
        {
            timer.Tick += delegate
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box != null)
                {
                    text = Field<string>(box, "msgbox_text");
                    box.Close();
                }
            };
            timer.Start();
            action();
        }
        return text;
    }

    /// <summary>Drags a node as the mouse would, presses Escape to end the drag and gives the text
    /// that was dragged, or null when no drag started. Mono keeps that text in its X11 drag state.</summary>
    public static string Drag(TreeView tree, TreeNode node)
    {
        Assembly forms = typeof(Control).Assembly;
        Type msg = forms.GetType("System.Windows.Forms.Msg");
        MethodInfo post = forms.GetType("System.Windows.Forms.XplatUI").GetMethods(Any)
            .First(m => m.Name == "PostMessage" && m.GetParameters()[1].ParameterType == msg);
        object dnd = forms.GetType("System.Windows.Forms.XplatUIX11").GetField("Dnd", Any).GetValue(null);
        FieldInfo data = dnd.GetType().GetField("data", Any);
        data.SetValue(dnd, null);
        IntPtr handle = tree.Handle;
        using (new System.Threading.Timer(_ => post.Invoke(null, new object[] { handle, Enum.ToObject(msg, 0x100), (IntPtr)0x1B, IntPtr.Zero }), null, 200, Timeout.Infinite))
            Call(tree, "OnItemDrag", new ItemDragEventArgs(MouseButtons.Left, node));
        IDataObject dragged = (IDataObject)data.GetValue(dnd);
        return dragged == null ? null : (string)dragged.GetData(typeof(string));
    }
}
