/*
 * Checks that the main window base class routes host messages to its overridable methods. It also
 * checks that the org control and the connector keep their registrations and shared data, that the
 * connector follows each conversation's participants, and that UCExtManager raises its events.
 * RecordingMainUI overrides the three handlers so that their arguments are logged in call order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LyncPlus;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using TangramCLR;
using Xunit;

public class MainWindowTests
{
    class RecordingMainUI : LyncMainUICtrl
    {
        public List<string> Calls = new List<string>();
        public override void UpdateGroupInfo() { Calls.Add("UpdateGroupInfo"); }
        public override void AsynNotify(string strData) { Calls.Add(strData); }
        public override void ContactInformationChanged(int Availability, string PresenceInfo, string DisplayName, string SipCount)
        {
            Calls.Add(Availability + PresenceInfo + DisplayName + SipCount);
        }
    }

    [Fact]
    public unsafe void MainWindowBaseHandsOnTheHostsMessages()
    {
        RecordingMainUI ui = new RecordingMainUI();
        Host.Send(ui, 0x1471, IntPtr.Zero, IntPtr.Zero);
        LyncCLRConnector.XmlData = "<Org/>";
        // Message 0x1475 hands the current XmlData to AsynNotify and then sets XmlData to an empty
        // string.
        Host.Send(ui, 0x1475, IntPtr.Zero, IntPtr.Zero);
        Assert.Equal("", LyncCLRConnector.XmlData);
        fixed (char* presence = "在线", name = "张三", sip = "sip:zhangsan@lyncplus.test")
        {
            PresenceInfo info = new PresenceInfo { iPeer = 3500, pPresence = presence, pDisplayName = name, pSipCount = sip };
            Host.Send(ui, 0x1575, IntPtr.Zero, (IntPtr)(&info));
            info.iPeer = 0x6844;
            // The second send, with iPeer 0x6844, adds nothing to Calls. Only the 3500 message
            // reaches ContactInformationChanged, whose arguments are joined in the order
            // availability, presence, name, URI.
            Host.Send(ui, 0x1575, IntPtr.Zero, (IntPtr)(&info));
        }
        Assert.Equal(new[] { "UpdateGroupInfo", "<Org/>", "3500在线张三sip:zhangsan@lyncplus.test" }, ui.Calls);
    }

    [Fact]
    public void OrgCtrlRegistersItselfAndKeepsTheFirstValueOfEachKey()
    {
        LyncPlusOrgCtrl org = new LyncPlusOrgCtrl();
        // Constructing the org control registers it as the connector's static LyncPlusOrgObj.
        Assert.Same(org, LyncCLRConnector.LyncPlusOrgObj);
        org["11"] = "first";
        org["11"] = "second";
        org.set_UIScript("menu", "first");
        org.set_UIScript("menu", "second");
        Assert.Equal("first", org["11"]);
        Assert.Equal("first", org.get_UIScript("menu"));
        Assert.Equal("", org["none"]);
        // Both the indexer and UIScript keep the first value stored for a key and return "" for a
        // missing key.
        Assert.Equal("", org.get_UIScript("none"));
    }

    [Fact]
    public void ConnectorSignsOutItsFrameAndReleasesWhatItMadeWhenDestroyed()
    {
        TangramFrame frame = new TangramFrame();
        frame.Attach(true);
        LyncCLRConnector connector = new LyncCLRConnector();
        connector.SignOut();
        // With no m_pOuterHostFrame set, SignOut leaves the frame attached. Once the field is set,
        // SignOut detaches the frame.
        Assert.True(frame.IsAttached);
        connector.m_pOuterHostFrame = frame;
        connector.SignOut();
        Assert.False(frame.IsAttached);
        Assert.Same(TangramManager.GetTangramManager(), connector.TangramManager);
        LyncActionMenuObj action = new LyncActionMenuObj();
        connector.m_pLyncActionMenuObjDictionary["card"] = action;
        using (Form form = new Form())
        {
            form.Controls.Add(connector);
            form.Show();
        }
        // Showing and then disposing the form destroys the connector's handle, and that empties
        // the action menu dictionary.
        Assert.Empty(connector.m_pLyncActionMenuObjDictionary);
    }

    [Fact]
    public void ConnectorHooksEachConversationsParticipantsUntilTheConversationEnds()
    {
        // Just constructing a connector hooks the client's conversation events, even though the
        // instance is not kept.
        new LyncCLRConnector();
        LyncClient client = LyncClient.GetClient();
        Conversation conversation = client.ConversationManager.AddConversation();
        Participant zhangsan = conversation.AddParticipant(client.ContactManager.AddContact("sip:zhangsan@lyncplus.test"));
        conversation.AddParticipant(client.ContactManager.AddContact("sip:lisi@lyncplus.test"));
        InstantMessageModality im = (InstantMessageModality)zhangsan.Modalities[ModalityTypes.InstantMessage];
        Assert.NotNull(Host.Field<Delegate>(im, "InstantMessageReceived"));
        conversation.End();
        // Each participant's InstantMessageReceived is hooked when the participant is added.
        // Ending the conversation clears it, and clears the conversation's ParticipantAdded
        // handler too.
        Assert.Null(Host.Field<Delegate>(im, "InstantMessageReceived"));
        Assert.Null(Host.Field<Delegate>(conversation, "ParticipantAdded"));
    }

    [Fact]
    public void ExtensionEventsReachTheirHandlersUntilRemoved()
    {
        UCExtManager manager = new UCExtManager();
        List<string> calls = new List<string>();
        UCExtManager.ConnectMessenger connect = m => calls.Add("connect " + m);
        UCExtManager.UCApplicationExit exit = () => calls.Add("exit");
        UCExtManager.UCCommandNotify command = (c, h, v) => calls.Add(c + " " + v);
        UCExtManager.UC_Signin signin = (n, u) => calls.Add(n + " " + u);
        UCExtManager.UC_Signout signout = () => calls.Add("signout");
        manager.OnConnectMessenger += connect;
        manager.OnUCApplicationExit += exit;
        manager.OnUCCommandNotify += command;
        manager.OCOnSignin += signin;
        manager.OCOnSingnout += signout;
        // Every event fires in both rounds, but the handlers are removed at the end of the first
        // round, so calls holds each entry only once.
        for (int round = 0; round < 2; round++)
        {
            manager.Fire_OnConnectMessenger("client");
            manager.Fire_OnUCApplicationExit();
            manager.Fire_OnUCCommandNotify("IMWindowClass", IntPtr.Zero, (IntPtr)10000);
            manager.Fire_OnSignin("张三", "sip:zhangsan@lyncplus.test");
            manager.Fire_OnSingnout();
            manager.OnConnectMessenger -= connect;
            manager.OnUCApplicationExit -= exit;
            manager.OnUCCommandNotify -= command;
            manager.OCOnSignin -= signin;
            manager.OCOnSingnout -= signout;
        }
        Assert.Equal(new[] { "connect client", "exit", "IMWindowClass 10000", "张三 sip:zhangsan@lyncplus.test", "signout" }, calls);
        // PhoneNumberSwitch returns this tel URI unchanged.
        Assert.Equal("tel:+8613900000001", manager.PhoneNumberSwitch("tel:+8613900000001"));
    }
}
