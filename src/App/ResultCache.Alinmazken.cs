using System;
using System.Threading;

namespace App
{
	public static partial class ResultCache
	{
		/// <summary>
		/// Runs a call into the script engine on a worker thread and waits at most the given time.
		/// Returns its result with a null error; on an exception or when the time runs out, returns
		/// default(T) and the reason. A call that overruns keeps running on its own thread; its late
		/// result is dropped.
		/// </summary>
		public static T Alinmazken<T>(Func<T> call, int milliseconds, out string error)
		{
			T result = default(T);
			Exception failure = null;
			var worker = new Thread(() =>
			{
				try { result = call(); }
				catch (Exception e) { failure = e; }
			}) { IsBackground = true };
			worker.Start();
			if (!worker.Join(milliseconds))
			{
				error = "no answer within " + milliseconds + " ms";
				return default(T);
			}
			error = failure == null ? null : SandboxHost.DescribeException(failure);
			return failure == null ? result : default(T);
		}
	}
}
