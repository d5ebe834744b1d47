/*
 * Declares an empty class whose constructor and test method do nothing.
 */
namespace LyncPlus
{
	public class LyncPlusBaseObj
	{
		public LyncPlusBaseObj()
		{
		}
		public void test()
		{

		}
	}


}
