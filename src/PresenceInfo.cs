namespace LyncPlus
{
	/// <summary>
	/// Presence change handed in by the host with message 0x1575: the availability, then pointers
	/// to the UTF-16 presence text, display name and sip URI.
	/// </summary>
	public unsafe struct PresenceInfo
	{
		public int iPeer;
		public char* pPresence;
		public char* pDisplayName;
		public char* pSipCount;
	}

	/// <summary>
	/// The host's native chat window, known here only by pointer.
	/// </summary>
	public struct CUCPlusIMWnd
	{
	}
}
