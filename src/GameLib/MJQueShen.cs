namespace GameLib
{
    /// <summary>How many waiting players a QueShen gold match takes from the pool to start a game with the one asking.</summary>
    public enum EGameMatchState
    {
        None = 0,
        Gaming = 1,
    }
}
