/*
 * Base control for main-window views that react to window messages sent to its handle. WndProc
 * routes three custom message numbers to overridable hooks. One refreshes group info, one passes
 * LyncCLRConnector's static XmlData to AsynNotify and then clears it, and one unpacks a
 * PresenceInfo structure from LParam into ContactInformationChanged. Every message, handled or
 * not, then goes on to the base WndProc.
 */
namespace LyncPlus
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using Microsoft.Lync.Model;
    using Microsoft.Lync.Model.Extensibility;
    using TangramCLR;
    using System.Security.Permissions;

    /// <summary>
    ///
    /// </summary>
    public class LyncMainUICtrl : System.Windows.Forms.UserControl
    {
        public TangramNode m_pHostNode;
        /// <summary>
        /// If InitializeComponent throws, bSuccess stays false and the finally disposes the partly
        /// built control before the exception leaves.
        /// </summary>
        public LyncMainUICtrl() : base()
        {
            Boolean bSuccess = false;
            try
            {
                InitializeComponent();
                m_pHostNode = null;
                bSuccess = true;
            }
            finally
            {
                if (!bSuccess)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// WndProc calls this with strings copied out of the native PresenceInfo. The default does
        /// nothing.
        /// </summary>
        public virtual void ContactInformationChanged(int Availability, String PresenceInfo, String DisplayName, String SipCount)
        {
        }
        public virtual void UpdateGroupInfo()
        {
        }
        public virtual void AsynNotify(String strData)
        {
        }
        public TangramNode HostNode
        {
            get
            {
                return (m_pHostNode);
            }
        }
        #region WINFORM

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

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        unsafe protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case 0x1471:
                    UpdateGroupInfo();
                    break;
                // XmlData is cleared only after the hook returns, so each payload is delivered
                // once. Anything that reads it afterwards sees an empty string.
                case 0x1475:
                    AsynNotify(LyncCLRConnector.XmlData);
                    LyncCLRConnector.XmlData = "";
                    break;
                case 0x1575:
                    {
                        // LParam is read as a pointer to a PresenceInfo, so that memory must stay
                        // valid while this case runs. Only entries whose iPeer is below 0x6844 are
                        // passed on; the rest are ignored. Each pointer field is read as a
                        // null-terminated UTF-16 string, and a zero pointer gives null.
                        PresenceInfo* presencePtr = (PresenceInfo*)m.LParam;
                        if (presencePtr->iPeer < 0x6844)
                        {
                            IntPtr pPresence = (IntPtr)presencePtr->pPresence;
                            IntPtr pDisplayName = (IntPtr)presencePtr->pDisplayName;
                            IntPtr pSipCount = (IntPtr)presencePtr->pSipCount;

                            String strPresence = Marshal.PtrToStringUni(pPresence);
                            String strDisplayName = Marshal.PtrToStringUni(pDisplayName);
                            String strSipCount = Marshal.PtrToStringUni(pSipCount);
                            ContactInformationChanged(presencePtr->iPeer, strPresence, strDisplayName, strSipCount);
                        }
                    }
                    break;
            }
            base.WndProc(ref m);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // LyncMainUICtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

            this.Name = "LyncMainUICtrl";
            this.Load += new System.EventHandler(this.LyncMainUICtrl_Load);
            this.HandleDestroyed += new System.EventHandler(this.LyncMainUICtrl_HandleDestroyed);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// If reading CreatingNode throws, the exception is swallowed and HostNode stays null.
        /// </summary>
        private void LyncMainUICtrl_Load(object sender, EventArgs e)
        {
            try
            {
                m_pHostNode = TangramManager.GetTangramManager().CreatingNode;
            }
            catch (Exception ex)
            {
            }

        }

        private void LyncMainUICtrl_HandleDestroyed(object sender, EventArgs e)
        {
        }

        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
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
    }
}
