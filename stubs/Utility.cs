// Stand-in for the PCM host's utility library: tool messages and the tool exception, both of
// which log themselves to standard error when they are created.
using System;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.PCM.Utility.Logging
{
	public enum Category
	{
		Info,
		INFO
	}
}

namespace DRAVEVIO.PCM.Utility
{
	public class PCMToolMessage
	{
		public PCMToolMessage(string text, Category category) : this(text, category, "", null)
		{
		}

		public PCMToolMessage(string text, Category category, string source) : this(text, category, source, null)
		{
		}

		public PCMToolMessage(string text, Category category, string source, object target)
		{
			Console.Error.WriteLine(category + ": " + text);
		}
	}
}

namespace DRAVEVIO.PCM.Utility.Exceptions
{
	public class PCMToolException : Exception
	{
		public PCMToolException(string message) : base(message)
		{
			Console.Error.WriteLine("PCMToolException: " + Message);
		}

		public PCMToolException(Exception inner) : base(inner.Message, inner)
		{
			Console.Error.WriteLine("PCMToolException: " + Message);
		}
	}
}
