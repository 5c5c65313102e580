/*
 * View model that holds a single, settable Purpose string.
 */
namespace DRAMELIA.Models
{
	public class FactorViewModel
	{
		public string Purpose
		{
			get;
			set;
		}
	}
}
