/// <summary>
/// Shared game data; the colour holders import it statically.
/// </summary>
public static class GameData
{
}
