/*
 * Runs a delegate and swallows any exception it throws.
 */
using System;

namespace NormeVex {

	public static class Log {

		public static void SafeExecute(Action a) {
			// Ignore all exceptions
			try {
				a();
			}
			catch {
			}
		}
	}
}
