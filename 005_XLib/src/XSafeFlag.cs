using System.Threading;

namespace XLib
{
	/// <summary>
	/// Implements a minimal semaphore that is thread-safe.
	/// </summary>
	public class XSafeFlag
	{
		/// <summary>
		/// Holds 0 or 1 only. Interlocked.Exchange makes each set or clear atomic, and volatile
		/// keeps IsTrue from reading a stale cached value.
		/// </summary>
		volatile int _flag;

		public XSafeFlag()
		{
			
		}

		/// <summary>
		/// Assign this instance's flag to 'true'.
		/// Returns 'true' if the assignment was successful.
		/// Will return 'false' if the flag is already 'true'.
		/// </summary>
		public bool AssignTrue ()
		{
			// Assigns _flag to 1 and returns original value
			// If original value was already 1; indicate failure
			int result = Interlocked.Exchange (ref _flag, 1);

			// Only one caller can see 0 returned from the exchange, so exactly one thread succeeds
			// until the flag is released.
			if (result == 0) {
				// Success. Return true
				// No other thread could have altered flag before assign
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Assign this instance's flag to 'false'.
		/// Return 'true' if the this was the first thread that released the flag.
		/// Will return 'false' if the flag was already 'false'.
		/// </summary>
		public bool AssignFalse ()
		{
			// Assigns _flag to 0 and returns original value
			int result = Interlocked.Exchange (ref _flag, 0);

			// As with AssignTrue, only one of several concurrent releases sees 1 returned.
			if (result == 1) {
				// FLAG was assigned to 0
				// Flag was true, return true
				return true;
			} else {
				// FLAG was assigned to 0
				// Flag was false, return false
				return false; // failure
			}
		}

		/// <summary>
		/// Determines if the flag is true.
		/// </summary>
		public bool IsTrue ()
		{
			// This is a snapshot; another thread may change the flag right after it is read.
			return _flag == 1;
		}

		/// <summary>
		/// Synonym for AssignTrue ()
		/// </summary>
		public bool ObtainFlag ()
		{
			return AssignTrue ();
		}

		/// <summary>
		/// Synonym for AssignFalse ()
		/// </summary>
		public bool ReleaseFlag ()
		{
			return AssignFalse ();
		}
	}
}
