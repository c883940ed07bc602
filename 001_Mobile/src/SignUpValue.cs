/*
 * Holds sign-up state: whether it was submitted, plus a crew ID, an email and a password.
 */
namespace Mobile
{
	public class SignUpValue
	{
		public bool Submitted { get; set; }
		public long CrewId { get; set; }
		public string Email { get; set; }
		public string Password { get; set; }
	}
}
