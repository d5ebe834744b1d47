/*
 * A WinForms user control for conversation history, driven by two custom window messages: one
 * reruns a query through the overridable RefreshData, the other scrolls through ScrollTo2. On Load
 * it records the Tangram manager's currently creating node as its host node. When its handle is
 * destroyed it clears the back-reference held by its linked conversation control. The base
 * RefreshData, NotifyRefresh and ScrollTo2 do nothing, so a subclass supplies the behavior.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Lync.Model.Conversation;
using System.Drawing;
using TangramCLR;
namespace LyncPlus
{
	public partial class LyncLocalHistoryCtrl : UserControl
	{
		public string m_strSQL;
		public int m_hWnd;
		Conversation m_pHostConversation=null;
		public LyncplusConversationCtrl m_pLyncplusIMCtrl=null;
		private Boolean m_bMainWndCtrl=false;
		public Boolean MainWndCtrl {
			get { return m_bMainWndCtrl;}
		}
		TangramNode m_pHostNode=null;
		public TangramNode HostNode {
			get { return m_pHostNode;}
		}
		IntPtr m_nPHandle=(IntPtr)0;
		public string DCServer {
			get {
				return "";
			}
		}
		/// <summary>
		/// If InitializeComponent throws, bInited stays false and the finally block disposes the
		/// base control before the exception propagates.
		/// </summary>
		public LyncLocalHistoryCtrl()	
		{
			bool bInited=false;
			try {
				m_pHostNode=null;
				InitializeComponent();
				m_bMainWndCtrl=false;
				m_pLyncplusIMCtrl=null;
				m_strSQL="";
				m_pHostConversation=null;
				m_hWnd=0;
				bInited=true;
			}
			finally {
				if (bInited== false) {
					base.Dispose(true);
				}
			}
		}
		public virtual string RefreshData(string strSQL)
		{
			return "";
		}
		public virtual void NotifyRefresh(string ConID)
		{
		}
		public virtual void ScrollTo2(int x, int y)
		{
		}

		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags=System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message m)
		{
			switch (m.Msg) {
				// With WParam 2012 a fixed query loads GroupInfo rows whose membercount exceeds 1;
				// any other WParam reruns whatever is stored in m_strSQL, which starts as an empty
				// string.
				case 0x1475:
					if (m.WParam.ToInt32() == 2012) {
					RefreshData("select * from GroupInfo where membercount>1 order by membercount, Names");
					}
					else
					{
						RefreshData(m_strSQL);
					}
					break;
				case 0x1476:
					// WParam carries x and LParam carries y for ScrollTo2.
					ScrollTo2((int)m.WParam, m.LParam.ToInt32());
					break;

			}
			// Every message, handled here or not, still reaches the base procedure.
			base.WndProc(ref m);
		}
		private void InitializeComponent()
		{
			SuspendLayout();

			AutoScaleDimensions = new SizeF(6F, 12F);
			AutoScaleMode = AutoScaleMode.Font;
			Name = "LyncHistoryCtrl";
			Load += new EventHandler(LyncLocalHistoryCtrl_Load);
			ResumeLayout(false);
			AutoScaleMode = AutoScaleMode.Font;
			HandleCreated += new EventHandler(LyncLocalHistoryCtrl_Created);
			HandleDestroyed += new EventHandler(LyncLocalHistoryCtrl_Destroyed);
		}
		private void LyncLocalHistoryCtrl_Load(object sender, EventArgs e)
		{
			// Read once at Load, so the host node is whichever node the manager is creating at
			// that moment.
			m_pHostNode = TangramManager.GetTangramManager().CreatingNode;
		}
		private void LyncLocalHistoryCtrl_Created(object sender, EventArgs e)
		{
		}
		void DisposeComponents()
		{
			if(components != null) {
				components.Dispose();
			}
		}

		private void LyncLocalHistoryCtrl_Destroyed(object sender, EventArgs e)
		{
			// m_bMainWndCtrl is set only to false in this class, so the back-reference is cleared
			// whenever a linked control exists.
			if (m_bMainWndCtrl== false) {
				if(m_pLyncplusIMCtrl != null) {
					m_pLyncplusIMCtrl.LocalHistoryCtrl = null;
				}
			}
		}
		protected override void Dispose(bool disposing)
		{
			if(disposing == true) {
				try {
					DisposeComponents();
				}
				finally {
					base.Dispose(true);
				}
			}
			else {
				base.Dispose(false);
			}
		}
		private System.ComponentModel.Container components = null;
	}
}
