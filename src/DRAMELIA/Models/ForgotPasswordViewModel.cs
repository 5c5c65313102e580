/*
 * Form model whose user name is required and labelled UserName.
 */
using System.ComponentModel.DataAnnotations;

namespace DRAMELIA.Models
{
	public class ForgotPasswordViewModel
	{
		[Required, Display(Name = "UserName")]
		public string UserName
		{
			get;
			set;
		}
	}
}
