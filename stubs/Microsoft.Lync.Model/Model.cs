// Stand-in for the IM client's SDK (assembly Microsoft.Lync.Model), which can't be had here.
// It keeps the client's state in memory: contacts with their information, subscriptions, groups,
// conversations with their participants and the messages sent in them. Members that the real SDK
// lacks (AddContact, SetContactInformation, AddConversationWindow, Conversation.End) are how the
// example and the tests set that state, as the running client would.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Extensibility;

namespace Microsoft.Lync.Model
{
    public class LyncClientException : Exception
    {
        public LyncClientException(string message) : base(message)
        {
        }
    }

    public enum ContactInformationType
    {
        Availability,
        PersonalNote,
        PrivateLine,
        Location,
        Photo
    }

    public enum ContactSubscriptionRefreshRate
    {
        Low,
        High
    }

    public class ContactInformationChangedEventArgs : EventArgs
    {
    }

    public class LyncClient
    {
        static readonly LyncClient s_pClient = new LyncClient();
        static readonly Automation s_pAutomation = new Automation();

        public static LyncClient GetClient()
        {
            return s_pClient;
        }

        public static Automation GetAutomation()
        {
            return s_pAutomation;
        }

        public ContactManager ContactManager { get; } = new ContactManager();
        public ConversationManager ConversationManager { get; } = new ConversationManager();
    }

    public class ContactManager
    {
        readonly Dictionary<string, Contact> m_pContacts = new Dictionary<string, Contact>(StringComparer.OrdinalIgnoreCase);

        public List<Group> Groups { get; } = new List<Group>();

        /// <summary>Puts a contact into the client, or gives the one it has under that URI.</summary>
        public Contact AddContact(string strUri)
        {
            Contact pContact;
            if (!m_pContacts.TryGetValue(strUri, out pContact))
                m_pContacts[strUri] = pContact = new Contact(strUri);
            return pContact;
        }

        public Contact GetContactByUri(string strUri)
        {
            Contact pContact;
            if (strUri == null || !m_pContacts.TryGetValue(strUri, out pContact))
                throw new LyncClientException("No contact " + strUri);
            return pContact;
        }

        public ContactSubscription CreateSubscription()
        {
            return new ContactSubscription();
        }
    }

    public class Contact
    {
        readonly Dictionary<ContactInformationType, object> m_pInformation = new Dictionary<ContactInformationType, object>();

        internal Contact(string strUri)
        {
            Uri = strUri;
        }

        public string Uri { get; }

        /// <summary>The photo is kept as its bytes and handed out as a new stream at each call.</summary>
        public void SetContactInformation(ContactInformationType type, object value)
        {
            m_pInformation[type] = value;
        }

        public object GetContactInformation(ContactInformationType type)
        {
            object value;
            if (!m_pInformation.TryGetValue(type, out value))
                throw new LyncClientException(type + " is not available for " + Uri);
            byte[] pBytes = value as byte[];
            return pBytes != null ? new MemoryStream(pBytes) : value;
        }
    }

    public class ContactSubscription
    {
        public List<Contact> Contacts { get; } = new List<Contact>();

        public void AddContact(Contact pContact)
        {
            if (!Contacts.Contains(pContact))
                Contacts.Add(pContact);
        }

        public void RemoveContact(Contact pContact)
        {
            Contacts.Remove(pContact);
        }

        /// <summary>A contact's information here is always current, so there is nothing more to fetch.</summary>
        public void Subscribe(ContactSubscriptionRefreshRate rate, IEnumerable<ContactInformationType> types)
        {
        }
    }

    /// <summary>A group of the client's contact list.</summary>
    public class Group
    {
        public Group(string strName)
        {
            Name = strName;
        }

        public string Name { get; }
        public List<Contact> Contacts { get; } = new List<Contact>();

        public IAsyncResult BeginAddContact(Contact pContact, AsyncCallback callback, object state)
        {
            return CompletedResult.Complete(pContact, callback, state);
        }

        public void EndAddContact(IAsyncResult ar)
        {
            Contact pContact = (Contact)((CompletedResult)ar).Data;
            if (!Contacts.Contains(pContact))
                Contacts.Add(pContact);
        }
    }

    /// <summary>The client finishes every call at once: the callback runs before Begin returns.</summary>
    class CompletedResult : IAsyncResult
    {
        public object Data;
        public object AsyncState { get; private set; }
        public System.Threading.WaitHandle AsyncWaitHandle { get { return null; } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }

        public static IAsyncResult Complete(object data, AsyncCallback callback, object state)
        {
            CompletedResult ar = new CompletedResult { Data = data, AsyncState = state };
            if (callback != null)
                callback(ar);
            return ar;
        }
    }
}

namespace Microsoft.Lync.Model.Extensibility
{
    public class ApplicationRegistration
    {
    }

    public class Automation
    {
        readonly Dictionary<Conversation.Conversation, ConversationWindow> m_pWindows = new Dictionary<Conversation.Conversation, ConversationWindow>();

        /// <summary>Records the window that shows a conversation.</summary>
        public ConversationWindow AddConversationWindow(Conversation.Conversation pConversation, IntPtr hWnd)
        {
            return m_pWindows[pConversation] = new ConversationWindow(hWnd);
        }

        /// <summary>The window of the conversation, or null when it has none.</summary>
        public ConversationWindow GetConversationWindow(Conversation.Conversation pConversation)
        {
            ConversationWindow pWindow;
            m_pWindows.TryGetValue(pConversation, out pWindow);
            return pWindow;
        }
    }

    public class ConversationWindow
    {
        internal ConversationWindow(IntPtr hWnd)
        {
            Handle = hWnd;
        }

        public IntPtr Handle { get; }

        public void EndOpenExtensibilityWindow(IAsyncResult ar)
        {
        }
    }
}
