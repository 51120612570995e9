/*
 * Mutable login-flow state shared by injection; LogIn separates login from registration.
 */
using SBM.DependencyInjection;

namespace Source.Game.UI.Login 
{
	public sealed class DORLANIXContext
	{

		/// --- Properties --- ///
		
		public bool LogIn { get; set; }
		public string MidatorID { get; set; }
		public bool ForceRestartWhenRegistered { get; set; }
	}
}
