/*
 * A Windows Forms user control that receives asynchronous notifications as a string plus a native
 * handle. OnAsynNotify records the handle and returns an empty reply, which derived controls
 * override to build their own reply. Disposal releases the designer container before the base
 * control, and only the base control on the finalizer path.
 */
namespace LyncPlus
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.Lync.Model;
    using Microsoft.Lync.Model.Conversation;
    using Microsoft.Lync.Model.Extensibility;
    using TangramCLR;

    /// <summary>
    ///
    /// </summary>
    public class LyncPlusAsynCtrl : UserControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Holds the handle from the most recent base OnAsynNotify call.
        /// </summary>
        private IntPtr m_nHandle;

        private String m_strNotify;

        public LyncPlusAsynCtrl()
        {
            // Set only after initialization finishes, so the finally block disposes on failure.
            Boolean bSuccess = false;
            try
            {
                InitializeComponent();
                m_strNotify = "";
                bSuccess = true;
            }
            finally
            {
                if (!bSuccess)
                {
                    // Releases the control if construction fails before the constructor returns.
                    base.Dispose(true);
                }
            }
        }
        /// <summary>
        /// Stores the handle for later use and returns an empty string; overrides supply the reply.
        /// </summary>
        public virtual String OnAsynNotify(String strData, IntPtr nHandle)
        {
            m_nHandle = nHandle;
            return ("");
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        private void DisposeComponents()
        {
            // Stays null here, since InitializeComponent never creates a container.
            if (components != null)
            {
                components.Dispose();
            }
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion

        protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // Finally releases the base control even if disposing the container throws.
                try
                {
                    DisposeComponents();

                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                // Finalizer path, where managed components are left untouched.
                base.Dispose(false);
            }
        }
    }
}
