/*
 * Tests the conversation toolbar, the local history view and the IM view against the Lync client
 * and automation classes. NewConversation loads the example data and builds a conversation from
 * contacts looked up by URI. RecordingHistory logs the SQL and scroll positions the history view
 * is asked to handle. FrameWindow answers message 5238 with a pointer to a Unicode SIP string,
 * which the IM view reads as its contact information.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LyncPlus;
using LyncPlus.Stubs;
using LyncPlusExample;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Xunit;

public class ConversationTests
{
    static Conversation NewConversation(params string[] uris)
    {
        Host.LoadExampleData();
        LyncClient client = LyncClient.GetClient();
        Conversation conversation = client.ConversationManager.AddConversation();
        foreach (string uri in uris)
            conversation.AddParticipant(client.ContactManager.GetContactByUri(uri));
        return conversation;
    }

    class RecordingHistory : LyncLocalHistoryCtrl
    {
        public List<string> Calls = new List<string>();
        /// <summary>
        /// The overrides record each request instead of running it, so the test can check the order
        /// of the calls.
        /// </summary>
        public override string RefreshData(string strSQL) { Calls.Add(strSQL); return ""; }
        public override void ScrollTo2(int x, int y) { Calls.Add(x + "," + y); }
    }

    /// <summary>A conversation window that answers message 5238 with its contact information.</summary>
    class FrameWindow : Form
    {
        /// <summary>
        /// Allocated with StringToHGlobalUni. The test frees it once the view has read it.
        /// </summary>
        public IntPtr Info = Marshal.StringToHGlobalUni("sip:zhangsan@lyncplus.test");
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 5238)
                m.Result = Info;
            else
                base.WndProc(ref m);
        }
    }

    [Fact]
    public void ToolbarSendsMergesAndKeepsUsersData()
    {
        Conversation conversation = NewConversation("sip:zhangsan@lyncplus.test");
        Conversation other = NewConversation("sip:lisi@lyncplus.test");
        LyncplusConversationCtrl toolbar = new LyncplusConversationCtrl { Conversation = conversation };
        toolbar.SendMessage("你好");
        Assert.Equal(new[] { "你好" }, conversation.Messages);
        // Merging moves other's participants into conversation and leaves other with none.
        toolbar.MergeConversation(other);
        Assert.Equal(new[] { "sip:zhangsan@lyncplus.test", "sip:lisi@lyncplus.test" }, conversation.Participants.Select(p => p.Contact.Uri));
        Assert.Empty(other.Participants);
        toolbar["user"] = "张三";
        toolbar["user"] = "李四";
        // The indexer keeps the first value stored under a key, and a missing key gives an empty
        // string.
        Assert.Equal("张三", toolbar["user"]);
        Assert.Equal("", toolbar["none"]);
    }

    [Fact]
    public void ToolbarButtonsSendWmCommandToTheConversationWindow()
    {
        WindowCalls.Register();
        LyncplusConversationCtrl windowless = new LyncplusConversationCtrl();
        using (ConversationWindow window = new ConversationWindow())
        {
            Conversation conversation = NewConversation("sip:zhangsan@lyncplus.test");
            LyncClient.GetAutomation().AddConversationWindow(conversation, window.Handle);
            LyncplusConversationCtrl toolbar = new LyncplusConversationCtrl { Conversation = conversation };
            window.Controls.Add(toolbar);
            window.Show();
            foreach (var button in new[] { Tuple.Create("HistoryButton", 10000), Tuple.Create("ScreenClipButton", 16001), Tuple.Create("PictureButton", 16002) })
            {
                // The toolbar with no conversation is clicked first. LastCommand still equals the
                // linked toolbar's command, 10000, 16001 and then 16002, so the unlinked click did
                // not reach this window.
                Host.Field<ToolStripButton>(windowless, button.Item1).PerformClick();
                Host.Field<ToolStripButton>(toolbar, button.Item1).PerformClick();
                Assert.Equal(button.Item2, window.LastCommand);
            }
        }
    }

    [Fact]
    public void HistoryViewStaysLinkedToItsToolbarUntilItsHandleGoes()
    {
        LyncplusConversationCtrl toolbar = new LyncplusConversationCtrl();
        LyncLocalHistoryCtrl history = new LyncLocalHistoryCtrl { m_pLyncplusIMCtrl = toolbar };
        toolbar.LocalHistoryCtrl = history;
        using (Form window = new Form())
        {
            window.Controls.Add(history);
            window.Show();
            Assert.Same(history, toolbar.LocalHistoryCtrl);
        }
        // Disposing the window destroys the history view's handle, and that clears the toolbar's
        // link back to it.
        Assert.Null(toolbar.LocalHistoryCtrl);
    }

    [Fact]
    public void HistoryViewRefreshesAndScrollsOnTheHostsMessages()
    {
        RecordingHistory history = new RecordingHistory { m_strSQL = "select * from History" };
        Host.Send(history, 0x1475, IntPtr.Zero, IntPtr.Zero);
        Host.Send(history, 0x1475, (IntPtr)2012, IntPtr.Zero);
        Host.Send(history, 0x1476, (IntPtr)5, (IntPtr)7);
        // Tracing the calls: 0x1475 with wParam 0 reruns m_strSQL, 0x1475 with wParam 2012 runs
        // the group query, and 0x1476 scrolls to wParam,lParam, which gives "5,7".
        Assert.Equal(new[] { "select * from History", "select * from GroupInfo where membercount>1 order by membercount, Names", "5,7" }, history.Calls);
    }

    [Fact]
    public void IMViewReachesTheToolbarOfItsWindowAndClosesTheWindow()
    {
        WindowCalls.Register();
        FrameWindow window = new FrameWindow();
        LyncplusConversationCtrl toolbar = new LyncplusConversationCtrl();
        toolbar["user"] = "张三";
        LyncIMUICtrl im = new LyncIMUICtrl();
        Panel panel = new Panel();
        panel.Controls.Add(im);
        window.Controls.Add(panel);
        window.Controls.Add(toolbar);
        window.Show();
        // The IM view finds the toolbar among its window's controls, even though the view itself
        // sits inside a panel.
        Assert.Same(toolbar, im.LyncplusIMCtrl);
        Assert.Equal("张三", im["user"]);
        Assert.Equal("sip:zhangsan@lyncplus.test", im.ContactInfo);
        Marshal.FreeHGlobal(window.Info);
        im.CloseConversation();
        Assert.False(window.IsDisposed);
        Application.DoEvents();
        // CloseConversation does not close the window at once. The window is disposed only after
        // DoEvents has processed the pending messages.
        Assert.True(window.IsDisposed);
    }
}
