/*
 * Drives the organization address book control through its tree view, context menu and window
 * messages. It reads the control's private fields and calls its protected handlers by reflection
 * through Host. Most tests load the example data with Host.ShowAddressBook before the control is
 * shown. Two tests set LyncCLRConnector.XmlData directly and then show the control themselves, so
 * the control reads that string instead. The helpers turn node and contact collections into
 * arrays, so xUnit can compare them in order, and raise right clicks and menu clicks the way
 * WinForms would.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using LyncPlus;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Xunit;

public class AddressBookTests
{
    static string[] Texts(TreeNodeCollection nodes)
    {
        return nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
    }

    static string[] Uris(System.Collections.Generic.IEnumerable<Contact> contacts)
    {
        return contacts.Select(c => c.Uri).ToArray();
    }

    /// <summary>
    /// listNodes holds the node lists the control gathers: lstTreeNodes when a node is checked, and
    /// MSRightlstTreeNodes on a right click.
    /// </summary>
    static ListTreeNodes Lists(LyncPlusOrganizationCtrl book)
    {
        return Host.Field<ListTreeNodes>(book, "listNodes");
    }

    static void RightClick(TreeView tree, TreeNode node)
    {
        // Invokes the TreeView's protected OnNodeMouseClick, so the control's NodeMouseClick
        // handler runs as it would for a right click at (10,10), without a real mouse.
        Host.Call(tree, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(node, MouseButtons.Right, 1, 10, 10));
    }

    static void Click(LyncPlusOrganizationCtrl book, string text)
    {
        ContextMenuStrip menu = Host.Field<ContextMenuStrip>(book, "contextMenuStripCon");
        // First throws if no item has this text, so a renamed menu entry fails the test here
        // instead of clicking nothing.
        ToolStripItem item = menu.Items.Cast<ToolStripItem>().First(i => i.Text == text);
        // Calls the control's ItemClicked handler directly, with the menu as sender, just as the
        // event would.
        Host.Call(book, "contextMenuStripCon_ItemClicked", menu, new ToolStripItemClickedEventArgs(item));
    }

    static Conversation LastConversation()
    {
        // Relies on the conversation list keeping creation order, so the conversation a click just
        // started is the last one.
        return LyncClient.GetClient().ConversationManager.Conversations.Last();
    }

    [Fact]
    public void LoadsTheDirectoryTheHostLeft()
    {
        using (Form form = new Form())
        {
            TreeView tree = Host.Tree(Host.ShowAddressBook(form));
            // At first only the top-level organizations are in the tree. Their children are filled
            // in when they are expanded.
            Assert.Equal(new[] { "总部", "分公司" }, Texts(tree.Nodes));
            TreeNode hq = tree.Nodes["1"];
            Assert.Equal(new[] { "研发部", "市场部", "张三", "李四" }, Texts(hq.Nodes));
            // A department that has not been expanded holds one child named "temp", which acts as
            // a placeholder until the department is expanded.
            Assert.Equal("temp", hq.Nodes["11"].Nodes[0].Name);
            // The Tag of a contact node is a string that starts with a fixed identifier, a comma
            // and the contact's ContactOCAccount XML. StartsWith checks only that prefix.
            Assert.StartsWith("3827329D-8575-4344-8597-421720351D5E,<ContactOCAccount>zhangsan@", (string)hq.Nodes["c1"].Tag);
        }
    }

    [Fact]
    public void BrokenDirectoryEndsInTheCodesMessage()
    {
        // The XML is cut off, so parsing it fails when the control is shown, and the control
        // reports its fixed message in a modal box.
        LyncCLRConnector.XmlData = "<Org><OrgId>1</OrgId>|";
        using (Form form = new Form())
        {
            form.Controls.Add(new LyncPlusOrganizationCtrl());
            // form.Show is passed as the action, so the box opens inside CloseMessageBox, whose
            // timer closes it and returns its text.
            Assert.Equal("Corporate address book failed to initialize!", Host.CloseMessageBox(form.Show));
        }
    }

    [Fact]
    public void GroupControlReadsItsMembersAndBuildsTheGroupMenu()
    {
        // With IsGroupCtrl set, the control reads XmlData as a flat run of Con elements and lists
        // them under the first root node instead of building the organization tree.
        LyncCLRConnector.XmlData = "<Con><ConOCAccount>zhangsan@lyncplus.test</ConOCAccount><ConName>张三</ConName></Con><Con><ConOCAccount>lisi@lyncplus.test</ConOCAccount><ConName>李四</ConName></Con>";
        LyncCLRConnector.m_strGroupMenu = "<Action><Show>退出群</Show><Class>G,A</Class><DoSomeThing>Quit</DoSomeThing><Error>E</Error><Image>quit.png</Image></Action>";
        using (Form form = new Form())
        {
            LyncPlusOrganizationCtrl book = new LyncPlusOrganizationCtrl { IsGroupCtrl = true };
            form.Controls.Add(book);
            form.Show();
            Assert.Equal(new[] { "张三", "李四" }, Texts(Host.Tree(book).Nodes[0].Nodes));
            // Once GroupInfo is set, the action from m_strGroupMenu shows up as the fourth menu
            // item, at index 3.
            book.GroupInfo = "1";
            ToolStripItem item = Host.Field<ContextMenuStrip>(book, "contextMenuStripCon").Items[3];
            Assert.Equal("退出群", item.Text);
            // The Show value becomes the item's text. The Tag is an array of the Class,
            // DoSomeThing and Error values, in that order.
            Assert.Equal(new[] { "G,A", "Quit", "E" }, (string[])item.Tag);
        }
    }

    [Fact]
    public void ExpandingADepartmentLoadsItsPeopleFromTheHostsMap()
    {
        using (Form form = new Form())
        {
            TreeNode hq = Host.Tree(Host.ShowAddressBook(form)).Nodes["1"];
            // Expanding sets the node's image index to 1, and collapsing it below sets it back to
            // 0.
            hq.Expand();
            Assert.Equal(1, hq.ImageIndex);
            TreeNode rd = hq.Nodes["11"];
            rd.Expand();
            // Expanding puts the sub-departments first and the people after them, in place of the
            // placeholder.
            Assert.Equal(new[] { "测试组", "孙七", "周八" }, Texts(rd.Nodes));
            // Sub-departments come with their own placeholder, so they are also filled in only
            // when expanded.
            Assert.Equal("temp", rd.Nodes["111"].Nodes[0].Name);
            hq.Collapse();
            Assert.Equal(0, hq.ImageIndex);
        }
    }

    [Fact]
    public void ContactsInViewAreSubscribedWithPresenceIconsAndDroppedWhenTheyLeave()
    {
        using (Form form = new Form())
        {
            LyncPlusOrganizationCtrl book = Host.ShowAddressBook(form);
            TreeNode hq = Host.Tree(book).Nodes["1"];
            hq.Expand();
            Host.Tree(book).Nodes["2"].Expand();
            ContactSubscription subscription = Host.Field<ContactSubscription>(book, "m_pContactSubscription");
            // Expanding subscribes the contacts now in view: the two in organization 1, then the
            // one in organization 2, in the order they were expanded.
            Assert.Equal(new[] { "sip:zhangsan@lyncplus.test", "sip:lisi@lyncplus.test", "sip:wangwu@lyncplus.test" }, Uris(subscription.Contacts));
            // Online with a photo, busy with the placeholder.
            Assert.Equal("sip:zhangsan@lyncplus.test0", hq.Nodes["c1"].ImageKey);
            // An image key is the contact's SIP URI followed by a digit that picks the presence
            // image.
            Assert.Equal("sip:lisi@lyncplus.test2", hq.Nodes["c2"].ImageKey);
            hq.Collapse();
            // Collapsing unsubscribes the contacts it hides, which leaves only organization 2's
            // contact.
            Assert.Equal(new[] { "sip:wangwu@lyncplus.test" }, Uris(subscription.Contacts));
        }
    }

    [Fact]
    public unsafe void PresenceMessageShowsTheContactsNewAvailability()
    {
        using (Form form = new Form())
        {
            LyncPlusOrganizationCtrl book = Host.ShowAddressBook(form);
            TreeNode hq = Host.Tree(book).Nodes["1"];
            hq.Expand();
            // fixed pins the strings so the PresenceInfo struct can hold raw char pointers. They
            // stay pinned while Host.Send handles the message synchronously.
            fixed (char* presence = "忙碌", name = "张三", sip = "sip:zhangsan@lyncplus.test")
            {
                PresenceInfo info = new PresenceInfo { iPeer = 6500, pPresence = presence, pDisplayName = name, pSipCount = sip };
                // The struct's address goes in lParam. After this message, zhangsan's key ends in
                // 2, where it ended in 0 right after the expand.
                Host.Send(book, 0x1575, IntPtr.Zero, (IntPtr)(&info));
            }
            Assert.Equal("sip:zhangsan@lyncplus.test2", hq.Nodes["c1"].ImageKey);
        }
    }

    [Fact]
    public void CheckingADepartmentListsItsContacts()
    {
        using (Form form = new Form())
        {
            LyncPlusOrganizationCtrl book = Host.ShowAddressBook(form);
            TreeNode hq = Host.Tree(book).Nodes["1"];
            // Checking an organization gathers only its contact nodes, c1 and c2, not departments
            // 11 and 12, and gives them a font. Unchecking empties the list.
            hq.Checked = true;
            Assert.Equal(new[] { hq.Nodes["c1"], hq.Nodes["c2"] }, Lists(book).lstTreeNodes);
            Assert.NotNull(hq.Nodes["c1"].NodeFont);
            hq.Checked = false;
            Assert.Empty(Lists(book).lstTreeNodes);
        }
    }

    [Fact]
    public void RightClickSelectsTheContactsAndShowsTheHostsMenu()
    {
        using (Form form = new Form())
        {
            LyncPlusOrganizationCtrl book = Host.ShowAddressBook(form);
            TreeNode hq = Host.Tree(book).Nodes["1"];
            RightClick(Host.Tree(book), hq);
            // A right click records the node in the connector's static SelectedNode. It also
            // gathers the node's contacts and opens the menu.
            Assert.Same(hq, LyncCLRConnector.SelectedNode);
            Assert.Equal(new[] { hq.Nodes["c1"], hq.Nodes["c2"] }, Lists(book).MSRightlstTreeNodes);
            ContextMenuStrip menu = Host.Field<ContextMenuStrip>(book, "contextMenuStripCon");
            Assert.True(menu.Visible);
            Assert.Equal(new[] { "发送即时消息", "发送电子邮件", "添加到联系人列表", "查看名片" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
            // The Tag of the host's item holds a "type,assembly" name, the method to run and an
            // error text.
            Assert.Equal(new[] { "LyncPlusExample.MenuActions,LyncPlusExample", "ShowCard", "无法查看名片" }, (string[])menu.Items[3].Tag);
            // Closes the menu so it does not stay open into the next test.
            menu.Close();
        }
    }

    [Fact]
    public void MenuItemsStartAConversationAddToTheContactListAndRunTheHostsAction()
    {
        using (Form form = new Form())
        {
            LyncPlusOrganizationCtrl book = Host.ShowAddressBook(form);
            TreeNode zhangsan = Host.Tree(book).Nodes["1"].Nodes["c1"];
            RightClick(Host.Tree(book), zhangsan);
            // Each click acts on the contacts gathered by the right click above: it starts a
            // conversation, adds the contact to the first group, or opens a card titled with the
            // display name.
            Click(book, "发送即时消息");
            Assert.Equal(new[] { "sip:zhangsan@lyncplus.test" }, Uris(LastConversation().Participants.Select(p => p.Contact)));
            Click(book, "添加到联系人列表");
            Assert.Contains("sip:zhangsan@lyncplus.test", Uris(LyncClient.GetClient().ContactManager.Groups[0].Contacts));
            Click(book, "查看名片");
            Form card = Application.OpenForms.Cast<Form>().Single(f => f.Text == "名片: 张三");
            card.Close();
        }
    }

    [Fact]
    public void WithNothingSelectedTheMenuShowsItsMessageAndStartsNothing()
    {
        using (Form form = new Form())
        {
            LyncPlusOrganizationCtrl book = Host.ShowAddressBook(form);
            // Counting first lets the test prove that the failed click starts no conversation.
            int count = LyncClient.GetClient().ConversationManager.Conversations.Count;
            // Without an earlier right click no contact has been gathered, so the control shows
            // its not-found message instead.
            Assert.Equal("Contact was not found!", Host.CloseMessageBox(() => Click(book, "发送即时消息")));
            Assert.Equal(count, LyncClient.GetClient().ConversationManager.Conversations.Count);
        }
    }

    [Fact]
    public void DoubleClickingAContactStartsAConversationWithIt()
    {
        using (Form form = new Form())
        {
            TreeView tree = Host.Tree(Host.ShowAddressBook(form));
            Host.Call(tree, "OnNodeMouseDoubleClick", new TreeNodeMouseClickEventArgs(tree.Nodes["1"].Nodes["c2"], MouseButtons.Left, 2, 0, 0));
            Assert.Equal(new[] { "sip:lisi@lyncplus.test" }, Uris(LastConversation().Participants.Select(p => p.Contact)));
        }
    }

    [Fact]
    public void DraggingAContactCarriesItsAccountElseItsMobile()
    {
        using (Form form = new Form())
        {
            TreeView tree = Host.Tree(Host.ShowAddressBook(form));
            TreeNode branch = tree.Nodes["2"];
            // c3 carries its account. c4 falls back to its mobile number.
            Assert.Equal("wangwu@lyncplus.test", Host.Drag(tree, branch.Nodes["c3"]));
            Assert.Equal("13900000004", Host.Drag(tree, branch.Nodes["c4"]));
        }
    }

    [Fact]
    public void HoveringAContactShowsItsNoteLineAndLocation()
    {
        using (Form form = new Form())
        {
            TreeView tree = Host.Tree(Host.ShowAddressBook(form));
            TreeNode zhangsan = tree.Nodes["1"].Nodes["c1"];
            Host.Call(tree, "OnNodeMouseHover", new TreeNodeMouseHoverEventArgs(zhangsan));
            // The tooltip has three lines separated by CRLF: the note, then the labelled line and
            // location values.
            Assert.Equal("在开会\r\n个人签名: 8001\r\n位置: 北京", zhangsan.ToolTipText);
        }
    }

    [Fact]
    public void AddToGroupAnswerShowsTheCount()
    {
        using (Form form = new Form())
        {
            LyncPlusOrganizationCtrl book = Host.ShowAddressBook(form);
            book.AddToGroupName = "项目组";
            Assert.Equal("Successfully added 3  Members!", Host.CloseMessageBox(() => book.AddConToGroupResult = "3"));
            // The answer is either a count or "names,count". With names, the text goes on to say
            // who is already in the group named by AddToGroupName.
            Assert.Equal("Successfully added 1 Members!张三已在 项目组 群中！", Host.CloseMessageBox(() => book.AddConToGroupResult = "张三,1"));
        }
    }
}
