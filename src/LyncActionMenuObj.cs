/*
 * Placeholder menu-action handler: the notify hook returns 0 unless a subclass overrides it, and
 * disposal follows the standard pattern with nothing of its own to release.
 */
using System;
using TangramCLR;
using System.Windows.Forms;
namespace LyncPlus
{
	public class LyncActionMenuObj : IDisposable
	{
		public LyncActionMenuObj()
		{
		}
		private void delete()
		{
		}
		public virtual int OnMenuActionNotify(TreeNode pNode,string strTag, string strXMLData)
		{
			return 0;
		}

		protected virtual void Dispose(bool disposing)
		{
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
