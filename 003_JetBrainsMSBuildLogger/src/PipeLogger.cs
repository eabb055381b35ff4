using System.Text;
using Microsoft.Build.Framework;
using JetBrains.MSBuild.Logger.Channels;
using JetBrains.MSBuild.Logger.Infra.Imitations;

namespace JetBrains.MSBuild.Logger
{
	/// <summary>
	/// The MSBuild logger: <c>-logger:JetBrains.MSBuild.Logger.PipeLogger,&lt;this dll&gt;;&lt;pipe name&gt;</c>.
	/// It sends every build event to the reader channel of that name as one message, the UTF-8 text
	/// "&lt;event type&gt;\t&lt;message&gt;".
	/// </summary>
	public class PipeLogger : Microsoft.Build.Framework.ILogger
	{
		private LifetimeDefinition myLifetimeDefinition;

		public LoggerVerbosity Verbosity { get; set; }

		/// <summary>
		/// The pipe name, from the text after ';' in the -logger switch.
		/// </summary>
		public string Parameters { get; set; }

		public void Initialize(IEventSource eventSource)
		{
			myLifetimeDefinition = Lifetimes.Define(EternalLifetime.Instance, nameof(PipeLogger));
			var writer = NamedPipeMessageChannel.Factory.CreateWriter<BuildEventArgs>(
				myLifetimeDefinition.Lifetime, Parameters, Serialize, Infra.Imitations.Logger.GetLogger<PipeLogger>());
			eventSource.AnyEventRaised += (sender, args) => writer.Write(args);
		}

		/// <summary>
		/// Waits until every event written so far has been sent, then closes the pipe.
		/// </summary>
		public void Shutdown()
		{
			myLifetimeDefinition.Terminate();
		}

		private static void Serialize(BuildEventArgs args, ref byte[] buffer, out uint cb)
		{
			var text = args.GetType().Name + "\t" + args.Message;
			var count = Encoding.UTF8.GetByteCount(text);
			if (buffer.Length < count)
				buffer = new byte[count];
			cb = (uint) Encoding.UTF8.GetBytes(text, 0, text.Length, buffer, 0);
		}
	}
}
