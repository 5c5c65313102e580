/*
 * Holds the address to return to after an external sign-in.
 */
namespace DRAMELIA.Models
{
	public class ExternalLoginListViewModel
	{
		public string ReturnUrl
		{
			get;
			set;
		}
	}
}
