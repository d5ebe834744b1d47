/*
 * A tree view that asks its parent LyncPlusOrganizationCtrl to recompute visible nodes after
 * certain window messages. It keeps a small state machine in the static
 * LyncPlusOrganizationCtrl.mfState. Some messages set a state, and a matching follow-up message
 * calls GetTreeVisibleNodes and resets the state to zero. The base WndProc runs first, so the tree
 * has already handled each message before the refresh.
 */
namespace LyncPlus
{
    using System;
    using System.Windows.Forms;
    using Microsoft.Lync.Model;
    using Microsoft.Lync.Model.Extensibility;
    using System.Security.Permissions;
    using TangramCLR;

    public class LyncPlusOrganizationTreeCtrl : System.Windows.Forms.TreeView
    {
        public LyncPlusOrganizationTreeCtrl()
        {
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            try
            {
                // If the parent is not a LyncPlusOrganizationCtrl, this cast throws and the catch
                // skips all refresh logic for that message. A null parent casts to null.
                LyncPlusOrganizationCtrl pLyncPlusOrganizationCtrl = (LyncPlusOrganizationCtrl)this.Parent;

                // Message 277 sets state 1, and a later message 32 with a parent present refreshes
                // and resets. For example, 277 followed by 32 gives exactly one
                // GetTreeVisibleNodes call.
                if (m.Msg == 277)
                    LyncPlusOrganizationCtrl.mfState = 1;
                else if ((LyncPlusOrganizationCtrl.mfState == 1) && ((m.Msg == 32) && (pLyncPlusOrganizationCtrl != null)))
                {
                    pLyncPlusOrganizationCtrl.GetTreeVisibleNodes();
                    LyncPlusOrganizationCtrl.mfState = 0;
                }

                // Message 522 sets state 2, and the next 512 refreshes. Here a null parent makes
                // the call throw, and the catch absorbs it.
                if (m.Msg == 522)
                    LyncPlusOrganizationCtrl.mfState = 2;
                else if ((LyncPlusOrganizationCtrl.mfState == 2) && (m.Msg == 512))
                {
                    pLyncPlusOrganizationCtrl.GetTreeVisibleNodes();
                    LyncPlusOrganizationCtrl.mfState = 0;
                }
                // Message 71 refreshes at once and sets state 3, so a following 32 refreshes a
                // second time. Because mfState is static, every instance of this tree shares it.
                if (m.Msg == 71)
                {
                    LyncPlusOrganizationCtrl.mfState = 3;
                    pLyncPlusOrganizationCtrl.GetTreeVisibleNodes();
                }
                else if ((LyncPlusOrganizationCtrl.mfState == 3) && (m.Msg == 32))
                {
                    pLyncPlusOrganizationCtrl.GetTreeVisibleNodes();
                    LyncPlusOrganizationCtrl.mfState = 0;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Holds no resources of its own, so only base disposal runs.
        /// </summary>
        protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    };
}
