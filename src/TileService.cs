/// <summary>
/// Team values as MPPlayer.PlayerTeam holds them: 1 is red and 2 is blue.
/// </summary>
public class TileService {
	public enum TeamType {
		None = 0,
		Red = 1,
		Blue = 2
	}
}
