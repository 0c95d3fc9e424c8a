namespace GameLib
{
    /// <summary>The error codes of the game answers; the Tetris match center names the type (in a using alias) and none of its values.</summary>
    public enum ErrorCode
    {
    }
}
