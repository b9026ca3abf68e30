using System.IO;
using Runner;
using Xunit;

// The engine's state is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>Drives the runner as its standard input would, and gives back what it printed.</summary>
	public static class Play
	{
		public static string Run(params string[] lines)
		{
			StringWriter output = new StringWriter();
			foreach (string line in lines) Host.Execute(line, output);
			return output.ToString();
		}

		public static string Screen() { return Run("screen"); }
	}
}
