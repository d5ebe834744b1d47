using System.Runtime.InteropServices;
namespace LyncPlus
{
	/// <summary>
	/// Windows calls made by the toolbar buttons.
	/// </summary>
	public static class Module1
	{
		[DllImport("user32.dll")]
		public static extern int SendMessageW(int hWnd, uint Msg, int wParam, int lParam);
	}
}
