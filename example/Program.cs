/*
 * Builds the example's two windows and runs the message loop on the main one. Window calls are
 * registered and data.xml is loaded before any control exists, so the controls find the contacts
 * and the connector data when they load. Before each LyncPlus control is created, the Tangram
 * manager's CreatingNode gets a new node, as a host does while creating a control. The
 * conversation window is tied to a one-participant conversation. It holds a toolbar and a history
 * view that refer to each other.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LyncPlus;
using LyncPlus.Stubs;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using TangramCLR;

namespace LyncPlusExample
{
    /// <summary>
    /// Plays the host: a main window with the address book, and a conversation window with the
    /// toolbar and a history view linked to it.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            WindowCalls.Register();
            ExampleHost.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml"));
            TangramManager pManager = TangramManager.GetTangramManager();
            LyncClient pClient = LyncClient.GetClient();

            Form pMainWindow = new Form { Text = "LyncPlus", Size = new Size(360, 520), StartPosition = FormStartPosition.Manual, Location = new Point(20, 20) };
            pMainWindow.Controls.Add(new LyncCLRConnector { Visible = false });
            pManager.CreatingNode = new TangramNode();
            pMainWindow.Controls.Add(new LyncPlusOrganizationCtrl { Dock = DockStyle.Fill });

            Conversation pConversation = pClient.ConversationManager.AddConversation();
            pConversation.AddParticipant(pClient.ContactManager.GetContactByUri("sip:zhangsan@lyncplus.test"));
            ConversationWindow pConversationWindow = new ConversationWindow { Text = "会话窗口", Size = new Size(360, 240), StartPosition = FormStartPosition.Manual, Location = new Point(400, 20) };
            LyncClient.GetAutomation().AddConversationWindow(pConversation, pConversationWindow.Handle);
            pManager.CreatingNode = new TangramNode();
            LyncplusConversationCtrl pToolbar = new LyncplusConversationCtrl { Conversation = pConversation, Dock = DockStyle.Top };
            pManager.CreatingNode = new TangramNode();
            LyncLocalHistoryCtrl pHistory = new LyncLocalHistoryCtrl { Dock = DockStyle.Fill };
            pHistory.m_pLyncplusIMCtrl = pToolbar;
            pToolbar.LocalHistoryCtrl = pHistory;
            pConversationWindow.Controls.Add(pHistory);
            // WinForms docks the control added last first. The Top-docked toolbar therefore takes
            // its strip before the history view fills the rest.
            pConversationWindow.Controls.Add(pToolbar);

            // The conversation window opens owned by the main window, but only once the main
            // window has been shown.
            pMainWindow.Shown += delegate { pConversationWindow.Show(pMainWindow); };
            Application.Run(pMainWindow);
        }
    }
}
