/*
 * Plain data holders with public fields and no logic. ListTreeNodes keeps four lists of tree nodes
 * for the organization tree, and OrganizationDM holds one organization's id, parent id and name.
 */
using System.Collections.Generic;
using System.Windows.Forms;
namespace LyncPlus
{
	/// <summary>
	/// 通讯录节点列表：勾选的、右键选中的、已订阅的和上次可见的联系人
	/// </summary>
	public class ListTreeNodes
	{
		public List<TreeNode> lstTreeNodes = new List<TreeNode>();
		public List<TreeNode> MSRightlstTreeNodes = new List<TreeNode>();
		public List<TreeNode> lstSubscibe = new List<TreeNode>();
		public List<TreeNode> beforeTreeNodes = new List<TreeNode>();
	}

	/// <summary>
	/// 组织机构实体
	/// </summary>
	public class OrganizationDM
	{
		public string OrgId;
		public string OrgParentId;
		public string OrgName;
	}
}
