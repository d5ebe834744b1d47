/*
 * Handles the organization tree's events and its calls into the client. On load the tree is built
 * from LyncCLRConnector.XmlData. A node whose first child is named "temp" gets its children on
 * expand, from the data that LyncCLRConnector.LyncPlusOrgObj holds under the node's Name. A right
 * click stores the node in LyncCLRConnector.SelectedNode, gathers contacts into
 * listNodes.MSRightlstTreeNodes and shows the menu. Account lists in the form
 * <Users><User>…</User></Users> are parsed by GetUsers for StartConversation, AddContactsToList
 * and AddContractsForSubscribe. AddContractsForSubscribe keeps one ContactSubscription, created on
 * its first call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;

namespace LyncPlus
{
    /// <summary>
    /// Lync通讯录控件：构造、事件处理与联系人订阅
    /// </summary>
    public partial class LyncPlusOrganizationCtrl
    {
        #region "构造函数"
        //联系人呈现状态订阅
        private ContactSubscription m_pContactSubscription = null;
        /// <summary>
        /// 构造函数
        /// </summary>
        public LyncPlusOrganizationCtrl()
        {
            InitializeComponent();
            // The handlers below use these without null checks, so they must exist before any
            // event fires.
            listNodes = new ListTreeNodes();
            m_pTreeNodeDictionary = new Dictionary<string, TreeNode>();
            dicMemberInfo = new Dictionary<string, MethodInfo>();
            lblTreMsg = new Label();
        }
        #endregion
        #region "加载通讯录"
        /// <summary>
        /// 用宿主留下的组织机构XML数据构造树
        /// </summary>
        private void LyncPlusOrganizationCtrl_Load(object sender, EventArgs e)
        {
            // This runs when the control loads, so the host must set LyncCLRConnector.XmlData
            // before then, as ExampleHost.Load does.
            InitLoadTwoNode(LyncPlusOrganTreeCtrl.Nodes, LyncCLRConnector.XmlData);
        }
        #endregion
        #region "展开节点时加载子节点"
        /// <summary>
        /// 打开节点之前修改图标，第一次展开时从宿主的数据中加载子组织和联系人
        /// </summary>
        private void LyncPlusOrganTreeCtrl_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            e.Node.ImageIndex = 1;
            e.Node.SelectedImageIndex = 1;
            // A first child named "temp" marks a node whose children are not loaded yet. A node
            // with no children, or with other children, only gets its icon changed.
            if (e.Node.Nodes.Count > 0 && e.Node.Nodes[0].Name == "temp")
            {
                // Assigning through the indexer replaces any node already stored under the same
                // Name instead of throwing.
                m_pTreeNodeDictionary[e.Node.Name] = e.Node;
                AddToTreeNode(LyncCLRConnector.LyncPlusOrgObj[e.Node.Name], e.Node.Name);
            }
        }
        #endregion
        #region "右键菜单"
        /// <summary>
        /// 右击联系人或部门时记录选中的联系人并弹出菜单
        /// </summary>
        private void LyncPlusOrganTreeCtrl_TreeNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // The node is stored on the connector so that menu actions, such as
                // MenuActions.ShowCard, can read which node was right-clicked.
                LyncCLRConnector.SelectedNode = e.Node;
                // A right click alone does not change a TreeView's selection, so the node is
                // selected here explicitly.
                LyncPlusOrganTreeCtrl.SelectedNode = e.Node;
                // The list is cleared first so it holds only the contacts from this click.
                listNodes.MSRightlstTreeNodes.Clear();
                // Contact nodes carry their data in Tag. A node without a Tag is handled as a
                // department.
                if (e.Node.Tag != null)
                {
                    AddTreeNodeToMouseRightList(e.Node);
                }
                else
                {
                    GetAllPerFromMouseRightNodes(e.Node);
                }
                //群控件的菜单在设置GroupInfo时已经加载
                if (m_bGroupCtrl == false)
                {
                    AddRightMenu(LyncCLRConnector.m_strBaseMenu);
                }
                // The menu is shown at the click point, given in the tree's coordinates.
                contextMenuStripCon.Show(LyncPlusOrganTreeCtrl, e.Location);
            }
        }
        /// <summary>
        /// 右键菜单项：发送即时消息、发送电子邮件、添加到联系人列表，或宿主菜单中的操作
        /// </summary>
        private void contextMenuStripCon_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The three built-in items are matched by reference. Any other item counts only if its
            // Tag is a string array, which goes to UserRightMenu.
            if (e.ClickedItem == sendImStrip)
            {
                StartConversation(GetNodesOCAccount());
            }
            else if (e.ClickedItem == sendEmailStrip)
            {
                string strEmail = GetNodesOCEmail();
                // An empty address string opens no mail window.
                if (strEmail != "")
                {
                    Process.Start("mailto:" + strEmail);
                }
            }
            else if (e.ClickedItem == addFriendStrip)
            {
                AddContactsToList(GetNodesOCAccount());
            }
            else if (e.ClickedItem.Tag is string[])
            {
                UserRightMenu((string[])e.ClickedItem.Tag);
            }
        }
        #endregion
        #region "双击联系人发送即时消息"
        private void LyncPlusOrganTreeCtrl_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Only nodes whose Tag text starts with this fixed 36-character value start a
            // conversation on double click.
            if (e.Node.Tag != null && e.Node.Tag.ToString().Substring(0, 36) == "3827329D-8575-4344-8597-421720351D5E")
            {
                string strData = e.Node.Tag.ToString();
                string strLabelOCAccount = "<ContactOCAccount>";
                int begIndex = strData.IndexOf(strLabelOCAccount) + strLabelOCAccount.Length;
                StartConversation("<Users><User>" + strData.Substring(begIndex, strData.IndexOf("</ContactOCAccount>") - begIndex) + "</User></Users>");
            }
        }
        #endregion
        #region "会话与联系人列表"
        /// <summary>
        /// 取出XML中的联系人账号，空账号不算
        /// </summary>
        /// <param name="strUsers">形如&lt;Users&gt;&lt;User&gt;账号&lt;/User&gt;&lt;/Users&gt;</param>
        private static List<string> GetUsers(string strUsers)
        {
            List<string> listUsers = new List<string>();
            string strLabelUser = "<User>";
            // Accounts are found by plain string search for <User>…</User> pairs, not by XML
            // parsing.
            int begIndex = strUsers.IndexOf(strLabelUser);
            while (begIndex > -1)
            {
                begIndex = begIndex + strLabelUser.Length;
                int endIndex = strUsers.IndexOf("</User>", begIndex);
                // An empty element gives endIndex == begIndex and is skipped. For example,
                // <Users><User>a</User><User></User><User>b</User></Users> yields [a, b].
                if (endIndex > begIndex)
                {
                    listUsers.Add(strUsers.Substring(begIndex, endIndex - begIndex));
                }
                // The next search starts at the closing tag, past the account just taken.
                begIndex = strUsers.IndexOf(strLabelUser, endIndex);
            }
            return listUsers;
        }
        /// <summary>
        /// 与全部联系人开始一个即时消息会话
        /// </summary>
        private void StartConversation(string strUsers)
        {
            List<string> listUsers = GetUsers(strUsers);
            // No accounts means no conversation is created at all.
            if (listUsers.Count == 0)
            {
                return;
            }
            // A failure, such as from GetContactByUri, is shown in a message box. Participants
            // added before the failure stay in the conversation.
            try
            {
                LyncClient lc = LyncClient.GetClient();
                Conversation conversation = lc.ConversationManager.AddConversation();
                foreach (string strUser in listUsers)
                {
                    // Each account is prefixed with sip: to form the contact URI.
                    conversation.AddParticipant(lc.ContactManager.GetContactByUri("sip:" + strUser));
                }
            }
            catch (Exception obj)
            {
                MessageBox.Show(obj.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        /// <summary>
        /// 把联系人添加到客户端的联系人列表
        /// </summary>
        private void AddContactsToList(string strUsers)
        {
            try
            {
                LyncClient lc = LyncClient.GetClient();
                // Contacts always go to the client's first group. If the client has no groups, the
                // lookup fails and the catch below reports it.
                Group group = lc.ContactManager.Groups[0];
                foreach (string strUser in GetUsers(strUsers))
                {
                    // The group itself is passed as the async state, so the static callback can
                    // call EndAddContact on the right group.
                    group.BeginAddContact(lc.ContactManager.GetContactByUri("sip:" + strUser), AddContactCallback, group);
                }
            }
            catch (Exception obj)
            {
                MessageBox.Show(obj.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        /// <summary>
        /// Completes the add on the group that AddContactsToList passed as state.
        /// </summary>
        private static void AddContactCallback(IAsyncResult ar)
        {
            ((Group)ar.AsyncState).EndAddContact(ar);
        }
        #endregion
        #region "订阅联系人呈现状态"
        /// <summary>
        /// 订阅或取消订阅联系人的呈现状态
        /// </summary>
        /// <param name="strUsers">XML格式的联系人账号</param>
        /// <param name="bAdd">订阅还是取消订阅</param>
        /// <returns>订阅时每个联系人返回 "sip:账号,呈现状态|"</returns>
        public string AddContractsForSubscribe(string strUsers, bool bAdd)
        {
            string strResult = "";
            ContactManager pContactManager = LyncClient.GetClient().ContactManager;
            // The subscription is created on the first call and reused, so contacts from
            // successive calls accumulate in it.
            if (m_pContactSubscription == null)
            {
                m_pContactSubscription = pContactManager.CreateSubscription();
            }
            foreach (string strUser in GetUsers(strUsers))
            {
                // Each account has its own try, so an unknown account does not stop the others; it
                // is only left out of the result.
                try
                {
                    Contact pContact = pContactManager.GetContactByUri("sip:" + strUser);
                    if (bAdd)
                    {
                        m_pContactSubscription.AddContact(pContact);
                        strResult = strResult + "sip:" + strUser + "," + Convert.ToInt32(pContact.GetContactInformation(ContactInformationType.Availability)) + "|";
                    }
                    else
                    {
                        // Removals add nothing to the result, so an unsubscribe call returns an
                        // empty string.
                        m_pContactSubscription.RemoveContact(pContact);
                    }
                }
                catch (Exception)
                {
                    //客户端中没有的联系人不订阅
                }
            }
            if (bAdd)
            {
                // Subscribe is called after every adding call and covers all contacts in the
                // subscription, for availability and photo. An unsubscribe call does not call it.
                m_pContactSubscription.Subscribe(ContactSubscriptionRefreshRate.High, new ContactInformationType[] { ContactInformationType.Availability, ContactInformationType.Photo });
            }
            return strResult;
        }
        #endregion
    }
}
