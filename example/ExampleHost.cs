/*
 * Reads data.xml once at startup and puts its content where the LyncPlus controls look for it.
 * Each Contact element becomes a client contact with its availability, three text fields and an
 * optional photo. Each Group becomes a group, once per name. The XmlData and Menu texts go into
 * static fields of LyncCLRConnector, and each OrgData text is stored in a new LyncPlusOrgCtrl
 * under its OrgId. MenuActions.ShowCard reads LyncCLRConnector.SelectedNode, which the tree
 * control sets on a right click. ConversationWindow keeps the command id of each WM_COMMAND
 * (0x0111) it receives and shows it in its title.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using LyncPlus;
using Microsoft.Lync.Model;

namespace LyncPlusExample
{
    /// <summary>
    /// The host's part: fills the client (the SDK stand-in) and the controls' shared data from data.xml.
    /// </summary>
    public static class ExampleHost
    {
        /// <summary>
        /// Each of these is read from an attribute named exactly as the enum member, through
        /// type.ToString(). A missing attribute gives an empty string, because
        /// XmlElement.GetAttribute returns String.Empty for absent attributes.
        /// </summary>
        static readonly ContactInformationType[] s_pTexts = { ContactInformationType.PersonalNote, ContactInformationType.PrivateLine, ContactInformationType.Location };

        /// <summary>Loads the data and returns the LyncPlusOrgCtrl that holds each department's children.</summary>
        public static LyncPlusOrgCtrl Load(string strFile)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(strFile);
            ContactManager pContactManager = LyncClient.GetClient().ContactManager;
            foreach (XmlElement e in doc.SelectNodes("/Host/Contact"))
            {
                Contact pContact = pContactManager.AddContact(e.GetAttribute("Uri"));
                // int.Parse throws when Availability is missing or not a number, so every Contact
                // element needs it.
                pContact.SetContactInformation(ContactInformationType.Availability, int.Parse(e.GetAttribute("Availability")));
                foreach (ContactInformationType type in s_pTexts)
                    pContact.SetContactInformation(type, e.GetAttribute(type.ToString()));
                // The photo path is resolved against the folder of strFile, and the file's bytes
                // are stored as they are.
                if (e.HasAttribute("Photo"))
                    pContact.SetContactInformation(ContactInformationType.Photo, File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(strFile), e.GetAttribute("Photo"))));
            }
            foreach (XmlElement e in doc.SelectNodes("/Host/Group"))
            {
                // The name check keeps a group listed twice in the file from being added twice.
                if (!pContactManager.Groups.Exists(g => g.Name == e.GetAttribute("Name")))
                    pContactManager.Groups.Add(new Group(e.GetAttribute("Name")));
            }
            // SelectSingleNode returns null when the element is absent, and reading InnerText
            // would then throw. The file therefore needs both XmlData and Menu.
            LyncCLRConnector.XmlData = doc.SelectSingleNode("/Host/XmlData").InnerText;
            LyncCLRConnector.m_strBaseMenu = doc.SelectSingleNode("/Host/Menu").InnerText;
            LyncPlusOrgCtrl pOrgCtrl = new LyncPlusOrgCtrl();
            foreach (XmlElement e in doc.SelectNodes("/Host/OrgData"))
                pOrgCtrl[e.GetAttribute("OrgId")] = e.InnerText;
            return pOrgCtrl;
        }
    }

    /// <summary>The menu action that data.xml names: shows the selected contact's card.</summary>
    public class MenuActions
    {
        public static string ShowCard(string strData)
        {
            TreeNode pNode = LyncCLRConnector.SelectedNode;
            Form pCard = new Form { Text = "名片: " + pNode.Text, Width = 300, Height = 120 };
            pCard.Controls.Add(new Label { Text = pNode.Tag.ToString(), Dock = DockStyle.Fill });
            pCard.Show();
            // The card's title is handed back as the action's result string.
            return pCard.Text;
        }
    }

    /// <summary>Stands for the client's conversation window: it shows each WM_COMMAND it receives.</summary>
    public class ConversationWindow : Form
    {
        public int LastCommand;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x0111)
            {
                // For WM_COMMAND the command id arrives in WParam. It is kept in LastCommand so it
                // can be read after the message has passed.
                LastCommand = m.WParam.ToInt32();
                Text = "会话窗口 - WM_COMMAND " + LastCommand;
            }
            // The message is still passed on, so the form handles it as usual.
            base.WndProc(ref m);
        }
    }
}
