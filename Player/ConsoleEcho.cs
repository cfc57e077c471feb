// The developer console draws its log as a label; the player shows on standard output what a typed
// command added to it, so the command's answer reaches the user.
using System;
using System.Text.RegularExpressions;

namespace GamePlayer
{
	public static class ConsoleEcho
	{
		/// <summary>The console's log as last drawn (empty while the console is closed or clear).</summary>
		public static string Text { get; private set; } = string.Empty;

		/// <summary>Takes each drawn label; the console's log is the one whose entries each start a line.</summary>
		public static void LabelDrawn(string text)
		{
			if (text != null && (text.Length == 0 || text[0] == '\n'))
				Text = text;
		}

		/// <summary>The lines of the log drawn now that were not in the log drawn before, without rich-text tags.</summary>
		public static string Added(string before)
		{
			string now = Text;
			string added;
			if (now.StartsWith(before))
			{
				added = now.Substring(before.Length);
			}
			else
			{
				// the log was trimmed at its front (or cleared): find where the old end lies in it
				string tail = before.Length > 200 ? before.Substring(before.Length - 200) : before;
				int at = tail.Length == 0 ? -1 : now.LastIndexOf(tail, StringComparison.Ordinal);
				added = at < 0 ? now : now.Substring(at + tail.Length);
			}
			return Regex.Replace(added, "<[^>]*>", string.Empty).Trim('\n');
		}

		public static void PrintAdded(string before)
		{
			string added = Added(before);
			if (added.Length == 0)
				return;
			foreach (string line in added.Split('\n'))
				Console.Out.WriteLine("console> " + line);
			Console.Out.Flush();
		}
	}
}
