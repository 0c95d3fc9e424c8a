namespace GameLib
{
    /// <summary>Game rules shared by the grains.</summary>
    public static partial class GameHelp
    {
    }
}
