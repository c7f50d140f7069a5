// Stand-in for the IED manager host's message log (DRAVEVIO.PCM.Utility.Logging and
// DRAVEVIO.PCM.Utility.Exceptions). Constructing a message, or a tool exception, reports it; here the
// log is the console: category, text, and the caption of the node where one is given.
using System;

namespace DRAVEVIO.PCM.Utility.Logging
{
	public enum Category
	{
		Information,
		Informational,
		Warning,
		Error
	}

	public class PCMToolMessage
	{
		public PCMToolMessage(string text, Category category) : this(text, category, "", "")
		{
		}

		public PCMToolMessage(string text, Category category, string source, string caption)
		{
			Console.WriteLine(string.IsNullOrEmpty(caption) ? "{0}: {1}" : "{0}: {1} [{2}]", category, text, caption);
		}
	}
}

namespace DRAVEVIO.PCM.Utility.Exceptions
{
	using DRAVEVIO.PCM.Utility.Logging;

	public class PCMToolException : Exception
	{
		public PCMToolException(Exception innerException) : base(innerException.Message, innerException)
		{
			new PCMToolMessage(Message, Category.Error);
		}

		public PCMToolException(string message) : this(message, Category.Error)
		{
		}

		public PCMToolException(string message, Category category) : base(message)
		{
			new PCMToolMessage(message, category);
		}
	}
}
