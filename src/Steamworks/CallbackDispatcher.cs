/*
 * Declares a static exception handler whose body takes no action on the exception it receives.
 */
using System;

namespace Steamworks
{
	public static class CallbackDispatcher
	{
		public static void ExceptionHandler(Exception e)
		{
		}
	}
}
