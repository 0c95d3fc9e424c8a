namespace Protocols.GameBox
{
    public enum EGameSubType
    {
    }
}
