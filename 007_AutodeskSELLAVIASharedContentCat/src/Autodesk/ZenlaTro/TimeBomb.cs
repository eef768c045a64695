using System;
namespace Autodesk.ZenlaTro
{   
	/// <summary>
	/// Timebomb functionality for trial and beta builds
	/// </summary>
	internal sealed class TimeBomb // this class intentionally NOT static
	{
		// Expiration date
		private const int kExpirationYear = 2017;
		/// <summary>
		/// The expiration is built from these three constants with new DateTime, so an impossible
		/// month or day throws ArgumentOutOfRangeException on the first GetExpired call.
		/// </summary>
		private const int kExpirationMonth = 5;
		private const int kExpirationDay = 15;

		/// <summary>
		/// Controls whether the product does any time checking at all
		/// </summary>
		public static bool IsEnabled { get { return true; } }

		/// <summary>
		/// Processes the results of an expiration query. Determines the number of days remaining,
		/// and tests whether the specified date has elapsed.
		/// </summary>
		public static bool GetExpired(out int remainingDays)
		{
			// Time check
			return GetExpiredOnDateTime(out remainingDays, new DateTime(kExpirationYear, kExpirationMonth, kExpirationDay));
		}

		/// <summary>
		/// Processes the results of an expiration query with respect to a specified date. Determines 
		/// the number of days remaining, and tests whether the specified date has elapsed.
		/// </summary>
		private static bool GetExpiredOnDateTime(out int remainingDays, DateTime expiration)
		{
			// How many days remain?
			DateTime present = DateTime.Now;

			// Has it expired?
			if (present.CompareTo(expiration) > 0)
			{
				// The comparison is strict, so at exactly the expiration instant the build still
				// counts as not expired.
				remainingDays = 0;
				return true;
			}

			// No, not expired. Remaining days?
			TimeSpan daysRemaining = expiration.Subtract(present);
			// Floor drops partial days: 0.5 days left reports 0, and 1.5 days left reports 1.
			remainingDays = (int)Math.Floor(daysRemaining.TotalDays);
			
			// Not expired
			return false;
		}
		
		static bool m_tested = false;
		
		// Call this once, run it in the Debugger, and look at the values in the Autos window.
		// Do it with each change to the methods above.
        // should always be used when making updates to this component
		private static void SelfTest()
		{
			// The guard makes repeated calls do nothing, so the cases run once per process.
			if (m_tested) return;
			
			DateTime now = DateTime.Now;
			int remain = 0;
			bool result = false;
			
			// Each call overwrites result and remain, so inspect them in the debugger after every
			// line.
			result = GetExpiredOnDateTime(out remain, now.AddDays(-2.5)); // already expired
			result = GetExpiredOnDateTime(out remain, now.AddDays(-1.5)); // already expired
			result = GetExpiredOnDateTime(out remain, now.AddDays(-0.5)); // already expired
			// Half a day ahead is not expired, but Floor makes remaining days 0.
			result = GetExpiredOnDateTime(out remain, now.AddDays(0.5)); // should say 0, not expired
			result = GetExpiredOnDateTime(out remain, now.AddDays(1.5));
			result = GetExpiredOnDateTime(out remain, now.AddDays(2.5));
			
			m_tested = true;
		}
	}
}
