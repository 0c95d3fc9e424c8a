using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>Grain access for code that is not a grain (rooms, robots); the start sets GrainFactory.</summary>
    public static class GrainHelp
    {
        public static IGrainFactory GrainFactory { get; set; }
    }
}
