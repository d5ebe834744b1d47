/*
 * A toolbar control attached to a Lync conversation window. Its three buttons find the
 * conversation's window through Lync automation and send it WM_COMMAND with a fixed command id. It
 * can also send plain-text instant messages and merge conversations by IM modality, both
 * asynchronously, with static callbacks that end each operation and swallow Lync client errors. A
 * string-keyed indexer stores per-key text that can be added once but not overwritten. Everything
 * except the indexer works from the host conversation, so the Conversation setter has to be called
 * first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Lync;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Extensibility;
using System.Diagnostics.CodeAnalysis;
using TangramCLR;

namespace LyncPlus
{
	public class LyncplusConversationCtrl : UserControl
	{
		/// <summary>
		/// Win32 WM_COMMAND message id, which the toolbar buttons send to the conversation window.
		/// </summary>
		private const uint WM_COMMAND = 0x0111;

		public LyncplusConversationCtrl()
		{
			InitializeComponent();
			m_pLyncPlusInfoDictionary = new Dictionary<string,string>();
		}
		public string m_strGroupXML;
		public string GroupXML  {
		    get { return m_strGroupXML;}
		}
		public IntPtr m_nHandle=(IntPtr)0;
		Dictionary<string,string> m_pLyncPlusInfoDictionary;
		[System.Runtime.CompilerServices.IndexerName("UsersData")]
		public string this[string strKey]  {
		    get 	{
				string strValue;
				if(!(m_pLyncPlusInfoDictionary.TryGetValue(strKey, out strValue))) {
					return "";
				}
				return strValue;
			}
		    set 			{
				string strValue;
				if(!(m_pLyncPlusInfoDictionary.TryGetValue(strKey, out strValue))) {
					m_pLyncPlusInfoDictionary[strKey]=value;
				}
			}
		}
		string m_strGroupID;
		string m_strGroupName;
		ApplicationRegistration m_pApplicationRegistration;
		Conversation m_pHostConversation=null;
		public Conversation Conversation  {
		  set { m_pHostConversation=value;}
		}
		public ConversationWindow ConversationWin {
		    get    {
				// Any exception from Lync automation makes the property return null, which the
				// button handlers treat as nothing to do.
				try	{
					LyncClient pClient = LyncClient.GetClient();
					ConversationWindow pConverWin = LyncClient.GetAutomation().GetConversationWindow(m_pHostConversation);
					return pConverWin;
				}
				catch(Exception ) {
					return null;
				}
			}
		}
		LyncLocalHistoryCtrl m_pHostLocalHistoryCtrl = null;
		public LyncLocalHistoryCtrl LocalHistoryCtrl {
		    get { return m_pHostLocalHistoryCtrl;}
		    set {
				m_pHostLocalHistoryCtrl = value;
			}
		}
		public void SendMessage (string messageToSend)
		{
			try {
				Microsoft.Lync.Model.Conversation.InstantMessageModality pInstantMessageModal;
				Dictionary<InstantMessageContentType, string> payload = new Dictionary<InstantMessageContentType, string>();
				payload.Add(InstantMessageContentType.PlainText, messageToSend);
				// Requires the host conversation to be set; a null one throws
				// NullReferenceException here, which the LyncClientException handler does not
				// catch.
				pInstantMessageModal = (InstantMessageModality)m_pHostConversation.Modalities[ModalityTypes.InstantMessage];
				// The message goes out only when the IM modality allows SendInstantMessage;
				// otherwise the call returns without doing anything.
				if(pInstantMessageModal != null &&
					(pInstantMessageModal.CanInvoke(ModalityAction.SendInstantMessage)== true)) {
					AsyncCallback pCallback = SendMessageCallbackW;
					// The conversation is passed as async state so the static callback can look up
					// the same modality again and call EndSendMessage.
					pInstantMessageModal.BeginSendMessage(payload, pCallback, m_pHostConversation);
				}

			}
			catch(LyncClientException) {
			}
		}
		public void MergeConversation(Conversation pConversation)
		{
			try {
				// BeginMerge is called on the passed conversation with the host conversation and
				// the IM modality type; the passed conversation becomes the async state the
				// callback uses for EndMerge.
				if(pConversation != null &&
					( pConversation.CanInvoke(Microsoft.Lync.Model.Conversation.ConversationAction.AddImModality) == true)) {
					AsyncCallback pMergeCallback = MergeConversationCallback;
					pConversation.BeginMerge(m_pHostConversation, Microsoft.Lync.Model.Conversation.ModalityTypes.InstantMessage,pMergeCallback, pConversation);
				}
			}
			catch(LyncClientException ) {
			}
		}
		private static void SendMessageCallbackW(IAsyncResult ar)
		{
			// The send is ended only when the result reports completion; a LyncClientException
			// from EndSendMessage is caught and dropped.
			if(ar.IsCompleted == true) {
				try {
					InstantMessageModality pInstantMessageModal = (InstantMessageModality)((Conversation)ar.AsyncState).Modalities[ModalityTypes.InstantMessage];
					if(pInstantMessageModal != null) {
						pInstantMessageModal.EndSendMessage(ar);

					}
				}
				catch(LyncClientException ) {
				}
			}
		}
		private static void MergeConversationCallback(IAsyncResult ar)
		{
			if(ar.IsCompleted == true) {
				try {
					Conversation pConversation = (Conversation)ar.AsyncState;
					if(pConversation != null) {
						pConversation.EndMerge(ar);
					}
				}
				catch(LyncClientException ) {
				}
			}
		}
		/// <summary>
		/// Async state must be the ConversationWindow that started the open; any exception,
		/// including a wrong state type, is caught.
		/// </summary>
		private static unsafe void BeginExtensibilityWindowCallBack(IAsyncResult ar)
		{
			try {
				if(ar.IsCompleted == true) {
					ConversationWindow pConverWin = (ConversationWindow)ar.AsyncState;
					pConverWin.EndOpenExtensibilityWindow(ar);
				}
			}
			catch(Exception ) {
			}
		}
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LyncplusConversationCtrl));
			this.LyncPlusToolStrip = new System.Windows.Forms.ToolStrip();
			this.HistoryButton = new System.Windows.Forms.ToolStripButton();
			this.ScreenClipButton = new System.Windows.Forms.ToolStripButton();
			this.PictureButton = new System.Windows.Forms.ToolStripButton();
			this.LyncPlusToolStrip.SuspendLayout();
			this.SuspendLayout();
			this.LyncPlusToolStrip.AutoSize = false;
			this.LyncPlusToolStrip.BackColor = System.Drawing.SystemColors.ButtonHighlight;
			this.LyncPlusToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.LyncPlusToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem [] {
				this.HistoryButton,
				this.ScreenClipButton,
				this.PictureButton});
			this.LyncPlusToolStrip.Location = new System.Drawing.Point(0,0);
			this.LyncPlusToolStrip.Name = "LyncPlusToolStrip";
			this.LyncPlusToolStrip.Padding = new System.Windows.Forms.Padding(0,0,1,5);
			this.LyncPlusToolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.LyncPlusToolStrip.Size = new System.Drawing.Size(160,30);
			this.LyncPlusToolStrip.Stretch = true;
			this.LyncPlusToolStrip.TabIndex = 0;
			this.LyncPlusToolStrip.Text = "toolStrip1";
			this.LyncPlusToolStrip.MouseEnter += new System.EventHandler(LyncPlusToolStrip_MouseEnter);
			this.HistoryButton.CheckOnClick = true;
			this.HistoryButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.HistoryButton.Image = (System.Drawing.Image)(resources.GetObject("HistoryButton.Image"));

			this.HistoryButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.HistoryButton.Name = "HistoryButton";
			this.HistoryButton.Size = new System.Drawing.Size(23,22);
			this.HistoryButton.Text = "toolStripButton_History";
			this.HistoryButton.ToolTipText = "历史记录";
			this.HistoryButton.Click += new System.EventHandler(HistoryButton_Click);
			this.ScreenClipButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ScreenClipButton.Image = (System.Drawing.Image)(resources.GetObject("ScreenClipButton.Image"));
			this.ScreenClipButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ScreenClipButton.Name = "ScreenClipButton";
			this.ScreenClipButton.Size = new System.Drawing.Size(23,22);
			this.ScreenClipButton.Text = "toolStripButton_ScreenClip";
			this.ScreenClipButton.ToolTipText = "屏幕截图";
			this.ScreenClipButton.Click += new System.EventHandler(ScreenClipButton_Click);
			this.PictureButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.PictureButton.Image = (System.Drawing.Image)(resources.GetObject("PictureButton.Image"));
			this.PictureButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.PictureButton.Name = "PictureButton";
			this.PictureButton.Size = new System.Drawing.Size(23,22);
			this.PictureButton.Text = "toolStripButton3";
			this.PictureButton.ToolTipText = "贴图";
			this.PictureButton.Click += new System.EventHandler(PictureButton_Click);
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F,12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.LyncPlusToolStrip);
			this.Name = "LyncplusConversationCtrl";
			this.Size = new System.Drawing.Size(160,49);
			this.MouseEnter += new System.EventHandler(LyncplusConversationCtrl_MouseEnter);
			this.LyncPlusToolStrip.ResumeLayout(false);
			this.LyncPlusToolStrip.PerformLayout();
			this.ResumeLayout(false);
		}
		/// <summary>
		/// Each button resolves the window afresh through ConversationWin and returns quietly when
		/// it is null; the handle is narrowed to int for Module1.SendMessageW, with the command id
		/// in WParam.
		/// </summary>
		private void HistoryButton_Click(object sender, System.EventArgs e)
		{
			ConversationWindow pConverWin = ConversationWin;
			if(pConverWin == null) {
				return;
			}
			System.IntPtr hWnd = pConverWin.Handle;
			Module1.SendMessageW((int)hWnd.ToInt64(),WM_COMMAND,10000,0);
		}
		private void ScreenClipButton_Click(object sender, System.EventArgs e)
		{
			ConversationWindow pConverWin = ConversationWin;
			if(pConverWin == null) {
				return;
			}
			IntPtr hWnd = pConverWin.Handle;
			Module1.SendMessageW((int)hWnd.ToInt64(),WM_COMMAND,16001,0);
		}
		private void PictureButton_Click(object sender, System.EventArgs e)
		{
			ConversationWindow pConverWin = ConversationWin;
			if(pConverWin == null) {
				return;
			}
			IntPtr hWnd = pConverWin.Handle;
			LyncPlus.Module1.SendMessageW((int)hWnd.ToInt64(),WM_COMMAND,16002,0);
		}
		private void LyncplusConversationCtrl_MouseEnter(object sender, System.EventArgs e)
		{
			this.Focus();
		}
		private void LyncPlusToolStrip_MouseEnter(object sender, System.EventArgs e)
		{
			this.LyncPlusToolStrip.Focus();
		}
		ToolStripButton HistoryButton;
		ToolStripButton ScreenClipButton;
		ToolStripButton PictureButton;
		/// <summary>
		/// The finally block makes base disposal run even if releasing local resources throws.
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

		private void disposeCLRResource()
		{
		}

		 //必要的设计器变量。
		private System.ComponentModel.Container components = null;
		private ToolStrip LyncPlusToolStrip;


	}
}
