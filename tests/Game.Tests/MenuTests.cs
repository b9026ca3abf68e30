/*
 * Clicks through the menu scene's screens with Play.Run and checks the text the screen command
 * prints, one line per widget such as "button: Help". xUnit builds a new MenuTests for each test,
 * so the constructor's Host.Start makes every test begin from the login screen.
 */
using Runner;
using Xunit;

namespace Game.Tests
{
	/// <summary>The menu scene's screens, clicked through as a player would.</summary>
	public class MenuTests
	{
		public MenuTests() { Host.Start(); }

		[Fact]
		public void StartOpensOnTheLoginScreen()
		{
			string screen = Play.Screen();
			Assert.Contains("label: Login", screen);
			foreach (string button in new[] { "Facebook", "Play as Guest", "Full Screen", "Help" })
				Assert.Contains("button: " + button + "\n", screen);
		}

		[Fact]
		public void GuestSeesLevelsAndTrainingOnly()
		{
			string main = Play.Run("click Play as Guest", "screen");
			foreach (string row in new[] { "Water Capacity", "Water Pressure", "Refill Speed", "Jump Height", "Build Money" })
				Assert.Contains("label: " + row + "\nlabel: Lvl 0\n", main);
			Assert.Contains("label: 0\n", main);
			// A guest sees every level at 0 with no + button to raise it.
			Assert.DoesNotContain("button: +", main);
			Assert.DoesNotContain("Host Game", main);
			Assert.Contains("button: Training", main);
			string login = Play.Run("click Log in to play against other people.", "screen");
			Assert.Contains("label: Login", login);
		}

		[Fact]
		public void HelpGoesBackWhereItCameFromAndFullScreenToggles()
		{
			string help = Play.Run("click Play as Guest", "click Help", "screen");
			Assert.Contains("box: Objective:", help);
			Assert.Contains("Run over a flag to pick it up.", help);
			Assert.Contains("label: Water Capacity", Play.Run("click Back", "screen"));
			Assert.Contains("button: Window", Play.Run("click Full Screen", "screen"));
			Assert.True(UnityEngine.Screen.fullScreen);
			Assert.Contains("button: Full Screen", Play.Run("click Window", "screen"));
		}

		/// <summary>
		/// Each click moves the count by 2 and each team is half of one more: 11 gives 6 vs 6, four
		/// more - from 9 reach 1, where - vanishes, and 15 + from 1 reach 31, 16 vs 16, where +
		/// vanishes. The doubled backslash matches a literal backslash and n in the label, not a
		/// line break.
		/// </summary>
		[Fact]
		public void TrainingBotsStayOddFromOneToThirtyOne()
		{
			Assert.Contains("Bots:\\n11 (6 vs 6)", Play.Run("click Play as Guest", "click Training", "screen"));
			Assert.Contains("Bots:\\n9 (5 vs 5)", Play.Run("click -", "screen"));
			string low = Play.Run("click -", "click -", "click -", "click -", "screen");
			Assert.Contains("Bots:\\n1 (1 vs 1)", low);
			Assert.DoesNotContain("button: -", low);
			for (int i = 0; i < 15; i++) Play.Run("click +");
			string high = Play.Screen();
			Assert.Contains("Bots:\\n31 (16 vs 16)", high);
			Assert.DoesNotContain("button: +", high);
			Assert.Contains("label: Water Capacity", Play.Run("click Cancel", "screen"));
		}
	}
}
