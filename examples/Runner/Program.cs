// The host's part of Unity: loads the menu scene, then runs the commands typed on standard input.
using System;
using UnityEngine;

namespace Runner
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			Host.Start();
			string line;
			while ((line = Console.ReadLine()) != null)
				if (!Host.Execute(line, Console.Out)) break;
			Network.Disconnect();
		}
	}
}
