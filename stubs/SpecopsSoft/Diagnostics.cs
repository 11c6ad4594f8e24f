// Stands in for the maker's SpecopsSoft.Diagnostics library: event-log logging, the trace file
// and the error dialog.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace SpecopsSoft.Diagnostics
{
	public static class Logger
	{
		private static string source;

		public static void InitializeLogging(string source)
		{
			Logger.source = source;
		}

		/// <summary>Writes the exception to the event log as an error; an event log that can't be written to is ignored.</summary>
		public static void LogExceptionToEventLog(Exception ex)
		{
			try
			{
				if (!EventLog.SourceExists(source))
					EventLog.CreateEventSource(source, "Application");
				EventLog.WriteEntry(source, ex.ToString(), EventLogEntryType.Error);
			}
			catch
			{
			}
		}
	}

	/// <summary>While enabled, appends time-stamped lines naming the calling method to the trace file.</summary>
	public static class Tracer
	{
		private static readonly object sync = new object();
		private static string file;

		public static bool Enabled { get; set; }

		public static void InitializeTracing(bool enabled, string file)
		{
			Tracer.file = file;
			Enabled = enabled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void LogEntrance(params object[] args)
		{
			Write("Enter", args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void LogExit(params object[] args)
		{
			Write("Exit", args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Log(string message)
		{
			Write("Log", new object[] { message });
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void Write(string kind, object[] args)
		{
			if (!Enabled || file == null)
				return;
			// Frame 0 is this method, 1 the public Tracer method, 2 its caller.
			var method = new StackFrame(2).GetMethod();
			string caller = method == null ? "?" : method.DeclaringType?.Name + "." + method.Name;
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}({4})", DateTime.Now,
				Thread.CurrentThread.ManagedThreadId, kind, caller, string.Join(", ", (args ?? new object[0]).Select(a => a ?? "null")));
			lock (sync)
			{
				try
				{
					File.AppendAllText(file, line + Environment.NewLine);
				}
				catch (IOException)
				{
				}
			}
		}
	}

	public static class ErrorDialog
	{
		public static void DisplayError(IWin32Window owner, Exception ex)
		{
			DisplayError(owner, ex, null);
		}

		public static void DisplayError(IWin32Window owner, Exception ex, string message)
		{
			Tracer.Log((message ?? "") + " " + ex);
			string text = ex.GetType().Name + ": " + ex.Message;
			MessageBox.Show(owner, message == null ? text : message + "\n\n" + text, Application.ProductName,
				MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
