/*
 * Exposes five events (messenger connection, application exit, window command notification,
 * sign-in and sign-out), each backed by a private delegate field with synchronized add and remove
 * accessors. Each event has a protected raise_ method and a public Fire_ method with the same
 * body: both copy the field to a local and invoke it only when it is non-null, so raising with no
 * subscribers does nothing. PhoneNumberSwitch passes its input through unchanged unless
 * overridden. UCIMWndExtender holds a sender string, an unsafe pointer to a CUCPlusIMWnd and an
 * object field, with empty virtual hooks for subclasses.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace LyncPlus
{
	public class UCExtManager
	{
		public delegate void ConnectMessenger(object pMessenger);
		public delegate void UCApplicationExit();
		public delegate void UCCommandNotify(string strWndClassName, IntPtr hWnd, IntPtr CmdValue);
		public delegate void UC_Signin(string LoginName, string LoginUri);
		public delegate void UC_Signout();
		private ConnectMessenger m_pConnectMessenger;
		public event ConnectMessenger OnConnectMessenger {
			// Synchronized locks on this instance, so concurrent add and remove calls cannot lose
			// a subscriber; Combine and Remove return new delegates rather than changing the old
			// one.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				m_pConnectMessenger = (ConnectMessenger)System.Delegate.Combine(m_pConnectMessenger, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				m_pConnectMessenger = (ConnectMessenger)System.Delegate.Remove(m_pConnectMessenger, value);
			}
		}
		protected void raise_OnConnectMessenger(object pMessenger)
		{
			// Copying to a local first means a subscriber removed on another thread after the null
			// check cannot make the invoke hit null.
			ConnectMessenger e = m_pConnectMessenger;
			if (e !=  null) {
				// Subscribers run in subscription order; an exception from one stops the rest and
				// reaches the caller.
				e(pMessenger);
			}
		}
		public void Fire_OnConnectMessenger(object pMessenger)
		{
			ConnectMessenger e = m_pConnectMessenger;
			if (e !=  null) {
				e(pMessenger);
			}
		}
		private UCApplicationExit m_pApplicationExit;
		public event UCApplicationExit OnUCApplicationExit {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				m_pApplicationExit = (UCApplicationExit)System.Delegate.Combine(m_pApplicationExit, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				m_pApplicationExit = (UCApplicationExit)System.Delegate.Remove(m_pApplicationExit, value);
			}
		}
		protected void raise_OnUCApplicationExit()
		{
			UCApplicationExit e = m_pApplicationExit;
			if (e !=  null) {
				e();
			}
		}
		public void Fire_OnUCApplicationExit()
		{
			UCApplicationExit e = m_pApplicationExit;
			if (e !=  null) {
				e();
			}
		}
		private UCCommandNotify m_pCommandNotify;
		public event UCCommandNotify OnUCCommandNotify {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				m_pCommandNotify = (UCCommandNotify)System.Delegate.Combine(m_pCommandNotify, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				m_pCommandNotify = (UCCommandNotify)System.Delegate.Remove(m_pCommandNotify, value);
			}
		}
		protected void raise_OnUCCommandNotify(string strWndClassName, IntPtr hWnd, IntPtr CmdValue)
		{
			UCCommandNotify e = m_pCommandNotify;
			if (e !=  null) {
				e(strWndClassName, hWnd, CmdValue);
			}
		}
		public void Fire_OnUCCommandNotify(string strWndClassName, IntPtr hWnd, IntPtr CmdValue)
		{
			UCCommandNotify e = m_pCommandNotify;
			if (e !=  null) {
				e(strWndClassName, hWnd, CmdValue);
			}
		}
		/// <summary>
		/// Base version returns the URI unchanged, including null.
		/// </summary>
		public virtual string PhoneNumberSwitch(string bstrUri)
		{
			return bstrUri;
		}
		private UC_Signin m_pSignin;
		public event UC_Signin OCOnSignin {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				m_pSignin = (UC_Signin)System.Delegate.Combine(m_pSignin, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				m_pSignin = (UC_Signin)System.Delegate.Remove(m_pSignin, value);
			}
		}
		protected void raise_OCOnSignin(string LoginName, string LoginUri)
		{
			UC_Signin e = m_pSignin;
			if (e !=  null) {
				e(LoginName, LoginUri);
			}
		}
		public void Fire_OnSignin(string LoginName, string LoginUri)
		{
			UC_Signin e = m_pSignin;
			if (e !=  null) {
				e(LoginName, LoginUri);
			}
		}
		private UC_Signout m_pSignout;
		public event UC_Signout OCOnSingnout {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				m_pSignout = (UC_Signout)System.Delegate.Combine(m_pSignout, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				m_pSignout = (UC_Signout)System.Delegate.Remove(m_pSignout, value);
			}
		}
		protected void raise_OCOnSingnout()
		{
			UC_Signout e = m_pSignout;
			if (e !=  null) {
				e();
			}
		}
		public void Fire_OnSingnout()
		{
			UC_Signout e = m_pSignout;
			if (e !=  null) {
				e();
			}
		}
	}

	public class UCIMWndExtender
	{
		private string m_strSender;
		public string Sender {
			get { return m_strSender; }
			set { m_strSender = value; }
		}
		/// <summary>
		/// Null after construction; this class neither allocates nor frees what it points to.
		/// </summary>
		public unsafe CUCPlusIMWnd * m_pCUCPlusIMWnd;
		private string m_strOfflineMsgFailedTips;
		private string m_strReceivedMsg;
		public object MessengerConversationWndAdvanced;
		/// <summary>
		/// Every string, pointer and object field starts empty or null except m_strReceivedMsg,
		/// which keeps its default null.
		/// </summary>
		public unsafe UCIMWndExtender()
		{
			m_strSender="";
			m_strOfflineMsgFailedTips="";
			m_pCUCPlusIMWnd=null;
			MessengerConversationWndAdvanced=null;
		}
		/// <summary>
		/// Empty hooks; subclasses give them behavior.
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
