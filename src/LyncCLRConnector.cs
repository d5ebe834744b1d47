/*
 * Hosts the LyncPlus connector control. The constructor builds empty dictionaries for menu-action
 * objects and conversations and an empty XML document, takes the shared TangramManager, and
 * creates a LyncConnector over the Lync client's conversation manager. When the window handle is
 * destroyed, a handler disposes every stored menu-action object and conversation, then empties
 * both dictionaries and the XML document. Static fields and properties hold state shared by all
 * instances, such as the org control, the selected tree node and the XML data. The virtual
 * notification methods return fixed values (5, an empty string or nothing) until a subclass
 * overrides them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using Microsoft.Lync;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Extensibility;
using TangramCLR;

namespace LyncPlus
{
	public partial class LyncCLRConnector : UserControl
	{
		//二级菜单
		public static string m_strBaseMenu2=null;
		//一级菜单
		public static string m_strBaseMenu=null;
		//群操作菜单
		public static string m_strGroupMenu=null;

		/// <summary>
		/// Keyed by string; every value is disposed and the map cleared when the handle is
		/// destroyed.
		/// </summary>
		public Dictionary<string, LyncActionMenuObj> m_pLyncActionMenuObjDictionary =null;
		/// <summary>
		/// Maps each Lync Conversation to its LyncConversation wrapper; the wrappers are disposed
		/// in the destroy handler, not when a conversation ends.
		/// </summary>
		public Dictionary<Conversation, LyncConversation> m_pLyncConversationDictionary =null;
		public XmlDocument m_pAppXmlDoc =null;
		public TangramFrame m_pInnerHostFrame=null;
		public TangramFrame m_pOuterHostFrame=null;
		public LyncLocalHistoryCtrl m_pLyncPlusMainHistoryCtrl=null;
		public LyncplusConversationCtrl m_pCurLyncplusIMCtrl=null;
		public Conversation m_pCurConversation=null;
		private System.ComponentModel.Container components = null;
		private static LyncPlusOrgCtrl m_pLyncPlusOrgCtrl =null;
		private static int m_nGroupCount =0;
		/// <summary>
		/// Starts at 1; nothing changes it.
		/// </summary>
		int m_nCallState=1;
		string m_strCurSip;
		string m_strCurType;

		private AsyncCallback m_pAsyncModalityCallback;
		private AsyncCallback m_pAsyncCallback;
		TangramManager m_pTangramManager;
		public TangramManager TangramManager {
			get { return m_pTangramManager;}
		}
		static Automation m_pAutomation;
		public static LyncPlusOrgCtrl LyncPlusOrgObj {
			get {
				return LyncCLRConnector.m_pLyncPlusOrgCtrl;
			}
			set {
				LyncCLRConnector.m_pLyncPlusOrgCtrl = value;
			}
		}

		static string m_strXMLData;
		public static string XmlData {
			get { return m_strXMLData;}
			set { m_strXMLData = value;}
		}

		/// <summary>
		/// Base version ignores both arguments and always returns 5, as OnShowNotifyInfoMsg does.
		/// </summary>
		public virtual int OnNotifyInfoMsg(int nNewCount, int nType)
		{
			return 5;
		}
		public virtual int OnShowNotifyInfoMsg(string strSubject, string strContent, string strHLink, int nTime)
		{
			return 5;
		}
		public virtual string ConverHtmlToTxt(string strHtml)
		{
			return "";
		}
		public virtual void OnMarqueeClick(int nIndex)
		{
		}

		static string m_strMyDisplayName;
		string m_strLyncPlusCWSXML;
		string m_strGroupBaseURL=null;
		string m_strConfigXML=null;

		public LyncCLRConnector()
		{
			InitializeComponent();
			m_pLyncActionMenuObjDictionary = new Dictionary<string, LyncActionMenuObj>();
			m_pLyncConversationDictionary = new Dictionary<Conversation, LyncConversation>();
			m_pAppXmlDoc = new XmlDocument();
			m_pTangramManager = TangramManager.GetTangramManager();
			// The new LyncConnector is not stored in any field here; constructing it over the
			// client's conversation manager is the whole step.
			new LyncConnector(LyncClient.GetClient().ConversationManager);
		}
		/// <summary>
		/// Releases what the constructor created.
		/// </summary>
		private void LyncCLRConnector_Destroyed(object sender, EventArgs e)
		{
			// Each value is disposed before Clear so no wrapper leaves the map undisposed.
			// HandleDestroyed also fires when WinForms recreates the handle, so both maps can be
			// emptied while the control itself lives on.
			foreach(LyncActionMenuObj pLyncActionMenuObj in m_pLyncActionMenuObjDictionary.Values) {
				pLyncActionMenuObj.Dispose();
			}
			m_pLyncActionMenuObjDictionary.Clear();
			foreach(LyncConversation pLyncConversation in m_pLyncConversationDictionary.Values) {
				pLyncConversation.Dispose();
			}
			m_pLyncConversationDictionary.Clear();
			// RemoveAll drops the loaded nodes and attributes; the document object stays usable
			// for a later load.
			m_pAppXmlDoc.RemoveAll();
		}
		private void disposeCLRResource()
		{
			if(components != null) {
				components.Dispose();
			}
		}
		private void InitializeComponent()
		{
			SuspendLayout();

			AutoScaleDimensions = new SizeF(6F, 12F);
			AutoScaleMode = AutoScaleMode.Font;
			Name = "LyncCLRConnector";
			ResumeLayout(false);
			AutoScaleMode = AutoScaleMode.Font;
			HandleDestroyed += new EventHandler(LyncCLRConnector_Destroyed);
		}
		public string m_strPersonalCfg;
		public string m_strConInfos;
		public string m_strGUID;
		/// <summary>
		/// Only detaches the outer host frame; if no frame was ever set, signing out does nothing
		/// at this level.
		/// </summary>
		public virtual void SignOut()
		{
			if(m_pOuterHostFrame != null) {
				m_pOuterHostFrame.Attach(false);
			}
		}

		Microsoft.Lync.Model.Conversation.ConversationManager m_pManager;
		EventHandler<ConversationActionAvailabilityEventArgs> m_pConversationActionAvailabilityEvent;
		EventHandler<MessageSentEventArgs> m_pMessageSentEvent;
		EventHandler<ContactInformationChangedEventArgs> m_pContactInformationChangedEvent;
		EventHandler<ParticipantCollectionChangedEventArgs> m_pParticipantCollectionAddEvent;
		EventHandler<ParticipantCollectionChangedEventArgs> m_pParticipantCollectionRemovedEvent;
		EventHandler<ConversationManagerEventArgs> m_pConversationAdded;
		EventHandler<ConversationManagerEventArgs> m_pConversationRemoved;

		static System.Windows.Forms.TreeNode m_pSelectedNode;
		public static System.Windows.Forms.TreeNode SelectedNode {
			get { return m_pSelectedNode ;}
			set { m_pSelectedNode = value;}
		}

		public virtual void IMContentInformation(string strID,  string strSip,string Source, string strReceiver, string Contents, string ContentsText, string strSummary, int nMsgType, IntPtr hWnd)
		{
		}
		public virtual void ContactInformationChanged( string strSipCount,string strDisplayName, int index, string strInformation)
		{
		}
		static List<object> m_pCollaborationPhones = null;
		public static List<object> CurContactEndpoints {
			set { m_pCollaborationPhones = value;}
		}
		public virtual string RefreshData(string strSips, string strNames, string strSQL, int nCount)
		{
			return "";
		}
		/// <summary>
		/// Expects AsyncState to be an object array whose second element names the operation and
		/// compares it with RETRIEVE, HOLD, CONNECT and FORWARD; any exception, such as a too-short
		/// array or a null element, is caught and ignored.
		/// </summary>
		private static void ModalityCallback(IAsyncResult ar)
		{
			if(ar.IsCompleted == true) {
				object[] asyncState = ((object[])ar.AsyncState);
				try {
					if(ar.IsCompleted == true) {
						bool bIsRetrieve = asyncState[1].ToString()=="RETRIEVE";
						bool bIsHold = asyncState[1].ToString()=="HOLD";
						bool bIsConnect = asyncState[1].ToString()=="CONNECT";
						bool bIsForward = asyncState[1].ToString()=="FORWARD";
					}
				}
				catch(Exception ) {
				}
			}
		}
		private void _AVModality_ModalityStateChanged(object sender, ModalityStateChangedEventArgs e)
		{
			ModalityState newState = e.NewState;
		}


		/// <summary>
		/// With disposing true the designer container is released first, and the finally block
		/// makes base disposal run even if that throws; with false only the base class is called.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing == true) {
				try {
					disposeCLRResource();
				}
				finally {
					base.Dispose(true);
				}
			}
			else {
				base.Dispose(false);
			}
		}
	}
}
