/*
 * Carries, along with its message, the list passed as noKeyRecipients, stored as the same
 * reference.
 */
using System;
using System.Collections.Generic;
namespace EShared {
	public class PublicKeyNotFoundException : Exception {
		public PublicKeyNotFoundException(string message, List<string> noKeyRecipients) : base(message) {
			this.NoKeyRecipients = noKeyRecipients;
		}

		public List<string> NoKeyRecipients { get; private set; }
	}
}
