/*
 * Runs inside a conversation window and exposes data taken from its surroundings. On Load it
 * records the node the TangramManager is creating and searches its whole top-level control tree
 * for a LyncplusConversationCtrl. The indexer and LyncplusIMCtrl read through that control, so
 * both depend on Load having run first. ContactInfo and CloseConversation instead work with native
 * windows above this control through user32 messages.
 */
namespace LyncPlus
{
    using System;
    using System.Linq;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using Microsoft.Lync.Model;
    using TangramCLR;

    public class LyncIMUICtrl : System.Windows.Forms.UserControl
    {
        private String m_strGroupUrl;
        private String m_strGroupID;
        private LyncplusConversationCtrl m_pHostLyncplusIMCtrl;
        private TangramNode m_pHostNode;

        [DllImport("user32.dll")]
        private static extern IntPtr GetParent(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessageW(IntPtr hWnd, uint Msg, uint wParam, int lParam);
        [DllImport("user32.dll")]
        private static extern IntPtr GetAncestor(IntPtr hWnd, uint gaFlags);
        [DllImport("user32.dll")]
        private static extern int PostMessageW(IntPtr hWnd, uint Msg, uint wParam, int lParam);

        public LyncIMUICtrl() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns an empty string when no conversation control was found at load time. Otherwise
        /// it returns whatever that control's indexer gives for the key.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("UsersData")]
        public String this[String strKey]
        {
            get
            {
                if (m_pHostLyncplusIMCtrl != null)
                    return (m_pHostLyncplusIMCtrl[strKey]);
                return ("");
            }
        }
        /// <summary>
        /// Climbs GetParent until it returns zero, so pFrameHandle ends at the outermost window in
        /// the parent chain, or at this control's own handle if it has no parent. It then sends
        /// message 5238 to that window and reads the returned pointer as a null-terminated UTF-16
        /// string. A zero result gives null.
        /// </summary>
        unsafe public String ContactInfo
        {
            get
            {
                IntPtr iRet;
                IntPtr pParentHandle;
                IntPtr pFrameHandle;
                pFrameHandle = this.Handle;
                pParentHandle = GetParent(pFrameHandle);
                if (pParentHandle != IntPtr.Zero)
                {
                    do
                    {
                        pFrameHandle = pParentHandle;
                        pParentHandle = GetParent(pParentHandle);
                    }
                    while (pParentHandle != IntPtr.Zero);
                }

                // PtrToStringUni copies the characters into a managed string, so the pointer is
                // not kept.
                iRet = SendMessageW(pFrameHandle, 5238, 0, 0);
                if (iRet != IntPtr.Zero)
                    return (Marshal.PtrToStringUni(iRet));
                return (null);
            }
        }
        public String GroupID
        {
            get
            {
                return (m_strGroupID);
            }
        }
        public String GroupURL
        {
            get
            {
                return (m_strGroupUrl);
            }
        }

        /// <summary>
        /// Empty hook for derived classes to override.
        /// </summary>
        public virtual void AsynNotify(String strData)
        {
        }
        public LyncplusConversationCtrl LyncplusIMCtrl
        {
            get
            {
                return (m_pHostLyncplusIMCtrl);
            }
        }

        public TangramNode HostNode
        {
            get
            {
                return (m_pHostNode);
            }
        }

        /// <summary>
        /// Gets the ancestor returned for flag 2 and posts message 16 to it. PostMessageW queues
        /// the message and returns without waiting for it to be handled.
        /// </summary>
        unsafe public void CloseConversation()
        {
            IntPtr nHandle;
            nHandle = GetAncestor(this.Handle, 2);
            PostMessageW(nHandle, 16, 0, 0);
        }
        #region Component Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// 
        private void DisposeComponents()
        {
            if (components != null)
            {
                components.Dispose();
            }
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // LyncIMUICtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

            this.Name = "LyncIMUICtrl";
            this.Load += new System.EventHandler(this.LyncIMUICtrl_Load);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// CreatingNode is read at load time, which ties this control to whatever node the manager
        /// is creating at that moment. Find searches by control name through all nested children.
        /// FirstOrDefault followed by as leaves the field null when there is no match or the match
        /// has a different type.
        /// </summary>
        private void LyncIMUICtrl_Load(object sender, System.EventArgs e)
        {
            m_pHostNode = TangramManager.GetTangramManager().CreatingNode;
            // The toolbar of the conversation window this view sits in.
            m_pHostLyncplusIMCtrl = TopLevelControl.Controls.Find("LyncplusConversationCtrl", true).FirstOrDefault() as LyncplusConversationCtrl;
        }

        /// <summary>
        /// Designer components are released only on explicit disposal. The finally makes sure base
        /// disposal still runs if releasing them throws.
        /// </summary>
        protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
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
                base.Dispose(false);
            }
        }
    };
}
