using System;

namespace commun
{
	/// <summary>
	/// Exception non commentee
	/// </summary>
	public class OException : System.Exception 
	{
		/// <summary>
		/// Constructors pass message and inner exception straight to System.Exception.
		/// </summary>
		public OException() {/* erreur non commentee */}
		public OException(string message) : base(message) {/* erreur commentee */}
		public OException(string message, Exception inner) : base(message, inner) {/* erreur imbriquee */}
	}
}
