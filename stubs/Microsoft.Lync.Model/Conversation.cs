// Stand-in for the IM client's SDK: conversations, their participants and IM modalities, kept in memory.
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Conversation
{
    public enum ModalityTypes { InstantMessage }
    public enum ModalityAction { SendInstantMessage }
    public enum ConversationAction { AddImModality }
    public enum ConversationProperty { GroupConversationId }
    public enum InstantMessageContentType { PlainText }
    public enum ModalityState { Disconnected, Connected }

    public class ConversationManagerEventArgs : EventArgs
    {
        public ConversationManagerEventArgs(Conversation pConversation)
        {
            Conversation = pConversation;
        }
        public Conversation Conversation { get; }
    }

    public class ParticipantCollectionChangedEventArgs : EventArgs
    {
        public ParticipantCollectionChangedEventArgs(Participant pParticipant)
        {
            Participant = pParticipant;
        }
        public Participant Participant { get; }
    }

    public class MessageSentEventArgs : EventArgs
    {
        public IDictionary<InstantMessageContentType, string> Contents { get; } = new Dictionary<InstantMessageContentType, string>();
    }

    public class ConversationActionAvailabilityEventArgs : EventArgs
    {
    }

    public class ModalityStateChangedEventArgs : EventArgs
    {
        public ModalityState NewState { get; set; }
    }

    public class ConversationManager
    {
        public List<Conversation> Conversations { get; } = new List<Conversation>();
        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;
        public event EventHandler<ConversationManagerEventArgs> ConversationRemoved;

        public Conversation AddConversation()
        {
            Conversation pConversation = new Conversation(this);
            Conversations.Add(pConversation);
            ConversationAdded?.Invoke(this, new ConversationManagerEventArgs(pConversation));
            return pConversation;
        }

        internal void Remove(Conversation pConversation)
        {
            if (Conversations.Remove(pConversation))
                ConversationRemoved?.Invoke(this, new ConversationManagerEventArgs(pConversation));
        }
    }

    public class Conversation
    {
        readonly ConversationManager m_pManager;

        internal Conversation(ConversationManager pManager)
        {
            m_pManager = pManager;
            Modalities[ModalityTypes.InstantMessage] = new InstantMessageModality(this, null);
        }

        public IList<Participant> Participants { get; } = new List<Participant>();
        public IDictionary<ModalityTypes, Modality> Modalities { get; } = new Dictionary<ModalityTypes, Modality>();
        public IDictionary<ConversationProperty, object> Properties { get; } = new Dictionary<ConversationProperty, object>();
        /// <summary>The plain text of each message sent in this conversation.</summary>
        public List<string> Messages { get; } = new List<string>();
        public event EventHandler<ParticipantCollectionChangedEventArgs> ParticipantAdded;
        public event EventHandler<ParticipantCollectionChangedEventArgs> ParticipantRemoved;

        /// <summary>A conversation can act until it ends.</summary>
        public bool CanInvoke(ConversationAction action)
        {
            // The action is ignored here: the answer is true until End removes the conversation.
            // The Lync SDK instead answers for each action.
            return m_pManager.Conversations.Contains(this);
        }

        public Participant AddParticipant(Contact pContact)
        {
            Participant pParticipant = new Participant(this, pContact);
            Participants.Add(pParticipant);
            ParticipantAdded?.Invoke(this, new ParticipantCollectionChangedEventArgs(pParticipant));
            return pParticipant;
        }

        public void RemoveParticipant(Participant pParticipant)
        {
            if (Participants.Remove(pParticipant))
                ParticipantRemoved?.Invoke(this, new ParticipantCollectionChangedEventArgs(pParticipant));
        }

        /// <summary>Merging moves this conversation's participants into pTarget when it ends.</summary>
        public IAsyncResult BeginMerge(Conversation pTarget, ModalityTypes modalityTypes, AsyncCallback callback, object state)
        {
            // Here the merge completes at once and runs the callback before returning, unlike the
            // Lync SDK, where the merge finishes asynchronously.
            return CompletedResult.Complete(new[] { this, pTarget }, callback, state);
        }

        public void EndMerge(IAsyncResult ar)
        {
            Conversation[] pPair = (Conversation[])((CompletedResult)ar).Data;
            if (pPair[0] != this)
                throw new ArgumentException("The merge was begun on another conversation.");
            foreach (Participant pParticipant in new List<Participant>(pPair[0].Participants)) {
                pPair[0].RemoveParticipant(pParticipant);
                pPair[1].AddParticipant(pParticipant.Contact);
            }
        }

        public void End()
        {
            m_pManager.Remove(this);
        }
    }

    public class Participant
    {
        internal Participant(Conversation pConversation, Contact pContact)
        {
            Conversation = pConversation;
            Contact = pContact;
            Modalities[ModalityTypes.InstantMessage] = new InstantMessageModality(pConversation, this);
        }

        public Contact Contact { get; }
        public Conversation Conversation { get; }
        public IDictionary<ModalityTypes, Modality> Modalities { get; } = new Dictionary<ModalityTypes, Modality>();
    }

    public class Modality
    {
        internal Modality(Conversation pConversation, Participant pParticipant)
        {
            Conversation = pConversation;
            Participant = pParticipant;
        }

        public Conversation Conversation { get; }
        public Participant Participant { get; }

        public bool CanInvoke(ModalityAction action)
        {
            return Conversation.CanInvoke(ConversationAction.AddImModality);
        }
    }

    public class InstantMessageModality : Modality
    {
        internal InstantMessageModality(Conversation pConversation, Participant pParticipant) : base(pConversation, pParticipant)
        {
        }

        /// <summary>
        /// This stub never raises the event, whereas in the Lync SDK it fires when a message
        /// arrives.
        /// </summary>
        public event EventHandler<MessageSentEventArgs> InstantMessageReceived;

        public IAsyncResult BeginSendMessage(IDictionary<InstantMessageContentType, string> formattedMessage, AsyncCallback callback, object state)
        {
            // Nothing is sent here. The callback runs before this returns, and EndSendMessage only
            // appends the plain text to Conversation.Messages, unlike the Lync SDK, which delivers
            // the message to the participants.
            return CompletedResult.Complete(formattedMessage, callback, state);
        }

        public void EndSendMessage(IAsyncResult ar)
        {
            IDictionary<InstantMessageContentType, string> pMessage = (IDictionary<InstantMessageContentType, string>)((CompletedResult)ar).Data;
            Conversation.Messages.Add(pMessage[InstantMessageContentType.PlainText]);
        }
    }
}
