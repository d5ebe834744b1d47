/*
 * Shows a corporate address book as a checkable tree inside a Lync user control, building nodes
 * from tag-delimited text with IndexOf and Substring: InitLoadTwoNode fills the first two levels,
 * and AddToTreeNode later fills a branch and replaces its "temp" placeholder. Contact nodes carry
 * a fixed 36-character prefix in their Tag, followed by a comma and the contact's data, and the
 * other methods recognize contacts by that prefix. After each load, expand or collapse,
 * GetTreeVisibleNodes compares the contacts on screen with the previous set and calls AddConForSub
 * to subscribe or unsubscribe presence, while ContactInformationChanged repaints nodes with merged
 * presence-and-photo icons cached in imgState. Checked and right-clicked contacts are kept in
 * listNodes lists that feed the account and e-mail builders, and server-supplied context-menu
 * actions run through reflection with a static method cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;

namespace LyncPlus
{
    /// <summary>
    /// Lync通讯录控件
    /// </summary>
    public partial class LyncPlusOrganizationCtrl : LyncMainUICtrl
    {

        #region "成员变量"
        public static int mfState = 0;
        /// <summary>
        /// Static cache shared by every instance of the control. It maps the type-name part of a
        /// menu action's class string to the MethodInfo found by reflection, so UserRightMenu loads
        /// each assembly and type only once. It is not created in this class, so it must be
        /// assigned before the first menu action runs.
        /// </summary>
        public static Dictionary<string, MethodInfo> dicMemberInfo;
        //全部节点的状态
        private ListTreeNodes listNodes;
        /// <summary>
        /// Presence badge images, indexed by the slot that AddConForSub and
        /// ContactInformationChanged derive from an availability code; each badge becomes the left
        /// part of a merged contact icon.
        /// </summary>
        private ImageList imageListPresence;
        /// <summary>
        /// Holds downloaded contact photos under the same keys as the merged icons, plus a default
        /// photo at index 0 that AddConForSub falls back on when fetching a photo throws.
        /// </summary>
        private ImageList imageListTemp;
        private ImageList imageListPresence2;
        /// <summary>
        /// Image list bound to the tree. Index 0 serves as the organization icon and index 2 as the
        /// plain contact icon. Merged photo-plus-presence icons are appended under keys made of
        /// sip:, the account and the presence slot, e.g. sip:a@b2, and the same key serves as the
        /// cache check.
        /// </summary>
        private ImageList imgState;
        private ContextMenuStrip contextMenuStripCon;
        private ToolStripMenuItem sendImStrip;
        private ToolStripMenuItem sendEmailStrip;
        private ToolStripMenuItem addFriendStrip;
        private Label lblMSG;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Static flag written by GetAllNodesCheck and read by TreeNodeParentColorWhite. It is
        /// shared across instances and is reset to true after each read that finds a checked node.
        /// </summary>
        private static bool treeState = true;
        private bool m_bCheck;
        private bool m_bGroupCtrl = false;
        //获取当前层面在展开状态的最后一个节点
        public TreeNode LastExPandNode = null;
        private readonly Label lblTreMsg;
        private string m_strUrl;
        /// <summary>
        /// Contact nodes found in the visible band on the last GetTreeVisibleNodes pass; the list
        /// then becomes listNodes.beforeTreeNodes, the set that the next pass is compared against.
        /// </summary>
        public List<TreeNode> listVisNodes = null;
        /// <summary>
        /// One lookup holds two kinds of key: branch tags that AddToTreeNode consumes when the
        /// server answers, and sip:account keys of subscribed contacts that
        /// ContactInformationChanged uses to find the node to repaint. Only the first node
        /// registered for an account is kept under its key.
        /// </summary>
        private Dictionary<string, TreeNode> m_pTreeNodeDictionary = null;
        //通讯录控件
        private LyncPlusOrganizationTreeCtrl LyncPlusOrganTreeCtrl;
        private string addToGroupName;
        private string m_strGroupID;
        private string m_strGroupUrl;
        int iCount = 0;

        /// <summary>
        /// 设置当前通讯录是否是群控件
        /// </summary>
        public bool IsGroupCtrl
        {
            // Read by InitLoadTwoNode: when true the data is read as a flat member list under one
            // root instead of an organization tree, so this must be set before loading.
            get { return m_bGroupCtrl; }
            set { m_bGroupCtrl = value; }
        }
        /// <summary>
        /// 添加群时记录添加群名称
        /// </summary>
        public string AddToGroupName
        {
            get { return addToGroupName; }
            set { addToGroupName = value; }
        }
        private string addConToGroupResult;
        /// <summary>
        /// 添加联系人到群
        /// </summary>
        public string AddConToGroupResult
        {
            get { return addConToGroupResult; }
            set 
            {
                addConToGroupResult = value;
                // Any non-empty value is reported at once together with the current
                // AddToGroupName, so AddToGroupName has to be set before this property. An empty
                // string is only stored.
                if (value != "")
                {
                    ReturnaddToGroup(value, this.AddToGroupName);
                }
            }
        }
        private string groupInfo;

        public string GroupInfo
        {
            get { return groupInfo; }
            set 
            {
                groupInfo = value;
                // Any value other than empty or "0", null included, rebuilds the context menu from
                // LyncCLRConnector.m_strGroupMenu; the value itself is only stored, not parsed.
                if (value != "" && value != "0")
                {
                    LoadGroupMenu();
                }
            }
        }

        /// <summary>
        /// 订阅列表
        /// </summary>
        public List<TreeNode> SubscriptedContact
        {
            get
            {
                // Returns the live list held by listNodes, so AddToTreeNode reads exactly the
                // entries that AddConForSub adds and removes.
                return listNodes.lstSubscibe;
            }
        }

        #endregion
        #region "加载数据并绑定控件"
        /// <summary>
        /// 加载数据并绑定控件
        /// </summary>
        /// <param name="InitTreeNode">树的节点集合</param>
        /// <param name="strData">组织机构的XML数据</param>
        public void InitLoadTwoNode(TreeNodeCollection InitTreeNode, string strData)
        {
            // Builds the first two levels of the tree from a tag-delimited string. The string
            // holds the top-level <Org> blocks, then a "|" separator, then one numbered section
            // per top-level organization: <1> for the first, <2> for the second, and so on. Each
            // section lists child <Org> blocks followed by <Con> blocks. Any parse failure lands
            // in the catch at the end, which shows one message and leaves the nodes already added.
            try
            {
                int begIndex = 0;
                string beforUrl;
                //初始化用的实体类，利用这个类来构造一个树节点
                List<OrganizationDM> listInitOrg;
                OrganizationDM perOrg;
                int begIndexOrgId;
                //组织机构关键字
                string strOrgLabelId = "<OrgId>";
                string strOrgLabelParentId = "<OrgParentId>";
                string strOrgLabelOrgName = "<OrgName>";
                int intColonIndex;
                string strContactLabelId;
                string strContactLabelnName;
                string strContactLabelInfo;
                //获取绑定的组织机构XML数据
                int orgIndex;
                string orgUrl;
                string orgStrUrl;
                int i, j;
                string strOrgId;
                string lastUrl;
                //如果是群控件
                if (m_bGroupCtrl == true)
                {
                    // In group mode the string is a flat run of <Con> entries, each with
                    // <ConOCAccount> and <ConName>. Each becomes a child node keyed by the account
                    // and labelled with the name, or with the account when the name is empty.
                    // Empty data returns without adding even the root.
                    if (strData != "")
                    {
                        int index, indexEnd;
                        string strConOCAccount = "<ConOCAccount>";
                        string strUser = "<Con>";
                        string strConName = "<ConName>";
                        // Members are added under Nodes[0], which is this new root only when the
                        // tree was empty; on a tree that already has roots they go under its first
                        // existing root.
                        LyncPlusOrganTreeCtrl.Nodes.Add("Test Group");
                        index = 0;
                        while (strData.IndexOf("<Con>") > -1)
                        {
                            begIndex = strData.IndexOf("<ConOCAccount>");
                            // indexEnd is the distance from the opening tag to the closing tag, so
                            // subtracting the tag length leaves the content length. For
                            // "<ConOCAccount>ab</ConOCAccount>" at position 0 the opening tag is
                            // 14 characters, the closing tag starts at 16, and Substring(14, 2)
                            // gives "ab".
                            indexEnd = strData.IndexOf("</ConOCAccount>") - begIndex;
                            string user = strData.Substring(strConOCAccount.Length + begIndex, indexEnd - strConOCAccount.Length);
                            begIndex = strData.IndexOf("<ConName>");
                            int indexUser = strData.IndexOf("</ConName>") - begIndex;
                            string name = strData.Substring(strConName.Length + begIndex, indexUser - strConName.Length);
                            if (name == "")
                            {
                                LyncPlusOrganTreeCtrl.Nodes[0].Nodes.Add(user, user);
                            }
                            else
                            {
                                LyncPlusOrganTreeCtrl.Nodes[0].Nodes.Add(user, name);
                            }
                            // Cutting the text just past the current </Con> lets the next pass of
                            // IndexOf calls find the following entry; the loop ends when no <Con>
                            // remains.
                            strData = strData.Substring(strData.IndexOf("</Con>") + strUser.Length);
                            ++index;
                        }
                    }
                    return;
                }
                // listInitOrg keeps the top-level organizations in the order they appear, because
                // the position k of an organization in this list selects its numbered section
                // <k+1> below.
                listInitOrg = new List<OrganizationDM>();
                string prOrg = "<Org>";
                //组织机构关键字
                strOrgLabelId = "<OrgId>";
                strOrgLabelParentId = "<OrgParentId>";
                strOrgLabelOrgName = "<OrgName>";
                //联系人关键字
                strContactLabelId = "<ContactId>";
                strContactLabelnName = "<ContactName>";
                strContactLabelInfo = "<ConInfo>";
                
                if (strData != "")
                {
                    // The loading label is hidden only when data arrived; with an empty string the
                    // tree stays empty and the label stays visible.
                    lblMSG.Visible = false;
                    //查找关键字索引值
                    begIndex = strData.IndexOf("<Org>");
                    intColonIndex = 0;
                    while (begIndex > -1 && begIndex < strData.IndexOf("|"))//一级组织机构的索引值小于组织机构与人员的分割符
                    {
                        // Each block's fields come from the first tag occurrences in the remaining
                        // text, so the cut after each </Org> is what moves the parser to the next
                        // block. The loop stops at the first <Org> that lies after the "|"
                        // separator.
                        begIndexOrgId = strData.IndexOf("<OrgId>");
                        perOrg = new OrganizationDM();
                        intColonIndex = strData.IndexOf("</OrgId>") - begIndexOrgId;
                        perOrg.OrgId = strData.Substring(strOrgLabelId.Length + begIndexOrgId, intColonIndex - strOrgLabelId.Length);
                        begIndexOrgId = strData.IndexOf("<OrgParentId>");
                        intColonIndex = strData.IndexOf("</OrgParentId>") - begIndexOrgId;
                        perOrg.OrgParentId = strData.Substring(strOrgLabelParentId.Length + begIndexOrgId, intColonIndex - strOrgLabelParentId.Length);
                        begIndexOrgId = strData.IndexOf("<OrgName>");
                        intColonIndex = strData.IndexOf("</OrgName>") - begIndexOrgId;
                        perOrg.OrgName = strData.Substring(strOrgLabelOrgName.Length + begIndexOrgId, intColonIndex - strOrgLabelOrgName.Length);
                        //添加节点
                        InitTreeNode.Add(perOrg.OrgId, perOrg.OrgName, 0);
                        //设置选中图标
                        InitTreeNode[perOrg.OrgId].SelectedImageIndex = 0;
                        strData = strData.Substring(strData.IndexOf("</Org>") + prOrg.Length);
                        listInitOrg.Add(perOrg);
                        ++intColonIndex;
                        begIndex = strData.IndexOf("<Org>");
                    }
                }
             
                //初始化添加顶级节点
                //循环二级组织机构列表
                if (listInitOrg.Count > 0 && strData.IndexOf("|") > -1)
                {
                    //循环树的一级节点标识
                    for (orgIndex = 0; orgIndex < listInitOrg.Count; orgIndex++)
                    {
                        // j and i are the 1-based markers of this section and the next one. With
                        // three top-level organizations, the second (orgIndex 1) reads between <2>
                        // and <3>, and the third finds no <4>, so the else branch reads from <3>
                        // to the end of the string. An organization whose marker is absent gets no
                        // children.
                        j = orgIndex + 1;
                        if (strData.Contains("<" + j + ">"))
                        {
                            i = orgIndex + 2;
                            if (strData.Contains("<" + i + ">"))
                            {
                                beforUrl = "<" + j + ">";
                                begIndex = strData.IndexOf("<" + j + ">");
                                intColonIndex = strData.IndexOf("<" + i + ">") - begIndex;
                                // orgUrl holds only the text between the two markers, so the loops
                                // below cannot run into another organization's section.
                                orgUrl = strData.Substring(beforUrl.Length + begIndex, intColonIndex - beforUrl.Length);
                                int index = 0;
                                //进行xml读取
                                while (orgUrl.IndexOf("<Org>") > -1)
                                {
                                    // Child organizations are added first, each under its
                                    // top-level node with a "temp" child reading "Please wait,
                                    // Loading...". That child gives the node an expander so the
                                    // branch can be filled later through AddToTreeNode, which
                                    // removes it. If two children share an id, the key indexer
                                    // finds the first one.
                                    begIndex = orgUrl.IndexOf("<OrgId>");
                                    int indexLower = orgUrl.IndexOf("</OrgId>") - begIndex;
                                    //获取节点ID
                                    string strId = orgUrl.Substring(strOrgLabelId.Length + begIndex, indexLower - strOrgLabelId.Length);
                                    begIndex = orgUrl.IndexOf("<OrgName>");
                                    indexLower = orgUrl.IndexOf("</OrgName>") - begIndex;
                                    //获取文本
                                    string strName = orgUrl.Substring(strOrgLabelOrgName.Length + begIndex, indexLower - strOrgLabelOrgName.Length);
                                    //添加到指定节点上
                                    InitTreeNode[listInitOrg[orgIndex].OrgId].Nodes.Add(strId, strName, 0).Nodes.Add("temp", "Please wait,  Loading...");
                                    //设置选中图标
                                    InitTreeNode[listInitOrg[orgIndex].OrgId].Nodes[strId].SelectedImageIndex = 0;
                                    // Together these two cuts skip the six characters of </Org>:
                                    // one here and five more, the length of <Org>, on the next
                                    // line.
                                    lastUrl = orgUrl.Substring(orgUrl.IndexOf("</Org>") + 1);
                                    orgUrl = lastUrl.Substring(prOrg.Length);
                                    ++index;
                                }
                                //读取剩余的XML
                                //根据完成标识取子节点
                                int num = 0;
                                // Contacts must follow the child organizations in a section: the
                                // organization loop cuts the text at each </Org>, so a <Con>
                                // placed before an <Org> would be dropped with it.
                                while (orgUrl.IndexOf("<Con>") > -1)
                                {
                                    begIndex = orgUrl.IndexOf("<ContactId>");
                                    int indexLower = orgUrl.IndexOf("</ContactId>") - begIndex;
                                    //获取联系人ID
                                    string strId = orgUrl.Substring(strContactLabelId.Length + begIndex, indexLower - strContactLabelId.Length);
                                    begIndex = orgUrl.IndexOf("<ContactName>");
                                    indexLower = orgUrl.IndexOf("</ContactName>") - begIndex;
                                    //获取联系人的姓名
                                    string strName = orgUrl.Substring(strContactLabelnName.Length + begIndex, indexLower - strContactLabelnName.Length);
                                    // <ConInfo> is kept whole in the contact's Tag after the
                                    // 36-character marker and a comma. Later code reads
                                    // <ContactOCAccount>, <ContactEmail> and <ContactMobile> out
                                    // of that text, so ConInfo is expected to carry those tags.
                                    begIndex = orgUrl.IndexOf("<ConInfo>");
                                    indexLower = orgUrl.IndexOf("</ConInfo>") - begIndex;
                                    //获取联系人的Info
                                    string strInfo = orgUrl.Substring(strContactLabelInfo.Length + begIndex, indexLower - strContactLabelInfo.Length);
                                    //加载到指定的树节点
                                    InitTreeNode[listInitOrg[orgIndex].OrgId].Nodes.Add(strId, strName, 2);
                                    //设置人员图标
                                    InitTreeNode[listInitOrg[orgIndex].OrgId].Nodes[strId].SelectedImageIndex = 2;
                                    //自定义节点数据
                                    InitTreeNode[listInitOrg[orgIndex].OrgId].Nodes[strId].Tag = "3827329D-8575-4344-8597-421720351D5E," + strInfo;
                                    // The +6 skips exactly the six characters of </Con>.
                                    orgUrl = orgUrl.Substring(orgUrl.IndexOf("</Con>") + 6);
                                    ++num;
                                }
                            }
                            else
                            {
                                //最后一个一级节点，读取剩余的全部数据
                                lastUrl = "<" + j + ">";
                                // The last section has no following marker, so it runs from just
                                // after <j> to the end of the string.
                                orgStrUrl = strData.Substring(strData.IndexOf("<" + j + ">") + lastUrl.Length);
                                int index = 0;
                                while (orgStrUrl.IndexOf("<Org>") > -1)
                                {
                                    begIndex = orgStrUrl.IndexOf("<OrgId>");
                                    int indexLower = orgStrUrl.IndexOf("</OrgId>") - begIndex;
                                    //获取节点ID
                                    strOrgId = orgStrUrl.Substring(strOrgLabelId.Length + begIndex, indexLower - strOrgLabelId.Length);
                                    begIndex = orgStrUrl.IndexOf("<OrgName>");
                                    indexLower = orgStrUrl.IndexOf("</OrgName>") - orgStrUrl.IndexOf("<OrgName>");
                                    //获取节点的文本
                                    string strName = orgStrUrl.Substring(strOrgLabelOrgName.Length + begIndex, indexLower - strOrgLabelOrgName.Length);
                                    //添加到指定节点上
                                    InitTreeNode[listInitOrg[orgIndex].OrgId].Nodes.Add(strOrgId, strName, 0).Nodes.Add("temp", "Please wait,  Loading...");
                                    InitTreeNode[listInitOrg[orgIndex].OrgId].Nodes[strOrgId].SelectedImageIndex = 0;
                                    orgStrUrl = orgStrUrl.Substring(orgStrUrl.IndexOf("</Org>") + 6);
                                    ++index;
                                }
                                //根据完成标识取子节点
                                int num = 0;
                                while (orgStrUrl.IndexOf("<Con>") > -1)
                                {
                                    //获取联系人ID
                                    begIndex = orgStrUrl.IndexOf("<ContactId>");
                                    int indexLower = orgStrUrl.IndexOf("</ContactId>") - begIndex;
                                    string strId = orgStrUrl.Substring(strContactLabelId.Length + begIndex, indexLower - strContactLabelId.Length);
                                    begIndex = orgStrUrl.IndexOf("<ContactName>");
                                    indexLower = orgStrUrl.IndexOf("</ContactName>") - begIndex;
                                    //获取联系人的姓名
                                    string strName = orgStrUrl.Substring(strContactLabelnName.Length + begIndex, indexLower - strContactLabelnName.Length);
                                    begIndex = orgStrUrl.IndexOf("<ConInfo>");
                                    indexLower = orgStrUrl.IndexOf("</ConInfo>") - begIndex;
                                    //获取联系人的Info
                                    string strInfo = orgStrUrl.Substring(strContactLabelInfo.Length + begIndex, indexLower - strContactLabelInfo.Length);
                                    //加载到指定的树节点
                                    InitTreeNode[listInitOrg[orgIndex].OrgId].Nodes.Add(strId, strName, 2);
                                    //设置人员图标
                                    InitTreeNode[listInitOrg[orgIndex].OrgId].Nodes[strId].SelectedImageIndex = 2;
                                    //自定义节点数据
                                    InitTreeNode[listInitOrg[orgIndex].OrgId].Nodes[strId].Tag = "3827329D-8575-4344-8597-421720351D5E," + strInfo + "";
                                    orgStrUrl = orgStrUrl.Substring(orgStrUrl.IndexOf("</Con>") + 6);
                                    ++num;
                                }
                            }
                        }
                    }
                }
                
            }
            catch (Exception)
            {
                // Any exception from the hand parsing, such as a missing closing tag that makes a
                // Substring length negative, ends the whole load with this message; nodes added
                // before the failure stay in the tree.
                MessageBox.Show("Corporate address book failed to initialize!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        #endregion
        #region "添加非第一级到树节点"
        /// <summary>
        /// 添加非第一级的组织和联系人到树节点
        /// </summary>
        /// <param name="strResult">服务器返回的数据</param>
        /// <param name="strTag">前台节点的Tag</param>
        public void AddToTreeNode(string strResult, string strTag)
        {
            // Fills one branch when the server answers for it. strTag must be a key in
            // m_pTreeNodeDictionary that points at the node being filled, otherwise the reply is
            // ignored. The key is removed before parsing, so a second reply with the same tag is
            // dropped. The reply holds <Org> blocks with <OrgId>, <OrgName> and <UIInfo>, followed
            // by <Con> blocks, in the same tag style as InitLoadTwoNode.
            if (m_pTreeNodeDictionary.ContainsKey(strTag))
            {
                int begIndex;
                TreeNode pTreeNode = m_pTreeNodeDictionary[strTag];
                m_pTreeNodeDictionary.Remove(strTag);
                string strOrg;
                int i,j;
                string strId;
                string strName;
                int intColonIndex;
                string strOrgLabelId = "<OrgId>";
                string strOrgLabelOrgName = "<OrgName>";
                string strContactLabelId = "<ContactId>";
                string strContactLabelName = "<ContactName>";
                string strContactLabelInfo = "<ConInfo>";
                string strContactId;
                string strContactName;
                string strContactInfo;
                try
                {
                    //计算开始索引值
                    begIndex = 0;
                    intColonIndex = 0;
                    while (strResult.IndexOf("<Org>") > -1)
                    {
                        // Every <Org> block must contain <UIInfo>, since a missing tag makes its
                        // Substring length negative and aborts the rest of the reply. Each child
                        // organization gets its own "temp" placeholder so it can be expanded and
                        // filled in turn.
                        begIndex = strResult.IndexOf("<OrgId>");
                        int OrgLength = strResult.IndexOf("</OrgId>") - begIndex; 
                        strId = strResult.Substring(strOrgLabelId.Length + begIndex, OrgLength - strOrgLabelId.Length);
                        begIndex = strResult.IndexOf("<OrgName>");
                        OrgLength = strResult.IndexOf("</OrgName>") - begIndex;
                        strName = strResult.Substring(strOrgLabelOrgName.Length + begIndex, OrgLength - strOrgLabelOrgName.Length);
                        begIndex = strResult.IndexOf("<UIInfo>");
                        intColonIndex = strResult.IndexOf("</UIInfo>") - begIndex;
                        string lastChild = strResult.Substring("<UIInfo>".Length + begIndex, intColonIndex - "<UIInfo>".Length);
                        //添加子节点
                        pTreeNode.Nodes.Add(strId, strName, 0).Nodes.Add("temp", "Loading please wait ...");
                        //设置选中图标
                        pTreeNode.Nodes[strId].SelectedImageIndex = 0;
                        strOrg = strResult.Substring(strResult.IndexOf("</Org>") + 6);
                        strResult = strOrg;
                    }
                    //j,i算出子节点的位置
                    j = 0;
                    for (i = 0; strResult.IndexOf("<Con>") > -1; )
                    {
                        //获取联系人ID
                        begIndex = strResult.IndexOf("<ContactId>");
                        int conLength = strResult.IndexOf("</ContactId>") - begIndex;
                        strContactId = strResult.Substring(strContactLabelId.Length + begIndex, conLength - strContactLabelId.Length);
                        begIndex = strResult.IndexOf("<ContactName>");
                        intColonIndex = strResult.IndexOf("</ContactName>") - begIndex;
                        //获取联系人的姓名
                        strContactName = strResult.Substring(strContactLabelName.Length + begIndex, intColonIndex - strContactLabelName.Length);
                        begIndex = strResult.IndexOf("<ConInfo>");
                        intColonIndex = strResult.IndexOf("</ConInfo>") - begIndex;
                        //获取联系人的Info
                        strContactInfo = strResult.Substring(strContactLabelInfo.Length + begIndex, intColonIndex - strContactLabelInfo.Length);
                        //加载到指定的树节点
                        pTreeNode.Nodes.Add(strContactId, strContactName);
                        // A new contact copies its icons from the first subscribed node with the
                        // same Name, which is the contact id, so a contact already shown elsewhere
                        // appears with its current presence icon at once. Without a match, or with
                        // no subscriptions, it gets the plain contact icon 2. Example: with
                        // subscribed nodes named 7 and 9 and a new node 9, the first pass sets
                        // icon 2 and the second copies node 9's icons.
                        if (SubscriptedContact != null)
                        {
                            if (SubscriptedContact.Count > 0)
                            {
                                for (j = 0; j < SubscriptedContact.Count; j++)
                                {
                                    if (SubscriptedContact[j].Name == pTreeNode.Nodes[strContactId].Name)
                                    {
                                        pTreeNode.Nodes[strContactId].ImageIndex = SubscriptedContact[j].ImageIndex;
                                        pTreeNode.Nodes[strContactId].SelectedImageIndex = SubscriptedContact[j].SelectedImageIndex;
                                        // Setting j to Count ends the loop, so later entries that
                                        // do not match cannot overwrite the copied icon with 2.
                                        j = SubscriptedContact.Count;
                                    }
                                    else
                                    {
                                        pTreeNode.Nodes[strContactId].ImageIndex = 2;
                                        pTreeNode.Nodes[strContactId].SelectedImageIndex = 2;
                                    }
                                }
                            }
                            else
                            {
                                pTreeNode.Nodes[strContactId].ImageIndex = 2;
                                pTreeNode.Nodes[strContactId].SelectedImageIndex = 2;
                            }
                        }
                        else
                        {
                            pTreeNode.Nodes[strContactId].ImageIndex = 2;
                            pTreeNode.Nodes[strContactId].SelectedImageIndex = 2;
                        }
                        //自定义节点数据
                        pTreeNode.Nodes[strContactId].Tag = "3827329D-8575-4344-8597-421720351D5E," + strContactInfo;
                        strResult = strResult.Substring(strResult.IndexOf("</Con>") + 6);
                        ++i;
                    }
                    // Recomputing the visible set after the children exist subscribes presence for
                    // any new contacts now on screen.
                    GetTreeVisibleNodes();
                    // The placeholder was the branch's first child before any node was appended,
                    // so it is still Nodes[0]. It is removed by name only after the children are
                    // added, and it is removed even when the reply held no children.
                    if (pTreeNode.Nodes[0] != null)
                    {
                        if (pTreeNode.Nodes[0].Name == "temp")
                        {
                            pTreeNode.Nodes[0].Remove();
                        }
                    }
                }
                catch (Exception)
                {
                    // A parse error leaves the branch partly filled, and because its key is
                    // already gone, a later reply with the same tag is not applied to it.
                    MessageBox.Show("Corporate address book failed to initialize!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }
        #endregion
        #region "定位错误故绕过去"
        /// <summary>
        /// 解决呈现状态不更新问题
        /// </summary>
        public void GetTreeVisibleNodes()
        {
            // Works out which contact nodes are in view and keeps presence subscriptions in step
            // with them: contacts that left the view go to AddConForSub with false and contacts
            // that came into view go to it with true. It runs after expand, collapse and branch
            // loading. Every exception in the scan and in the subscription calls is swallowed, so
            // a failure keeps the previous subscription state.
            try
            {
                if (LyncPlusOrganTreeCtrl.Nodes != null && LyncPlusOrganTreeCtrl.Nodes.Count > 0)
                {
                    TreeNode FirstNode;
                    List<TreeNode> listBefore;
                    List<TreeNode> listMiddle;
                    TreeNode begNode;
                    TreeNode lastNode;
                    // The tree's Location is used as the probe for the top row; the tree is docked
                    // at (0,0), so this is its first client pixel, and adding ClientSize.Height
                    // moves the probe to the bottom edge.
                    Point point = LyncPlusOrganTreeCtrl.Location;
                    Point DownPoint = point;
                    FirstNode = LyncPlusOrganTreeCtrl.GetNodeAt(point);//第一个节点
                    //计算控件底部的Y坐标：控件的Y坐标 + 控件的Height
                    DownPoint.Y = LyncPlusOrganTreeCtrl.ClientSize.Height + DownPoint.Y;
                    lastNode = LyncPlusOrganTreeCtrl.GetNodeAt(DownPoint);//最后一个节点 
                    // The band is widened by one sibling at each end, so a node that is partly
                    // scrolled out still counts as visible.
                    if (FirstNode.PrevNode != null)
                    {
                        FirstNode = FirstNode.PrevNode;
                    }
                    if (lastNode != null)
                    {
                        if (lastNode.NextNode != null)
                            lastNode = lastNode.NextNode;
                    }
                    else
                    {
                        // With no node at the bottom, because the rows do not fill the control,
                        // the band ends at the bottom-most visible row, found from the last root
                        // by GetLastExPandNode.
                        GetLastExPandNode(LyncPlusOrganTreeCtrl.Nodes[LyncPlusOrganTreeCtrl.Nodes.Count - 1]);
                        lastNode = LastExPandNode;
                    }
                    if ((FirstNode != null) || (lastNode != null))
                    {
                        listVisNodes = new List<TreeNode>();
                        begNode = FirstNode;
                        int index = 0;
                        //计算两个节点之间有几个节点
                        while (begNode != lastNode && begNode.NextVisibleNode != null)
                        {
                            // Only nodes whose Tag starts with the contact marker are collected;
                            // organization nodes and "temp" placeholders have no Tag. The walk
                            // stops on reaching lastNode or the last visible row.
                            if (begNode.Tag  != null)
                            {
                                if (begNode.Tag.ToString().Substring(0, 36) == "3827329D-8575-4344-8597-421720351D5E")
                                {
                                    listVisNodes.Add(begNode);
                                }
                            }
                            begNode = begNode.NextVisibleNode;
                            ++index;
                        }
                        // lastNode is checked apart because the walk stops when it reaches that
                        // node without examining it.
                        if (lastNode.Tag != null && lastNode.Tag.ToString().Substring(0, 36) == "3827329D-8575-4344-8597-421720351D5E")
                        {
                            listVisNodes.Add(lastNode);
                        }
                        
                        if (listVisNodes != null)
                        {
                            // An empty visible set changes nothing, so the previous
                            // beforeTreeNodes and their subscriptions are kept.
                            if (listVisNodes.Count > 0)
                            {
                                if (listNodes.beforeTreeNodes != null)
                                {
                                    if (listNodes.beforeTreeNodes.Count > 0)
                                    {
                                        //订阅剔除数据
                                        listMiddle = new List<TreeNode>();
                                        // Nodes in the previous set that are not in the new one
                                        // are gathered, without duplicates, for unsubscribing.
                                        foreach (TreeNode item in listNodes.beforeTreeNodes)
                                        {
                                            if (!listVisNodes.Contains(item))
                                            {
                                                if (!listMiddle.Contains(item))
                                                    listMiddle.Add(item);
                                            }
                                        }
                                        if (listMiddle != null)
                                        {
                                            if (listMiddle.Count > 0)
                                            {
                                                // AddConForSub with false may remove entries from
                                                // listMiddle, which is why the list is cleared and
                                                // dropped right after.
                                                AddConForSub(listMiddle, false);
                                            }
                                            listMiddle.Clear();
                                            listMiddle = null;
                                        }
                                        //订阅中添加数据
                                        listBefore = new List<TreeNode>();
                                        // Nodes in the new set that were not in the previous one
                                        // are gathered for subscribing, and nodes in both are left
                                        // alone. Example: previous {A, B} and new {B, C}
                                        // unsubscribe A, subscribe C and leave B untouched.
                                        foreach (TreeNode item in listVisNodes)
                                        {
                                            if (!listNodes.beforeTreeNodes.Contains(item))
                                            {
                                                if (!listBefore.Contains(item))
                                                    listBefore.Add(item);
                                            }
                                        }
                                        if (listBefore != null && listBefore.Count > 0)
                                        {
                                            AddConForSub(listBefore, true);
                                            listBefore.Clear();
                                            listBefore = null;
                                        }
                                        // The new set replaces the previous one only after both
                                        // calls, because the comparison reads the old set.
                                        listNodes.beforeTreeNodes = listVisNodes;
                                    }
                                    else
                                    {
                                        // With no previous set, every visible contact is
                                        // subscribed.
                                        AddConForSub(listVisNodes, true);
                                        listNodes.beforeTreeNodes = listVisNodes;
                                    }
                                }
                                else
                                {
                                    AddConForSub(listVisNodes, true);
                                    listNodes.beforeTreeNodes = listVisNodes;
                                }
                                  
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                
               
            }
        }
        #endregion
        #region"初始化组件"
        /// <summary>
        /// 释放组件容器
        /// </summary>
        private void DisposeComponents()
        {
            // Disposes the container that owns the image lists and the context menu created by
            // InitializeComponent.
            if (components != null)
            {
                components.Dispose();
            }
        }
        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LyncPlusOrganizationCtrl));
            this.LyncPlusOrganTreeCtrl = new LyncPlusOrganizationTreeCtrl();
            this.imgState = new System.Windows.Forms.ImageList(this.components);
            this.contextMenuStripCon = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.sendImStrip = new System.Windows.Forms.ToolStripMenuItem();
            this.sendEmailStrip = new System.Windows.Forms.ToolStripMenuItem();
            this.addFriendStrip = new System.Windows.Forms.ToolStripMenuItem();
            this.lblMSG = new System.Windows.Forms.Label();
            this.imageListPresence = new System.Windows.Forms.ImageList(this.components);
            this.imageListTemp = new System.Windows.Forms.ImageList(this.components);
            this.imageListPresence2 = new System.Windows.Forms.ImageList(this.components);
            this.contextMenuStripCon.SuspendLayout();
            this.SuspendLayout();
            // 
            // LyncPlusOrganTreeCtrl
            // 
            this.LyncPlusOrganTreeCtrl.CheckBoxes = true;
            this.LyncPlusOrganTreeCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LyncPlusOrganTreeCtrl.FullRowSelect = true;
            this.LyncPlusOrganTreeCtrl.HideSelection = false;
            this.LyncPlusOrganTreeCtrl.HotTracking = true;
            this.LyncPlusOrganTreeCtrl.ImageIndex = 0;
            this.LyncPlusOrganTreeCtrl.ImageList = this.imgState;
            this.LyncPlusOrganTreeCtrl.ItemHeight = 18;
            this.LyncPlusOrganTreeCtrl.Location = new System.Drawing.Point(0, 0);
            this.LyncPlusOrganTreeCtrl.Name = "LyncPlusOrganTreeCtrl";
            this.LyncPlusOrganTreeCtrl.SelectedImageIndex = 0;
            this.LyncPlusOrganTreeCtrl.ShowNodeToolTips = true;
            this.LyncPlusOrganTreeCtrl.Size = new System.Drawing.Size(484, 294);
            this.LyncPlusOrganTreeCtrl.TabIndex = 0;
            this.LyncPlusOrganTreeCtrl.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.LyncPlusOrganTreeCtrl_NodeMouseDoubleClick);
            this.LyncPlusOrganTreeCtrl.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.LyncPlusOrganTreeCtrl_AfterCheck);
            this.LyncPlusOrganTreeCtrl.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.LyncPlusOrganTreeCtrl_AfterCollapse);
            this.LyncPlusOrganTreeCtrl.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.LyncPlusOrganTreeCtrl_BeforeExpand);
            this.LyncPlusOrganTreeCtrl.NodeMouseHover += new System.Windows.Forms.TreeNodeMouseHoverEventHandler(this.LyncPlusOrganTreeCtrl_NodeMouseHover);
            this.LyncPlusOrganTreeCtrl.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.LyncPlusOrganTreeCtrl_BeforeCollapse);
            this.LyncPlusOrganTreeCtrl.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.LyncPlusOrganTreeCtrl_TreeNodeMouseClick);
            this.LyncPlusOrganTreeCtrl.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.LyncPlusOrganTreeCtrl_AfterExpand);
            this.LyncPlusOrganTreeCtrl.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.LyncPlusOrganTreeCtrl_ItemDrag);
            // 
            // imgState
            // 
            this.imgState.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgState.ImageStream")));
            this.imgState.TransparentColor = System.Drawing.Color.Transparent;
            this.imgState.Images.SetKeyName(0, "tree1.png");
            this.imgState.Images.SetKeyName(1, "tree2.png");
            this.imgState.Images.SetKeyName(2, "ren.GIF");
            this.imgState.Images.SetKeyName(3, "png701.png");
            this.imgState.Images.SetKeyName(4, "png720.png");
            this.imgState.Images.SetKeyName(5, "noDisturb.gif");
            this.imgState.Images.SetKeyName(6, "png748.png");
            this.imgState.Images.SetKeyName(7, "png719.png");
            this.imgState.Images.SetKeyName(8, "png721.png");
            this.imgState.Images.SetKeyName(9, "png717.png");
            this.imgState.Images.SetKeyName(10, "png749.png");
            // 
            // contextMenuStripCon
            // 
            this.contextMenuStripCon.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sendImStrip,
            this.sendEmailStrip,
            this.addFriendStrip});
            this.contextMenuStripCon.Name = "contextMenuStrip1";
            this.contextMenuStripCon.Size = new System.Drawing.Size(173, 70);
            this.contextMenuStripCon.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.contextMenuStripCon_ItemClicked);
            // 
            // sendImStrip
            // 
            this.sendImStrip.Name = "sendImStrip";
            this.sendImStrip.Size = new System.Drawing.Size(172, 22);
            this.sendImStrip.Text = "发送即时消息";
            // 
            // sendEmailStrip
            // 
            this.sendEmailStrip.Name = "sendEmailStrip";
            this.sendEmailStrip.Size = new System.Drawing.Size(172, 22);
            this.sendEmailStrip.Text = "发送电子邮件";
            // 
            // addFriendStrip
            // 
            this.addFriendStrip.Name = "addFriendStrip";
            this.addFriendStrip.Size = new System.Drawing.Size(172, 22);
            this.addFriendStrip.Text = "添加到联系人列表";
            // 
            // lblMSG
            // 
            this.lblMSG.AutoSize = true;
            this.lblMSG.BackColor = System.Drawing.Color.White;
            this.lblMSG.Font = new System.Drawing.Font("SimSun", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblMSG.Location = new System.Drawing.Point(186, 140);
            this.lblMSG.Name = "lblMSG";
            this.lblMSG.Size = new System.Drawing.Size(112, 14);
            this.lblMSG.TabIndex = 15;
            this.lblMSG.Text = "加载中请稍候...";
            // 
            // imageListPresence
            // 
            this.imageListPresence.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListPresence.ImageStream")));
            this.imageListPresence.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListPresence.Images.SetKeyName(0, "png610.png");
            this.imageListPresence.Images.SetKeyName(1, "png611.png");
            this.imageListPresence.Images.SetKeyName(2, "png612.png");
            this.imageListPresence.Images.SetKeyName(3, "png613.png");
            this.imageListPresence.Images.SetKeyName(4, "png614.png");
            this.imageListPresence.Images.SetKeyName(5, "png615.png");
            this.imageListPresence.Images.SetKeyName(6, "png616.png");
            // 
            // imageListTemp
            // 
            this.imageListTemp.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListTemp.ImageStream")));
            this.imageListTemp.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListTemp.Images.SetKeyName(0, "png501.png");
            // 
            // imageListPresence2
            // 
            this.imageListPresence2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListPresence2.ImageStream")));
            this.imageListPresence2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListPresence2.Images.SetKeyName(0, "png758.png");
            this.imageListPresence2.Images.SetKeyName(1, "png719.png");
            this.imageListPresence2.Images.SetKeyName(2, "png720.png");
            this.imageListPresence2.Images.SetKeyName(3, "png728.png");
            this.imageListPresence2.Images.SetKeyName(4, "png729.png");
            this.imageListPresence2.Images.SetKeyName(5, "png760.png");
            this.imageListPresence2.Images.SetKeyName(6, "png717.png");
            this.imageListPresence2.Images.SetKeyName(7, "png748.png");
            this.imageListPresence2.Images.SetKeyName(8, "png749.png");
            // 
            // LyncPlusOrganizationCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblMSG);
            this.Controls.Add(this.LyncPlusOrganTreeCtrl);
            this.Name = "LyncPlusOrganizationCtrl";
            this.Size = new System.Drawing.Size(484, 294);
            this.Load += new System.EventHandler(this.LyncPlusOrganizationCtrl_Load);
            this.contextMenuStripCon.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #region "返回加群结果"
        /// <summary>
        /// 返回联系人加群结果
        /// </summary>
        /// <param name="renResult">返回的XML数据</param>
        /// <param name="strGPName">群组名称</param>
        private void ReturnaddToGroup(string renResult, string strGPName)
        {
            // renResult is either a bare count such as "3", or names followed by a count after the
            // last comma. For "a,b,2" the box reports 2 members added and shows "a,b" as already
            // in the group strGPName. A count that is not an integer makes Convert.ToInt32 throw,
            // and neither this method nor the AddConToGroupResult setter catches it.
            int strLenth = renResult.IndexOf(',');
            if (strLenth == -1)
            {
                MessageBox.Show("Successfully added " + Convert.ToInt32(renResult) + "  Members!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                MessageBox.Show("Successfully added " + Convert.ToInt32(renResult.Substring(renResult.LastIndexOf(',') + 1)) + " Members!" +
                    renResult.Substring(0, renResult.LastIndexOf(',')) + "已在 " + strGPName + " 群中！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            } 
        }
        /// <summary>
        /// 获取鼠标右键菜单
        /// </summary>
        /// <param name="mslstNode"></param>
        #endregion
        #region "给将要发送右键菜单请求的用户添加到主菜单的数组"
        private void AddTreeNodeToMouseRightList(TreeNode mslstNode)
        {
            // Adds a contact node to the right-click list only when its Tag carries the contact
            // marker. Nothing is de-duplicated, and an exception such as a Tag shorter than 36
            // characters is ignored.
            try
            {
                if (mslstNode.Tag != null)
                {
                    if (mslstNode.Tag.ToString().Substring(0, 36) == "3827329D-8575-4344-8597-421720351D5E")
                    {
                        listNodes.MSRightlstTreeNodes.Add(mslstNode);
                    }
                }
            }
            catch (Exception)
            {
                
               
            }
        }
        /// <summary>
        /// 获取返回的右击菜单
        /// </summary>
        /// <param name="result"></param>
        #endregion
        #region "添加右键菜单"
        private void AddRightMenu(string result)
        {
            // Rebuilds the context menu: first the three built-in items, then one item per
            // <Action> block in result, each with <Show>, <Class>, <DoSomeThing>, <Error> and
            // <Image>. An exception stops the rebuild and keeps the items added so far.
            try
            {
                contextMenuStripCon.Items.Clear();
                System.Windows.Forms.ToolStripMenuItem[] items = new System.Windows.Forms.ToolStripMenuItem[] { sendImStrip, sendEmailStrip, addFriendStrip };
                contextMenuStripCon.Items.AddRange(items);
                int begIndex = 0;
                string[] strArrPara;
                int itemIndex;
                //获取菜单
                int indxTrue = 0;
                while (result.IndexOf("<Action>") >= 0)
                {
                    //服务器返回的XMl数据的关键字
                    string strLabelShowName = "<Show>";
                    string strLabelAction = "</Action>";
                    string strLabelClassName = "<Class>";
                    string strLabelMethodName = "<DoSomeThing>";
                    string strLabelError = "<Error>";
                    string strLabelICO = "<Image>";
                    int srtLabelShowNameLength = strLabelShowName.Length;
                    int strLabelActionLength = strLabelAction.Length;
                    begIndex = result.IndexOf("<Show>");
                    int indexEnd = begIndex + srtLabelShowNameLength;
                    //获取菜单名
                    contextMenuStripCon.Items.Add(result.Substring(indexEnd, result.IndexOf("</Show>") - srtLabelShowNameLength - begIndex));
                    strLabelShowName = result.Substring(indexEnd, result.IndexOf("</Show>") - srtLabelShowNameLength - begIndex);
                    begIndex = result.IndexOf("<Class>");
                    int intClass = result.IndexOf("</Class>") - begIndex;
                    strLabelClassName = result.Substring(strLabelClassName.Length + begIndex, intClass - strLabelClassName.Length);
                    begIndex = result.IndexOf("<DoSomeThing>");
                    int intMethod = result.IndexOf("</DoSomeThing>") - begIndex;
                    strLabelMethodName = result.Substring(strLabelMethodName.Length + begIndex, intMethod - strLabelMethodName.Length);
                    begIndex = result.IndexOf("<Error>");
                    int intError = result.IndexOf("</Error>") - begIndex;
                    strLabelError = result.Substring(strLabelError.Length + begIndex, intError - strLabelError.Length);
                    begIndex = result.IndexOf("<Image>");
                    int intICO = result.IndexOf("</Image>") - begIndex;
                    strLabelICO = result.Substring(strLabelICO.Length + begIndex, intICO - strLabelICO.Length);
                    // The Tag array order of class, method and error is the order UserRightMenu
                    // reads back; the class string is expected as a type name, a comma, then an
                    // assembly name.
                    strArrPara = new string[] { strLabelClassName, strLabelMethodName, strLabelError };
                    // Added items sit after the three built-ins, so action n, counting from 0, is
                    // item n+3; the first action is item 3.
                    itemIndex = indxTrue + 3;
                    contextMenuStripCon.Items[itemIndex].Tag = strArrPara;
                    // The icon file is looked up in the image folder under the application
                    // start-up path; a missing file leaves the item without an image.
                    if (File.Exists(Application.StartupPath + "/image/" + strLabelICO))
                        contextMenuStripCon.Items[itemIndex].Image = new Bitmap(Application.StartupPath + "/image/" + strLabelICO);
                    // Cutting past </Action> exposes the next block, since every tag is found by
                    // its first occurrence in the remaining text.
                    result = result.Substring(result.IndexOf("</Action>") + strLabelActionLength);
                    ++indxTrue;
                }
            }
            catch (Exception)
            {
            
            }
        }
        private void LoadGroupMenu()
        {
            // The menu is rebuilt from the shared static group menu string, not from the GroupInfo
            // value that triggered the call.
            AddRightMenu(LyncCLRConnector.m_strGroupMenu);
        }
        /// <summary>
        /// 获取最顶级的父节点
        /// </summary>
        /// <param name="chlNode"></param>
        #endregion
        #region "获取树节点的父节点"
        private TreeNode secondNode;
        /// <summary>
        /// Records in secondNode the ancestor one level below a root, which is the node itself when
        /// it already sits at that level. For a root node nothing is recorded and secondNode keeps
        /// its earlier value. Trace: for root R &gt; A &gt; B &gt; C called with C, the loop moves
        /// to B and then to A, stops because R has no parent, and stores A.
        /// </summary>
        private void TreeNodeParent(TreeNode chlNode)
        {
            if (chlNode.Parent != null)
            {
                while (chlNode.Parent.Parent != null)
                {
                    chlNode = chlNode.Parent;
                    if (chlNode.Parent == null)
                    {
                        break;
                    }
                }
            }
            if (chlNode.Parent != null && chlNode.Parent.Parent == null)
            {
                secondNode = chlNode;
            }
        }
        /// <summary>
        /// 获取节点下的所有联系人，加入右键菜单列表
        /// </summary>
        /// <param name="orgNode"></param>
        #endregion
        #region "获取给右键菜单返回数据的节点"
        private void GetAllPerFromMouseRightNodes(TreeNode orgNode)
        {
            // Walks the whole subtree depth-first and hands each marked contact to
            // AddTreeNodeToMouseRightList; children are visited whether or not their parent is a
            // contact. An exception ends only the walk of the current level, because each
            // recursive call has its own catch.
            try
            {
                foreach (TreeNode treeNode in orgNode.Nodes)
                {
                    if (treeNode.Tag != null)
                    {
                        if (treeNode.Tag.ToString().Substring(0, 36) == "3827329D-8575-4344-8597-421720351D5E")
                        {
                            AddTreeNodeToMouseRightList(treeNode);
                        }
                    }
                    GetAllPerFromMouseRightNodes(treeNode);
                }
            }
            catch (Exception)
            {  
            }
        }
        /// <summary>
        /// TreeView节点折叠前图标恢复为默认图标
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        #endregion
        #region "打开或关闭节点之前修改图标"
        private void LyncPlusOrganTreeCtrl_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            // Collapsing a node switches it back to image 0, the icon organization nodes receive
            // when they are created.
            if (e.Node != null)
            {
                e.Node.ImageIndex = 0;
                e.Node.SelectedImageIndex = 0;
            }
        }
        #endregion
        #region "处理项-拖动处理"
        /// <summary>
        /// Starts a left-button drag for a leaf node below the root level. The dragged text is the
        /// &lt;ContactOCAccount&gt; value from the Tag when it is non-empty, otherwise
        /// &lt;ContactMobile&gt;, otherwise an empty string; a tag with an empty account and mobile
        /// "123" drags "123". A Tag without these tags throws inside the parse, the exception is
        /// swallowed and no drag starts.
        /// </summary>
        private void LyncPlusOrganTreeCtrl_ItemDrag(object sender, ItemDragEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Left)
                {
                    if ((TreeNode)e.Item != null)
                    {
                        int begIndex;
                        string strData;
                        string strSipAccount;
                        string strMobile;
                        TreeNode treeNode = (TreeNode)e.Item;
                        // Having a parent and no children is what marks a draggable leaf here;
                        // roots and nodes that still have children are not dragged.
                        if (treeNode.Parent != null && treeNode.Nodes.Count == 0 && treeNode.Name != null)
                        {
                            strData = treeNode.Tag.ToString();
                            //过滤数据数据
                            string strLabelOCAccount = "<ContactOCAccount>";
                            string strLabelMobile = "<ContactMobile>";
                            begIndex = strData.IndexOf(strLabelOCAccount);
                            int indexString = strData.IndexOf("</ContactOCAccount>") - begIndex;
                            strSipAccount = strData.Substring(strLabelOCAccount.Length + begIndex, indexString - strLabelOCAccount.Length);
                            begIndex = strData.IndexOf(strLabelMobile);
                            indexString = strData.IndexOf("</ContactMobile>") - begIndex;
                            strMobile = strData.Substring(strLabelMobile.Length + begIndex, indexString - strLabelMobile.Length);
                            string strUser = "";
                            if (strSipAccount != null && strMobile != null)
                            {
                                if (strSipAccount == "")
                                {
                                    if (strMobile != "")
                                    {
                                        strUser = strMobile;
                                        LyncPlusOrganTreeCtrl.DoDragDrop(strUser, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
                                    }
                                    else
                                    {
                                        LyncPlusOrganTreeCtrl.DoDragDrop(strUser, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
                                    }
                                }
                                else
                                {
                                    strUser = strSipAccount;
                                    LyncPlusOrganTreeCtrl.DoDragDrop(strSipAccount, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {   
            }
        }
        #endregion
        #region "勾选发生改变时得事件处理函数"
        /// <summary>
        /// Keeps listNodes.lstTreeNodes equal to the checked contacts. Setting Checked on a child
        /// raises AfterCheck again for that child, so checking an organization cascades through its
        /// whole subtree. Trace: checking organization O with contact leaf C sets C.Checked, whose
        /// own event adds C as a leaf; the following AddTreeNodeToList then finds C already listed,
        /// so C appears once.
        /// </summary>
        private void LyncPlusOrganTreeCtrl_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Fonts are handled first: checking gives the second-level ancestor the STXinwei font,
            // and unchecking restores SimSun only when nothing under that ancestor is still
            // checked.
            if (e.Node.Checked == true)
            {
                TreeNodeParentColorPink(e.Node);
            }
            else if (e.Node.Checked == false)
            {
                TreeNodeParentColorWhite(e.Node);
            }
            if (e.Node.Checked == true)
            {
                if (e.Node.Nodes.Count > 0)
                {
                    foreach (TreeNode treeNode in e.Node.Nodes)
                    {
                        treeNode.Checked = true;
                        AddTreeNodeToList(treeNode);
                    }
                }
                else
                {
                    if (e.Node.Tag != null)
                    {
                        if (e.Node.Tag.ToString().Substring(0, 36) == "3827329D-8575-4344-8597-421720351D5E")
                        {
                            listNodes.lstTreeNodes.Add(e.Node);
                        }
                    }
                }
            }
            else if (e.Node.Checked == false)
            {
                // Unchecking clears each child, which cascades the same way and removes each leaf;
                // Remove takes out one occurrence and ignores nodes that are not listed.
                if (e.Node.Nodes.Count > 0)
                {
                    foreach (TreeNode treeNode in e.Node.Nodes)
                    {
                        treeNode.Checked = false;
                        listNodes.lstTreeNodes.Remove(treeNode);
                    }
                }
                else
                {
                    if (e.Node.Tag != null)
                    {
                        if (e.Node.Tag.ToString().Substring(0, 36) == "3827329D-8575-4344-8597-421720351D5E")
                        {
                            listNodes.lstTreeNodes.Remove(e.Node);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 根据当前节点获取顶级父节点
        /// </summary>
        /// <param name="chlNode"></param>
        #endregion
        #region "顶级节点颜色处理（启用）"
        private static void TreeNodeParentColorPink(TreeNode chlNode)
        {
            // Climbs the same way as TreeNodeParent to the ancestor one level below a root and
            // gives it the STXinwei font at size 10; a root node itself is left unchanged. A new
            // Font object is created on each call.
            if (chlNode.Parent != null)
            {
                while (chlNode.Parent.Parent != null)
                {
                    chlNode = chlNode.Parent;
                    if (chlNode.Parent == null)
                    {
                        break;
                    }
                }
            }
            if (chlNode.Parent != null && chlNode.Parent.Parent == null)
            {
                chlNode.NodeFont = new Font("STXinwei", 10);
            }
        }
        /// <summary>
        /// 检测某节点中节点是否全部取消勾选
        /// </summary>
        /// <param name="mfTreeNode"></param>
        #endregion
        #region "检测节点中是不是没有勾选checkbox"
        private static void GetAllNodesCheck(TreeNode mfTreeNode)
        {
            // Searches the descendants of mfTreeNode for any checked node and records a hit by
            // setting the static treeState to false. It never sets the flag back to true, so the
            // caller must reset it after reading. The search does not go below a checked node,
            // since one hit is enough.
            if (mfTreeNode.Nodes != null)
            {
                foreach (TreeNode treeNext in mfTreeNode.Nodes)
                {
                    if (treeNext.Checked == true)
                    {
                        LyncPlusOrganizationCtrl.treeState = false;
                    }
                    else
                    {
                        GetAllNodesCheck(treeNext);
                    }
                }
            }
        }
        /// <summary>
        /// 根据当前节点获取顶级父节点
        /// </summary>
        /// <param name="chlNode"></param>
        #endregion
        #region "顶级节点颜色处理（恢复）"
        private static void TreeNodeParentColorWhite(TreeNode chlNode)
        {
            // Restores the SimSun font on the second-level ancestor only if nothing below it is
            // still checked. The unchecking cascade raises this for each cleared node, so the
            // ancestor's subtree is scanned repeatedly; resetting treeState before returning keeps
            // one scan's hit from carrying into the next call.
            if (chlNode.Parent != null)
            {
                while (chlNode.Parent.Parent != null)
                {
                    chlNode = chlNode.Parent;
                    if (chlNode.Parent == null)
                    {
                        break;
                    }
                }
            }
            if (chlNode.Parent != null && chlNode.Parent.Parent == null)
            {
                //如果没有节点被选中
                GetAllNodesCheck(chlNode);
                if (treeState == false)
                {
                    treeState = true;
                    return;
                }
                chlNode.NodeFont = new Font("SimSun", 10);
            }
        }
        /// <summary>
        /// 添加当前checked到listTreeNodes
        /// </summary>
        /// <param name="lstNode">当前的树节点</param>
        #endregion
        #region "添加树节点到列表中"
        private void AddTreeNodeToList(TreeNode lstNode)
        {
            // Adds a marked contact node to the checked list only once; unlike the leaf path in
            // LyncPlusOrganTreeCtrl_AfterCheck, it checks Contains first.
            if (lstNode.Tag != null)
            {
                if (lstNode.Tag.ToString().Substring(0, 36) == "3827329D-8575-4344-8597-421720351D5E")
                {
                    if (!listNodes.lstTreeNodes.Contains(lstNode))
                    {
                        listNodes.lstTreeNodes.Add(lstNode);
                    }
                }
            }
        }
        #endregion
        #region "获取列表中的SIP账号"
        /// <summary>
        /// 获取列表中的SIP账号
        /// </summary>
        /// <returns>返回XML的组织人员SIP账号信息</returns>
        private string GetNodesOCAccount()
        {
            // Builds a <Users> string of SIP accounts for the current action. A non-empty
            // right-click list takes priority over the checked nodes; with more than one
            // right-clicked contact the user must confirm, and answering No adds no users. Returns
            // "" instead of "<Users></Users>" when nothing was added, for example after the
            // warning that no contact is checked.
            string strUser;
            string strLabelOCAccount = "<ContactOCAccount>";
            int intContactOCAccountLength = strLabelOCAccount.Length;
            strUser = "<Users>";
            string strLeft;
            string strRight;
            int iINDEX;
            string strUserNo;
            int iLabelLength;
            string strUserTemp;
            int iUserTempLength;
            string strUserMobile;
            if (listNodes.MSRightlstTreeNodes.Count > 0)
            {
                if (listNodes.MSRightlstTreeNodes.Count > 1)
                {
                    if (MessageBox.Show("Do you want to select the department for the current contacts has started under the operation?", "Operation confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        foreach (TreeNode item in listNodes.MSRightlstTreeNodes)
                        {
                            if (item.Tag != null)
                            {
                                strRight = item.Tag.ToString();
                                // iINDEX is the closing-tag position minus the opening-tag length,
                                // so subtracting the opening-tag position leaves the content
                                // length. With <ContactOCAccount>, 18 characters, at 10 and the
                                // closing tag at 40, the account is the 12 characters starting at
                                // 28.
                                iINDEX = strRight.IndexOf("</ContactOCAccount>") - intContactOCAccountLength;
                                strUserNo = strRight.Substring(strRight.IndexOf("<ContactOCAccount>") + intContactOCAccountLength, iINDEX - strRight.IndexOf("<ContactOCAccount>"));
                                strUser = strUser + "<User>" + strUserNo + "</User>";
                            }
                        }
                    }
                }
                else
                {
                    if (listNodes.MSRightlstTreeNodes[0].Tag != null)
                    {
                        strLeft = listNodes.MSRightlstTreeNodes[0].Tag.ToString();
                        iLabelLength = strLeft.IndexOf("</ContactOCAccount>") - intContactOCAccountLength;
                        strUserTemp = strLeft.Substring(strLeft.IndexOf("<ContactOCAccount>") + intContactOCAccountLength, iLabelLength - strLeft.IndexOf("<ContactOCAccount>"));
                        strUser = strUser + "<User>" + strUserTemp + "</User>";
                    }
                }
            }
            else
            {
                if (listNodes.lstTreeNodes.Count > 0)
                {
                    foreach (TreeNode treenodeItem in listNodes.lstTreeNodes)
                    {
                        if (treenodeItem.Tag != null)
                        {
                            strLeft = treenodeItem.Tag.ToString();
                            iUserTempLength = strLeft.IndexOf("</ContactOCAccount>") - intContactOCAccountLength;
                            strUserMobile = strLeft.Substring(strLeft.IndexOf("<ContactOCAccount>") + intContactOCAccountLength, iUserTempLength - strLeft.IndexOf("<ContactOCAccount>"));
                            strUser = strUser + "<User>" + strUserMobile + "</User>";
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Contact was not found!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            strUser = strUser + "</Users>";
            if (strUser == "<Users></Users>")
            {
                strUser = "";
            }
            return strUser;
        }
        #endregion
        #region "获取邮件用得邮件账号"
        /// <summary>
        /// 获取邮件用得邮件账号
        /// </summary>
        /// <returns>返回以分号分隔的邮件地址</returns>
        private string GetNodesOCEmail()
        {
            string strLabelOCEmail = "<ContactEmail>";
            int iLabelLength = strLabelOCEmail.Length;
            string strLeft;
            string strRight;
            int strINDEX;
            string strEmailTemp;
            string strLabelTemp;
            string strEmail;
            int iEmailIndex;
            string strLabelEmail;
            string strEmailUser = "";
            int iEmailUserIndex;
            string strEMAILTEMP;
            string strEmailPublic;
            if (listNodes.MSRightlstTreeNodes.Count > 0)
            {
                if (listNodes.MSRightlstTreeNodes.Count > 1)
                {
                    if (MessageBox.Show("Do you want to select the department for the current contacts has started under the operation?", "Operation confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        foreach (TreeNode item in listNodes.MSRightlstTreeNodes)
                        {
                            if (item.Tag != null)
                            {
                                strRight = item.Tag.ToString();
                                iEmailIndex = strRight.IndexOf("</ContactEmail>") - iLabelLength;
                                strEmail = strRight.Substring(strRight.IndexOf("<ContactEmail>") + iLabelLength, iEmailIndex - strRight.IndexOf("<ContactEmail>"));
                                strLabelEmail = strEmail + ";";
                                strEmailUser = strEmailUser + strLabelEmail;
                            }
                        }
                    }
                }
                else
                {
                    if (listNodes.MSRightlstTreeNodes[0].Tag != null)
                    {
                        strLeft = listNodes.MSRightlstTreeNodes[0].Tag.ToString();
                        iEmailUserIndex = strLeft.IndexOf("</ContactEmail>") - iLabelLength;
                        strEMAILTEMP = strLeft.Substring(strLeft.IndexOf("<ContactEmail>") + iLabelLength, iEmailUserIndex - strLeft.IndexOf("<ContactEmail>"));
                        strEmailPublic = strEMAILTEMP + ";";
                        strEmailUser = strEmailUser + strEmailPublic;
                    }
                }
            }
            else
            {
                if (listNodes.lstTreeNodes.Count > 0)
                {
                    foreach (TreeNode treenodeItem in listNodes.lstTreeNodes)
                    {
                        if (treenodeItem.Tag != null)
                        {
                            strLeft = treenodeItem.Tag.ToString();
                            strINDEX = strLeft.IndexOf("</ContactEmail>") - iLabelLength;
                            strEmailTemp = strLeft.Substring(strLeft.IndexOf("<ContactEmail>") + iLabelLength, strINDEX - strLeft.IndexOf("<ContactEmail>"));
                            strLabelTemp = strEmailTemp + ";";
                            strEmailUser = strEmailUser + strLabelTemp;
                        }
                    }
                }
                else
                {
                    MessageBox.Show("The contact was not found!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return strEmailUser;
        }
        #endregion
        #region "请求相应的右击菜单"
        /// <summary>
        /// 调用右击菜单项对应的方法
        /// </summary>
        /// <param name="strArrPara">类名与程序集、方法名、错误提示</param>
        private void UserRightMenu(string[] strArrPara)
        {
            // Runs the action stored in a menu item's Tag by reflection: the assembly is loaded by
            // name, the type is found, an instance is created and the named method is invoked with
            // one empty-string argument. The method is cached in dicMemberInfo under the type
            // name, so later calls for that type skip loading.
            string mclassName;
            Type mthodClass;
            string strUserNoEx;
            string readClass;
            MethodInfo objMethodEx;
            string strResultEx;
            object[] parameters;
            object[] strs;
            string strPasa;
            object objInstance;
            Assembly ObjAssemblyEx = null;
            //处理返回数据
            try
            {
                string strClassName = "";
                string strMethodName = strClassName;
                string strError = strClassName;
                //如果数组长度为3
                if (strArrPara.Length == 3)
                {
                    strClassName = strArrPara[0];
                    strMethodName = strArrPara[1];
                    strError = strArrPara[2];
                }
                //rClass,assembly
                mclassName = strClassName.Substring(0, strClassName.IndexOf(','));
                // The type name is the text before the first comma and the assembly name the text
                // after the last comma, so "Ns.Tool,ToolLib" gives type Ns.Tool from assembly
                // ToolLib. With an array whose length is not three, the class string stays empty,
                // IndexOf returns -1 and Substring throws, which the catch reports.
                if (dicMemberInfo.ContainsKey(mclassName))
                {
                    strPasa = "";
                    parameters = new object[] { strPasa };
                    // A cached method is invoked with no instance, passing one empty string, which
                    // works only for a static method; the first call for a type, below, runs the
                    // method on a new instance.
                    strUserNoEx = dicMemberInfo[mclassName].Invoke(null, parameters).ToString();
                    // Both branches reset the menu to the three built-in items after the call,
                    // dropping the server-supplied actions until AddRightMenu runs again.
                    this.contextMenuStripCon.Items.Clear();
                    this.contextMenuStripCon.Items.Add(this.sendImStrip);
                    this.contextMenuStripCon.Items.Add(this.sendEmailStrip);
                    this.contextMenuStripCon.Items.Add(this.addFriendStrip);
                }
                else
                {
                    ObjAssemblyEx = Assembly.Load(strClassName.Substring(strClassName.LastIndexOf(',') + 1));
                    // GetType is called with throwOnError and ignoreCase both true, so an unknown
                    // type throws and the letter case of the type name does not matter.
                    mthodClass = ObjAssemblyEx.GetType(mclassName, true, true);
                    objInstance = Activator.CreateInstance(mthodClass);
                    readClass = "";
                    strs = new object[] { readClass };
                    objMethodEx = mthodClass.GetMethod(strMethodName);
                    // The method is cached before it is invoked, so it stays cached even if this
                    // first invocation throws.
                    dicMemberInfo.Add(mclassName, objMethodEx);
                    strResultEx = objMethodEx.Invoke(objInstance, strs).ToString();
                    this.contextMenuStripCon.Items.Clear();
                    this.contextMenuStripCon.Items.Add(this.sendImStrip);
                    this.contextMenuStripCon.Items.Add(this.sendEmailStrip);
                    this.contextMenuStripCon.Items.Add(this.addFriendStrip);
                }
                 
            }
            catch (Exception obj)
            {   
                // Any failure in parsing, loading or invoking is shown with the exception's
                // message; it happens before the menu reset, so the menu keeps its items.
                MessageBox.Show(obj.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        /// <summary>
        /// 获取最后展开的节点
        /// </summary>
        /// <param name="perNode"></param>
        #endregion
        #region "获取最后展开的节点"
        private void GetLastExPandNode(TreeNode perNode)
        {
            // Descends from perNode through last children for as long as the current node has a
            // following visible node, and stores where it stops in LastExPandNode. From an
            // expanded last root whose last child L is collapsed, it stops at L; from a collapsed
            // last root it keeps the root.
            if (perNode.NextVisibleNode != null)
            {
                do
                {
                    perNode = perNode.Nodes[perNode.Nodes.Count - 1];
                } while (perNode.NextVisibleNode != null);
            }
            LastExPandNode = perNode;
        }
        /// <summary>
        /// 添加列表到订阅中
        /// </summary>
        /// <param name="lstConsForSub">列表</param>
        /// <param name="ISAddOrNot">进行的是添加节点，还是清除操作</param>
        #endregion
        #region "添加联系人订阅"
        private void AddConForSub(List<TreeNode> lstConsForSub, bool ISAddOrNot)
        {
            // Subscribes presence for a batch of contact nodes when ISAddOrNot is true, or
            // unsubscribes them when it is false. Subscribing records each node in lstSubscibe and
            // under its sip: key, sends a <Users> list through AddContractsForSubscribe, and
            // paints each node with a merged presence-and-photo icon taken from the reply.
            // Unsubscribing removes the nodes from both places and asks to unsubscribe only
            // accounts that no other subscribed node still shows.
            int i, j;
            string result;
            int begIndex;
            string strLabelOCAccount = "<ContactOCAccount>";
            int intContactOCAccountLength = strLabelOCAccount.Length;
            int intIndex;
            int intSipLength;
            string strStatus;
            string strLeft;
            Bitmap bitPicIcon;
            Bitmap bitPicTmp;
            string strUser;
            int intIndexLenth;
            string strIndexOC;
            Image imgIcon;
            string resultContract;
            LyncClient lc;
            if (ISAddOrNot)
            {
                string strUsers = "<Users>";
                foreach (TreeNode lstConsNode in lstConsForSub)
                {
                    // Nodes are appended without a duplicate check, so callers pass only nodes
                    // that are not yet subscribed; GetTreeVisibleNodes does this by comparing with
                    // the previous visible set.
                    listNodes.lstSubscibe.Add(lstConsNode);
                    string strData = lstConsNode.Tag.ToString();
                    begIndex = strData.IndexOf("</ContactOCAccount>") - intContactOCAccountLength;
                    string strAccount = strData.Substring(strData.IndexOf("<ContactOCAccount>") + intContactOCAccountLength, begIndex - strData.IndexOf("<ContactOCAccount>"));
                    // Only contacts with an account get a sip: key, and the first node registered
                    // for an account keeps it.
                    if (strAccount != "")
                    {
                        if (!m_pTreeNodeDictionary.ContainsKey("sip:" + strAccount))
                        {
                            m_pTreeNodeDictionary.Add("sip:" + strAccount, lstConsNode);
                        }
                    }
                    strUsers = strUsers + "<User>" + strAccount + "</User>";
                }
                strUsers = strUsers + "</Users>";
                //添加订阅联系人
                result = AddContractsForSubscribe(strUsers, true);
                string strBeforeSip = "sip:";
                // The running Lync client is fetched once per batch for the photo lookups below.
                lc = LyncClient.GetClient();
                while (result.IndexOf("|") > -1)
                {
                    // The reply is read as repeated "sip:account,status|" records. For
                    // "sip:a@b,3500|" the account is the text between "sip:" and the comma, "a@b",
                    // and the status is the text between the comma and the pipe, "3500".
                    intSipLength = result.IndexOf(",") - result.IndexOf("sip:");
                    strLeft = result.Substring(result.IndexOf("sip:") + strBeforeSip.Length, intSipLength - strBeforeSip.Length);
                    intIndex = -1 - result.IndexOf(",");
                    strStatus = result.Substring(result.IndexOf(",") + 1, result.IndexOf("|") + intIndex);
                    result = result.Substring(result.IndexOf("|") + 1);
                    // Every subscribed node with that account is repainted, not just the nodes in
                    // this batch, so a contact shown under several organizations gets the same
                    // icon everywhere.
                    for (i = 0; i < listNodes.lstSubscibe.Count; i++)
                    {
                        resultContract = listNodes.lstSubscibe[i].Tag.ToString();
                        intIndexLenth = resultContract.IndexOf("</ContactOCAccount>") - intContactOCAccountLength;
                        strIndexOC = resultContract.Substring(resultContract.IndexOf("<ContactOCAccount>") + intContactOCAccountLength, intIndexLenth - resultContract.IndexOf("<ContactOCAccount>"));
                        if (strLeft == strIndexOC)
                        {
                            j = 0;
                            // A status that is not an integer throws here, outside the inner try,
                            // and ends the whole batch; when called from GetTreeVisibleNodes that
                            // exception is swallowed.
                            int iStatus = System.Convert.ToInt32(strStatus);
                            // Availability codes map to a slot in imageListPresence: 0 and 18500
                            // to 6, 3500 to 0, 6500 to 2, 9500 to 4, and 12500 and 15500 to 1. Any
                            // other code keeps slot 0. ContactInformationChanged uses the same
                            // table in both of its passes.
                            switch (iStatus)
                            {
                                case 0:
                                    {
                                        j = 6;
                                        break;
                                    }
                                //online
                                case 3500:
                                    {
                                        j = 0;
                                        break;
                                    }
                                case 6500:
                                    {
                                        j = 2;
                                        break;
                                    }
                                case 9500:
                                    {
                                        j = 4;
                                        break;
                                    }
                                case 12500:
                                case 15500:
                                    {
                                        j = 1;
                                        break;
                                    }
                                case 18500:
                                    {
                                        j = 6;
                                        break;
                                    }
                            }
                            try
                            {
                                // The key joins the account and the slot, e.g. sip:a@b2 for slot
                                // 2, so each contact gets at most one merged icon per slot, and
                                // later presence changes only switch keys.
                                strUser = "sip:" + strIndexOC + j;
                                if (!imgState.Images.ContainsKey(strUser))
                                {
                                    // A new icon needs the Lync photo: the photo is also kept in
                                    // imageListTemp under the same key, and MergeImageHorizontal
                                    // puts the presence badge to the left of it. If the client
                                    // returns no photo, the node keeps its current icon.
                                    Object info = lc.ContactManager.GetContactByUri("sip:" + strIndexOC).GetContactInformation(ContactInformationType.Photo);
                                    if (info != null)
                                    {
                                        imgIcon = Image.FromStream((Stream)info);
                                        imageListTemp.Images.Add(strUser, imgIcon);
                                        bitPicIcon = new Bitmap(imageListPresence.Images[j]);
                                        bitPicTmp = new Bitmap(imageListTemp.Images[strUser]);
                                        imgIcon = MergeImageHorizontal(bitPicIcon, bitPicTmp);
                                        imgState.Images.Add(strUser, imgIcon);
                                        listNodes.lstSubscibe[i].ImageKey = strUser;
                                        listNodes.lstSubscibe[i].SelectedImageKey = strUser;
                                    }
                                }
                                else
                                {
                                    listNodes.lstSubscibe[i].ImageKey = strUser;
                                    listNodes.lstSubscibe[i].SelectedImageKey = strUser;
                                }
                            }
                            catch (System.Exception)
                            {
                                //处理暂时没有头像的问题
                                strUser = "sip:" + strIndexOC + j;
                                // When anything in the try throws, the icon is merged from the
                                // default photo at imageListTemp index 0 instead and cached under
                                // the same key, so no photo is fetched later for that account and
                                // slot.
                                if (!imgState.Images.ContainsKey(strUser))
                                {
                                    bitPicIcon = new Bitmap(imageListPresence.Images[j]);
                                    bitPicTmp = new Bitmap(imageListTemp.Images[0]);
                                    imgIcon = MergeImageHorizontal(bitPicIcon, bitPicTmp);
                                    imgState.Images.Add(strUser, imgIcon);
                                    listNodes.lstSubscibe[i].ImageKey = strUser;
                                    listNodes.lstSubscibe[i].SelectedImageKey = strUser;
                                }
                                else
                                {
                                    listNodes.lstSubscibe[i].ImageKey = strUser;
                                    listNodes.lstSubscibe[i].SelectedImageKey = strUser;
                                }
                            }
                        }

                    }
                }
                // Subscribing ends here; the code below is the removal path.
                return;
            }
            //清除操作->先清除订阅列表中相应的联系人----删除listNodes.lstSubscibe中相应联系人
            foreach (TreeNode lstConsNode in lstConsForSub)
            {
                // Each node leaves lstSubscibe and its sip: key is dropped even when another node
                // with the same account stays subscribed; that other node is then repainted only
                // through the beforeTreeNodes pass in ContactInformationChanged.
                string labesStr = lstConsNode.Tag.ToString();
                int iLabelLengths = labesStr.IndexOf("</ContactOCAccount>") - intContactOCAccountLength;
                string strContenttemp = labesStr.Substring(labesStr.IndexOf("<ContactOCAccount>") + intContactOCAccountLength, iLabelLengths - labesStr.IndexOf("<ContactOCAccount>"));
                listNodes.lstSubscibe.Remove(lstConsNode);
                if (m_pTreeNodeDictionary.ContainsKey("sip:" + strContenttemp) == true)
                {
                    m_pTreeNodeDictionary.Remove("sip:" + strContenttemp);
                }
            }
            // Any node whose Name, the contact id, still matches a remaining subscribed node is
            // dropped from the batch, so an account shown elsewhere stays subscribed. The inner
            // loop runs backwards so removals do not skip entries, and it edits the caller's list
            // in place.
            for (i = 0; i < listNodes.lstSubscibe.Count; i++)
            {
                for (j = lstConsForSub.Count - 1; j >= 0; j--)
                {
                    if (lstConsForSub[j].Name == listNodes.lstSubscibe[i].Name)
                    {
                        lstConsForSub.Remove(lstConsForSub[j]);
                    }
                }
            }
            string strSubArrayTemp = "<Users>";
            foreach (TreeNode item in lstConsForSub)
            {
                string items = item.Tag.ToString();
                int insLengths = items.IndexOf("</ContactOCAccount>") - intContactOCAccountLength;
                string strSubArray = items.Substring(items.IndexOf("<ContactOCAccount>") + intContactOCAccountLength, insLengths - items.IndexOf("<ContactOCAccount>"));
                strSubArrayTemp = strSubArrayTemp + "<User>" + strSubArray + "</User>";
            }
            strSubArrayTemp = strSubArrayTemp + "</Users>";
            // An empty batch sends no request.
            if (strSubArrayTemp != "<Users></Users>")
            {
                AddContractsForSubscribe(strSubArrayTemp, false);
            }
        }
        #endregion
        #region "侦听联系人呈现状态改变"
        /// <summary>
        /// Handles a presence change for the contact whose URI, with its sip: prefix, is SipCount.
        /// It first repaints the node registered under that URI in m_pTreeNodeDictionary, then
        /// every visible node in beforeTreeNodes with the same account, using the slot table and
        /// icon keys of AddConForSub so both passes reuse one cached icon. There is no
        /// default-photo fallback here: a missing photo or any exception leaves the node's icon as
        /// it was.
        /// </summary>
        public override void ContactInformationChanged(int Availability, string PresenceInfo, string DisplayName, string SipCount)
        {
            int j, i;
            string strUser;
            int begIndex;
            string strLabelOCAccount = "<ContactOCAccount>";
            int intContactOCAccountLength = strLabelOCAccount.Length;
            string strRight;
            TreeNode treeNode;
            object info;
            Image img;
            Image imgIcon;
            Bitmap bitPicIcon;
            Bitmap bitPicTmp;
            // The client is fetched before any check, so a running Lync client is needed even for
            // URIs this tree does not show.
            LyncClient lc = LyncClient.GetClient();
            if (m_pTreeNodeDictionary != null)
            {
                if (SipCount != null)
                {
                    if (m_pTreeNodeDictionary.ContainsKey(SipCount) == true)
                    {
                        treeNode = m_pTreeNodeDictionary[SipCount];
                        j = 0;
                        switch (Availability)
                        {
                            case 0:
                                {
                                    j = 6;
                                    break;
                                }
                            //online
                            case 3500:
                                {
                                    j = 0;
                                    break;
                                }
                            case 6500:
                                {
                                    j = 2;
                                    break;
                                }
                            case 9500:
                                {
                                    j = 4;
                                    break;
                                }
                            case 12500:
                            case 15500:
                                {
                                    j = 1;
                                    break;
                                }
                            case 18500:
                                {
                                    j = 6;
                                    break;
                                }
                        }
                        try
                        {
                            strUser = SipCount + j;
                            // An existing icon for this key is reused, so only the first change to
                            // a given slot fetches the photo.
                            if (!imgState.Images.ContainsKey(strUser))
                            {
                                info = lc.ContactManager.GetContactByUri(SipCount).GetContactInformation(ContactInformationType.Photo);
                                if (info != null)
                                {
                                    img = Image.FromStream((Stream)info);
                                    imageListTemp.Images.Add(strUser, img);
                                    bitPicIcon = new Bitmap(imageListPresence.Images[j]);
                                    bitPicTmp = new Bitmap(imageListTemp.Images[strUser]);
                                    imgIcon = MergeImageHorizontal(bitPicIcon, bitPicTmp);
                                    imgState.Images.Add(strUser, imgIcon);
                                    treeNode.ImageKey = strUser;
                                    treeNode.SelectedImageKey = strUser;
                                }
                            }
                            else
                            {
                                treeNode.SelectedImageKey = strUser;
                                treeNode.ImageKey = strUser;
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
            }
            //呈现状态改变
            begIndex = strLabelOCAccount.Length;
            // This pass reaches nodes that share an account with the registered node, since the
            // dictionary keeps one node per account. Substring(4) strips the four characters of
            // "sip:" to compare with the bare account in the Tag.
            for (i = 0; i < listNodes.beforeTreeNodes.Count; i++)
            {
                string equalTo = listNodes.beforeTreeNodes[i].Tag.ToString();
                int ttIndex = equalTo.IndexOf("</ContactOCAccount>") - begIndex;
                strRight = equalTo.Substring(equalTo.IndexOf("<ContactOCAccount>") + begIndex, ttIndex - equalTo.IndexOf("<ContactOCAccount>"));
                if (strRight == SipCount.Substring(4))
                {
                    TreeNode equalResultNode = listNodes.beforeTreeNodes[i];
                    j = 0;
                    switch (Availability)
                    {
                        case 0:
                            {
                                j = 6;
                                break;
                            }
                        //online
                        case 3500:
                            {
                                j = 0;
                                break;
                            }
                        case 6500:
                            {
                                j = 2;
                                break;
                            }
                        case 9500:
                            {
                                j = 4;
                                break;
                            }
                        case 12500:
                        case 15500:
                            {
                                j = 1;
                                break;
                            }
                        case 18500:
                            {
                                j = 6;
                                break;
                            }
                    }
                    try
                    {
                        string EqualKeys = "sip:" + SipCount.Substring(4) + j;
                        if (!imgState.Images.ContainsKey(EqualKeys))
                        {
                            object mInfo = lc.ContactManager.GetContactByUri("sip:" + SipCount.Substring(4)).GetContactInformation(ContactInformationType.Photo);
                            if (mInfo != null)
                            {
                                Image imgs = Image.FromStream((Stream)mInfo);
                                imageListTemp.Images.Add(EqualKeys, imgs);
                                Bitmap bitPics = new Bitmap(imageListPresence.Images[j]);
                                Bitmap bitPicTmps = new Bitmap(imageListTemp.Images[EqualKeys]);
                                Bitmap bitPicIocno = MergeImageHorizontal(bitPics, bitPicTmps);
                                imgState.Images.Add(EqualKeys, bitPicIocno);
                                equalResultNode.ImageKey = "sip:" + SipCount.Substring(4) + j;
                                equalResultNode.SelectedImageKey = "sip:" + SipCount.Substring(4) + j;
                            }
                        }
                        else
                        {
                            equalResultNode.SelectedImageKey = "sip:" + SipCount.Substring(4) + j;
                            equalResultNode.ImageKey = "sip:" + SipCount.Substring(4) + j;
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }
        #endregion
        #region "合并两张图片"
        /// <summary>   
        /// 横向合并图片   
        /// </summary>   
        /// <param name="firstMap">第一张图片</param>   
        /// <param name="secondMap">第二张图片</param>   
        /// <returns>合并图片</returns>   
        private Bitmap MergeImageHorizontal(Bitmap firstMap, Bitmap secondMap)
        {
            // Builds one bitmap with firstMap on the left and secondMap on the right by copying
            // raw rows through LockBits and unsafe pointers, so the project must allow unsafe
            // code. All three bitmaps are locked as 24-bit RGB, three bytes per pixel. The result
            // is as wide as both images together and as tall as the taller one, and any exception
            // returns null.
            unsafe
            {
                try
                {
                    //长宽度   
                    Bitmap results = null;
                    int imgfirstwidth = firstMap.Width;
                    int imgfirstheight = firstMap.Height;
                    int imgsecondwidth = secondMap.Width;
                    int imgsecondheight = secondMap.Height;
                    BitmapData imgfirstdata = firstMap.LockBits(new Rectangle(0, 0, imgfirstwidth, imgfirstheight), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                    BitmapData imgseconddata = secondMap.LockBits(new Rectangle(0, 0, imgsecondwidth, imgsecondheight), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                    int calWidth = imgfirstwidth + imgsecondwidth;
                    int imgfirststride = imgfirstdata.Stride;
                    int imgseconestride = imgseconddata.Stride;
                    IntPtr imgfirstptr = imgfirstdata.Scan0;
                    IntPtr imgsecondsptr = imgseconddata.Scan0;
                    // For example, a 16x16 badge and a 32x32 photo give a 48x32 result.
                    int heigth = imgfirstheight;
                    if (imgfirstheight < imgsecondheight)
                    {
                        heigth = imgsecondheight;
                    }
                    int width = imgfirstwidth + imgsecondwidth;
                    results = new Bitmap(width, heigth);
                    Rectangle rect = new Rectangle(0, 0, width, heigth);
                    BitmapData bmpdata = results.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                    IntPtr ptr = bmpdata.Scan0;
                    int strides = bmpdata.Stride;

                    byte* first = (byte*)imgfirstptr;
                    byte* second = (byte*)imgsecondsptr;
                    byte* one = (byte*)ptr;

                    // Only the pixel bytes of each row are copied, width times three, not the row
                    // padding; source rows start at multiples of their own stride and output rows
                    // at multiples of the result's stride.
                    int widthbyte = imgfirstwidth * 3;
                    int firstindex = 0, firstpoint = 0;
                    for (int i = 0; i < imgfirstheight; i++)
                    {
                        firstindex = i * imgfirststride;
                        firstpoint = i * strides;
                        for (int j = 0; j < widthbyte; j++)
                        {
                            byte value = *(byte*)(j + firstindex + first);
                            *(byte*)(j + firstpoint + one) = value;
                        }
                    }

                    widthbyte = imgsecondwidth * 3;
                    int secondindex = 0, secondpoint = 0;
                    for (int i = 0; i < imgsecondheight; i++)
                    {
                        secondindex = i * imgseconestride;
                        // The second image's rows begin imgfirststride bytes into each output row,
                        // right after the first image's row; for a 16-pixel-wide first image that
                        // is 48 bytes, exactly 16 pixels.
                        secondpoint = (i * strides) + imgfirststride;
                        for (int j = 0; j < widthbyte; j++)
                        {
                            byte value = *(byte*)(j + secondindex + second);
                            *(byte*)(j + secondpoint + one) = value;
                        }
                    }
                    // All three bitmaps are unlocked before the result is returned, so they can be
                    // drawn and reused afterwards.
                    results.UnlockBits(bmpdata);
                    firstMap.UnlockBits(imgfirstdata);
                    secondMap.UnlockBits(imgseconddata);
                    return results;
                }
                catch (Exception)
                {

                }
                return null;
            }
        }
        #endregion
        #region "-请求被选中的用户的Tag数据"
        /// <summary>
        /// Expanding or collapsing changes which rows are on screen, so the visible set and the
        /// presence subscriptions are recomputed each time.
        /// </summary>
        private void LyncPlusOrganTreeCtrl_AfterExpand(object sender, TreeViewEventArgs e)
        {
            GetTreeVisibleNodes();
        }

        private void LyncPlusOrganTreeCtrl_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            GetTreeVisibleNodes();
        }
        #endregion
        #region "呈现状态提示"
        /// <summary>
        /// 【呈现状态提示】
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LyncPlusOrganTreeCtrl_NodeMouseHover(object sender, TreeNodeMouseHoverEventArgs e)
        {
            // Builds the tooltip for a contact node from Lync: the personal note first, then the
            // private line and the location, each on its own line when non-empty. Only nodes with
            // the contact marker and a non-empty account are handled, and the tooltip is rebuilt
            // on each hover, so it shows the client's current data.
            if (e.Node.Tag != null)
            {
                string strTip;
                string strData = e.Node.Tag.ToString();
                if (strData.Substring(0, 36) == "3827329D-8575-4344-8597-421720351D5E")
                {
                    Contact contact;
                    //过滤数据数据
                    string strLabelOCAccount = "<ContactOCAccount>";
                    int intContactOCAccountLength = strLabelOCAccount.Length;
                    int indexString = strData.IndexOf("</ContactOCAccount>") - intContactOCAccountLength;
                    // The account is prefixed with "sip:"; an empty account leaves exactly "sip:",
                    // which the next check skips.
                    string strUser = "sip:" + strData.Substring(strData.IndexOf("<ContactOCAccount>") + intContactOCAccountLength, indexString - strData.IndexOf("<ContactOCAccount>"));
                    if (strUser != "sip:")
                    {

                        contact = LyncClient.GetClient().ContactManager.GetContactByUri(strUser);
                        strTip = "";
                        //个性签名
                        string strPresenceNote = (string)contact.GetContactInformation(ContactInformationType.PersonalNote);
                        string strAcc = "";
                        string strPrivateLine = strAcc;
                        string location2 = strAcc;
                        // The private line and the location are read in their own try blocks, so a
                        // failure on either leaves it empty and the tooltip still shows the rest.
                        try
                        {
                            strPrivateLine = (string)contact.GetContactInformation(ContactInformationType.PrivateLine);
                        }
                        catch (System.Exception)
                        {
                        }
                        try
                        {
                            location2 = (string)contact.GetContactInformation(ContactInformationType.Location);
                        }
                        catch (System.Exception)
                        {
                        }
                        strTip = strTip + strPresenceNote;
                        if (strPrivateLine != "")
                        {
                            strTip = strTip + "\r\n个人签名: " + strPrivateLine;
                        }
                        if (location2 != "")
                        {
                            strTip = strTip + "\r\n位置: " + location2;
                        }
                        e.Node.ToolTipText = strTip;
                    }
                }
            }
        }

        #endregion
        #region "释放资源"
        protected override void Dispose(bool disposing)
        {
            // Disposing runs in three stages linked by finally blocks, so the components
            // container, the base control and lblTreMsg are each reached even if an earlier stage
            // throws. On the finalizer path only the base class is called.
            if (disposing)
            {
                try
                {
                    this.DisposeComponents();
                }
                finally
                {
                    try
                    {
                        base.Dispose(true);
                    }
                    finally
                    {
                        this.lblTreMsg.Dispose();
                    }
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
        static LyncPlusOrganizationCtrl()
        {
        }
        #endregion
    }
}
