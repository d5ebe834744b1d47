// Stand-in for the window host's managed API (TangramCLR), which can't be had here.
// It holds only what LyncPlus calls: the manager with the node being created, nodes and frames.
namespace TangramCLR
{
    /// <summary>The host's manager; whoever plays the host sets CreatingNode while it creates a control.</summary>
    public class TangramManager
    {
        static readonly TangramManager s_pManager = new TangramManager();

        public static TangramManager GetTangramManager()
        {
            return s_pManager;
        }

        public TangramNode CreatingNode { get; set; }
    }

    /// <summary>A node of the host's window layout, holding one control.</summary>
    public class TangramNode
    {
    }

    /// <summary>A host frame; it keeps whether it is attached.</summary>
    public class TangramFrame
    {
        public bool IsAttached { get; private set; }

        public void Attach(bool bAttach)
        {
            IsAttached = bAttach;
        }
    }
}
