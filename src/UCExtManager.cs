using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace LyncPlus
{
	/// <summary>
	/// Raises sign-in, sign-out, exit, command and messenger-connect events to subscribers; each
	/// event keeps its own private delegate field.
	/// </summary>
	public class UCExtManager
	{
		public delegate void ConnectMessenger(object pMessenger);
		public delegate void UCApplicationExit();
		public delegate void UCCommandNotify(string strWndClassName, IntPtr hWnd, IntPtr CmdValue);
		public delegate void UC_Signin(string LoginName, string LoginUri);
		public delegate void UC_Signout();
		private ConnectMessenger aic;
		public event ConnectMessenger OnConnectMessenger {
			// Synchronized add/remove lock on this instance, so concurrent subscriptions do not
			// lose a combined delegate.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				aic = (ConnectMessenger)System.Delegate.Combine(aic, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				aic = (ConnectMessenger)System.Delegate.Remove(aic, value);
			}
		}
		protected void raise_OnConnectMessenger(object value0)
		{
			// Copying the field first means a handler removed on another thread cannot turn the
			// invocation into a null call.
			ConnectMessenger e = aic;
			if (e !=  null) {
				e(value0);
			}
		}
		/// <summary>
		/// Public twin of the protected raise method so outside code can fire the event; both read
		/// the same field.
		/// </summary>
		public void Fire_OnConnectMessenger(object pMessenger)
		{
			ConnectMessenger e = aic;
			if (e !=  null) {
				e(pMessenger);
			}
		}
		private UCApplicationExit aid;
		public event UCApplicationExit OnUCApplicationExit {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				aid = (UCApplicationExit)System.Delegate.Combine(aid, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				aid = (UCApplicationExit)System.Delegate.Remove(aid, value);
			}
		}
		protected void raise_OnUCApplicationExit()
		{
			UCApplicationExit e = aid;
			if (e !=  null) {
				e();
			}
		}
		public void Fire_OnUCApplicationExit()
		{
			UCApplicationExit e = aid;
			if (e !=  null) {
				e();
			}
		}
		private UCCommandNotify aie;
		public event UCCommandNotify OnUCCommandNotify {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				aie = (UCCommandNotify)System.Delegate.Combine(aie, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				aie = (UCCommandNotify)System.Delegate.Remove(aie, value);
			}
		}
		protected void raise_OnUCCommandNotify(string value0, IntPtr value1, IntPtr value2)
		{
			UCCommandNotify e = aie;
			if (e !=  null) {
				e(value0, value1, value2);
			}
		}
		public void Fire_OnUCCommandNotify(string strWndClassName, IntPtr hWnd, IntPtr CmdValue)
		{
			UCCommandNotify e = aie;
			if (e !=  null) {
				e(strWndClassName, hWnd, CmdValue);
			}
		}
		/// <summary>
		/// Default returns the URI unchanged; overrides may rewrite it.
		/// </summary>
		public virtual string PhoneNumberSwitch(string bstrUri)
		{
			return bstrUri;
		}
		private UC_Signin aif;
		public event UC_Signin OCOnSignin {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				aif = (UC_Signin)System.Delegate.Combine(aif, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				aif = (UC_Signin)System.Delegate.Remove(aif, value);
			}
		}
		protected void raise_OCOnSignin(string value0, string value1)
		{
			UC_Signin e = aif;
			if (e !=  null) {
				e(value0, value1);
			}
		}
		public void Fire_OnSignin(string LoginName, string LoginUri)
		{
			UC_Signin e = aif;
			if (e !=  null) {
				e(LoginName, LoginUri);
			}
		}
		private UC_Signout aig;
		/// <summary>
		/// The event and the Fire_OnSingnout spelling must stay in step with subscribers that use
		/// these exact names.
		/// </summary>
		public event UC_Signout OCOnSingnout {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				aig = (UC_Signout)System.Delegate.Combine(aig, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				aig = (UC_Signout)System.Delegate.Remove(aig, value);
			}
		}
		protected void raise_OCOnSingnout()
		{
			UC_Signout e = aig;
			if (e !=  null) {
				e();
			}
		}
		public void Fire_OnSingnout()
		{
			UC_Signout e = aig;
			if (e !=  null) {
				e();
			}
		}
	}

	/// <summary>
	/// Holds per chat window state; the pointer field requires unsafe code and starts null.
	/// </summary>
	public class UCIMWndExtender
	{
		private string m_strSender;
		public string Sender {
			get { return m_strSender; }
			set { m_strSender = value; }
		}
		public unsafe CUCPlusIMWnd * m_pCUCPlusIMWnd;
		private string m_strOfflineMsgFailedTips;
		private string m_strReceivedMsg;
		public object MessengerConversationWndAdvanced;
		/// <summary>
		/// Every string starts empty rather than null; m_strReceivedMsg is not set here and stays
		/// null.
		/// </summary>
		public unsafe UCIMWndExtender()
		{
			string szEmpty=new string('\0',0);
			m_strSender=szEmpty;
			m_strOfflineMsgFailedTips=szEmpty;
			m_pCUCPlusIMWnd=null;
			MessengerConversationWndAdvanced=null;
		}
		/// <summary>
		/// Empty virtual hooks; subclasses override them.
		/// </summary>
		public virtual void OnSendOffLineMesseager(string strUri, string strTxtType, string strMsg)
		{
		}
		public virtual void OnWinFormClose()
		{
		}
		public virtual void OnInit()
		{
		}
	}
}
