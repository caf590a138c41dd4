/*
 * Holds no state; its only constructor takes no arguments and does nothing.
 */
namespace Torritix.D3.Repository
{
	public class RepositoryProxy
    {
		public RepositoryProxy() 
		{

		}
    }
}
