/*
 * Watches a ConversationManager and attaches handlers to each conversation and to each participant
 * in it. The constructor binds every private handler to a delegate field and subscribes the
 * conversation-added and conversation-removed handlers to the manager. After that, each new
 * conversation gets the participant-added and participant-removed handlers. Each added participant
 * that has an instant-message modality gets the message handler. When a conversation is removed,
 * the message handler is taken off its participants' modalities and the participant handlers are
 * taken off the conversation.
 */
namespace LyncPlus
{
    using System;
    using Microsoft.Lync.Model;
    using Microsoft.Lync.Model.Conversation;
    using Microsoft.Lync.Model.Extensibility;
    class LyncConnector
    {
        #region private
        /// <summary>
        /// Static, so every instance shares it and each new instance's constructor replaces it. The
        /// removal handler uses it to look up the conversation window.
        /// </summary>
        static private Automation m_pAutomation;
        private ConversationManager m_pManager;

        private System.EventHandler<ConversationActionAvailabilityEventArgs> m_pConversationActionAvailabilityEvent;
        /// <summary>
        /// Assigned once in the constructor, so the same delegate is used both to subscribe and to
        /// unsubscribe.
        /// </summary>
        private System.EventHandler<MessageSentEventArgs> m_pMessageSentEvent;
        private System.EventHandler<ContactInformationChangedEventArgs> m_pContactInformationChangedEvent;
        private System.EventHandler<ParticipantCollectionChangedEventArgs> m_pParticipantCollectionAddEvent;
        private System.EventHandler<ParticipantCollectionChangedEventArgs> m_pParticipantCollectionRemovedEvent;

        private System.EventHandler<ConversationManagerEventArgs> m_pConversationAdded;
        private System.EventHandler<ConversationManagerEventArgs> m_pConversationRemoved;
        
        /// <summary>
        /// Runs for each conversation the manager reports and attaches the stored participant
        /// handlers, so later participant changes reach Conversation_ParticipantAdded and
        /// Conversation_ParticipantRemoved. The window lookup uses a fresh automation object from
        /// LyncClient, not the static field. A null window is tolerated, and any exception ends the
        /// handler without reaching the event source.
        /// </summary>
        private void ConversationManager_ConversationAdded(Object sender, ConversationManagerEventArgs e)
        {
            try
            {
                    e.Conversation.ParticipantAdded += m_pParticipantCollectionAddEvent;
                    e.Conversation.ParticipantRemoved += m_pParticipantCollectionRemovedEvent;

                IntPtr ptr;
                LyncClient pLyncClient = LyncClient.GetClient();
                ConversationWindow w = LyncClient.GetAutomation().GetConversationWindow(e.Conversation);
                if (w != null)
                {
                    ptr = w.Handle;
                    ptr.ToInt32();
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Undoes what the added handlers attached. The message handler is removed from
        /// participants' modalities only when the conversation has more than one participant. With
        /// one participant or none, the loop is skipped and only the participant handlers are
        /// detached.
        /// </summary>
        private void ConversationManager_ConversationRemoved(Object sender, ConversationManagerEventArgs e)
        {
            ConversationWindow w = null;
            InstantMessageModality im = null;
            String strURI = null;
            try
            {
                w = m_pAutomation.GetConversationWindow(e.Conversation);
                int count = e.Conversation.Participants.Count;
                if (count > 1)
                {

                    for (int i = 0; i < count; i++)
                    {
                        // If this lookup throws, the outer catch ends the whole handler. The
                        // remaining participants and the two participant-handler removals below
                        // are then not reached.
                        im = ((InstantMessageModality)e.Conversation.Participants[i].Modalities[ModalityTypes.InstantMessage]);
                        if (im != null)
                        {
                            im.InstantMessageReceived -= m_pMessageSentEvent;
                            strURI = e.Conversation.Participants[i].Contact.Uri;
                        }
                    }
                }
                e.Conversation.ParticipantAdded -= m_pParticipantCollectionAddEvent;
                e.Conversation.ParticipantRemoved -= m_pParticipantCollectionRemovedEvent;
            }
            catch (Exception ex)
            {

            }
        }
        

        /// <summary>
        /// Routes this participant's instant messages to Participant_InstantMessageReceived by
        /// subscribing its instant-message modality. A participant whose modality entry is null is
        /// skipped.
        /// </summary>
        private void Conversation_ParticipantAdded(Object sender, ParticipantCollectionChangedEventArgs e)
        {
            try
            {
                InstantMessageModality pInstanceMessageModality;

                String strHashId = e.Participant.Contact.Uri;
                int iCount;


                pInstanceMessageModality = ((InstantMessageModality)e.Participant.Modalities[ModalityTypes.InstantMessage]);

                if (pInstanceMessageModality != null)
                    pInstanceMessageModality.InstantMessageReceived += m_pMessageSentEvent;

                iCount = e.Participant.Conversation.Participants.Count;

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Reads the group id and the participant count. If the property is not a string, the cast
        /// throws and the catch absorbs it.
        /// </summary>
        private void Conversation_ParticipantRemoved(Object sender, ParticipantCollectionChangedEventArgs e)
        {
            String strHashId;
            int iCount;

            try
            {
                Object pObj = e.Participant.Conversation.Properties[ConversationProperty.GroupConversationId];
                strHashId = (String)pObj;
                iCount = e.Participant.Conversation.Participants.Count;
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// The cast to InstantMessageModality holds because Conversation_ParticipantAdded attached
        /// this handler to a modality, which is then the sender. Only messages that carry
        /// plain-text content are looked at.
        /// </summary>
        private void Participant_InstantMessageReceived(Object sender, MessageSentEventArgs e)
        {
            try
            {
                if (e.Contents.ContainsKey(InstantMessageContentType.PlainText))
                {
                    InstantMessageModality participant = (InstantMessageModality)sender;
                    String strURL = participant.Participant.Contact.Uri;
                    int iCount = participant.Conversation.Participants.Count;


                }
            }
            catch (Exception ex)
            {

            }
        }
        private void Contact_ContactInformationChanged(Object sender, ContactInformationChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {

            }
        }
        #endregion
        static LyncConnector()
        {
        }
        /// <summary>
        /// The delegate fields are assigned before the two manager subscriptions because
        /// ConversationManager_ConversationAdded attaches the stored delegates. A += with a field
        /// that is still null would subscribe nothing.
        /// </summary>
        public LyncConnector(ConversationManager pManager)
        {
            m_pAutomation = LyncClient.GetAutomation();
            m_pManager = pManager;
            m_pMessageSentEvent = Participant_InstantMessageReceived;
            m_pContactInformationChangedEvent = Contact_ContactInformationChanged;
            m_pParticipantCollectionAddEvent = Conversation_ParticipantAdded;
            m_pParticipantCollectionRemovedEvent = Conversation_ParticipantRemoved;
            m_pConversationAdded = ConversationManager_ConversationAdded;
            m_pConversationRemoved = ConversationManager_ConversationRemoved;
            m_pManager.ConversationAdded += m_pConversationAdded;
            m_pManager.ConversationRemoved += m_pConversationRemoved;
        }
    }
}
