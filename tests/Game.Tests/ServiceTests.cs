/*
 * Each test starts a Service on a port it reports, points the game's http_proxy at that port, then
 * drives the game through Play commands and checks the screen text or the service's stored user.
 * xUnit builds a new instance per test, so each test gets its own service, which Dispose stops.
 */
using System;
using System.IO;
using GameService;
using Runner;
using Xunit;

namespace Game.Tests
{
	/// <summary>Sign-in and statistics through the game service stand-in, reached by http_proxy.</summary>
	public class ServiceTests : IDisposable
	{
		Service service;
		int port;

		public ServiceTests()
		{
			service = new Service(Path.Combine(AppContext.BaseDirectory, "users.json"));
			// Start returns the port actually used, which is kept so a later restart can listen on
			// the same address.
			port = service.Start(0);
			// This is set before Host.Start so the game's requests go to this service.
			Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
			Host.Start();
		}

		public void Dispose() { service.Stop(); }

		[Fact]
		public void FacebookSignsInAndShowsStatistics()
		{
			Assert.Contains("label: Downloading statistics...", Play.Run("click Facebook", "screen"));
			Assert.Contains("found Host Game", Play.Run("until \"Host Game\" 2000"));
			string main = Play.Screen();
			Assert.Contains("button: Join Game", main);
			Assert.Contains("label: 2\nlabel: 0/3", main);
			Assert.Contains("label: Water Pressure\nlabel: Lvl 1\nbutton: +", main);
			Assert.Contains("label: 1\n", main);
		}

		[Fact]
		public void SpendingAPointRaisesThatLevel()
		{
			Play.Run("click Facebook", "until \"Host Game\" 2000", "click + 2");
			Assert.Contains("found Lvl 2", Play.Run("until \"Lvl 2\" 2000"));
			Assert.Equal(2, service["1001"].att_water_pressure);
			Assert.Equal(0, service["1001"].attribute_points);
			string main = Play.Screen();
			Assert.Contains("label: Water Pressure\nlabel: Lvl 2\n", main);
			Assert.DoesNotContain("button: +", main);
		}

		[Fact]
		public void NoServiceEndsOnTheErrorScreen()
		{
			// With the service stopped before sign-in, the click should fail with a refused
			// connection.
			service.Stop();
			string screen = Play.Run("click Facebook", "until refused 2000", "screen");
			Assert.Contains("found refused", screen);
			Assert.DoesNotContain("button: Help", screen);
		}

		[Fact]
		public void UnknownSessionEndsOnInvalidSession()
		{
			Play.Run("click Facebook", "until \"Host Game\" 2000");
			service.Stop();
			// The new Service reloads the same file but does not know the session the client
			// already holds.
			service = new Service(Path.Combine(AppContext.BaseDirectory, "users.json"));
			service.Start(port);
			Assert.Contains("found Invalid session. Please reload the game.", Play.Run("click + 1", "until \"Invalid session. Please reload the game.\" 2000"));
		}
	}
}
