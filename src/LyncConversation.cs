/*
 * Holds the state of one conversation as public fields: IDs, participant SIPs and names, SQL text,
 * a window handle, the attached history and IM controls, participant counts, and a participant map
 * keyed by string. The constructor only creates that map; every other field starts empty, zero or
 * null. Disposal touches only the participant map, never the controls it references.
 */
using System;
using System.Collections.Generic;

namespace LyncPlus
{
	public class LyncConversation: IDisposable
	{
		public Boolean m_bReceivedCon=false;
		public string m_strConID="";
		public string m_strConfferenceID="";
		public string m_strSips="";
		public string m_strNames="";
		public string m_strID="";
		public string m_strSQLGUID="";
		public string m_strSQL="";
		public IntPtr m_nHandle=(IntPtr)0;
		public LyncLocalHistoryCtrl m_pLyncLocalHistoryCtrl=null;
		public LyncplusConversationCtrl m_pLyncplusIMCtrl=null;
		public int m_nParticipantCount=0;
		public int m_nParticipantDeltCount=0;
		public Dictionary<string, Microsoft.Lync.Model.Conversation.Participant> m_pLyncParticipantDictionary=null;
		public LyncConversation()
		{
			m_pLyncParticipantDictionary=new Dictionary<string,Microsoft.Lync.Model.Conversation.Participant>();
		}
		private void delete()
		{
			IDisposable disposable=m_pLyncParticipantDictionary as IDisposable;
			if(disposable!=null) {
				disposable.Dispose();
			}
		}

		/// <summary>
		/// This class declares no finalizer, so disposing arrives as true from Dispose below unless
		/// a subclass adds its own finalizer.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing== true) {
				IDisposable disposable=m_pLyncParticipantDictionary as IDisposable;
				if(disposable!=null) {
					disposable.Dispose();
				}
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

	}
}
