/*
 * Formats the message and writes it to the System.Diagnostics trace listeners.
 */
namespace AuxiliaryFunctions
{
	public static class InternalTrace
	{
		public static void WriteLine(string format, params object[] args)
		{
			System.Diagnostics.Trace.WriteLine(string.Format(format, args));
		}
	}
}
