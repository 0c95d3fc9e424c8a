/*
 * Starts a generic host that runs one Orleans silo clustered on localhost with SiloConfig's setup
 * and logs warnings and worse to the console; the returned task ends when the host shuts down.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Orleans.Hosting;

namespace AdventureSilo
{
    /// <summary>The start: a silo on localhost that runs until stopped (Ctrl+C).</summary>
    public static class Program
    {
        public static Task Main(string[] args)
        {
            return Host.CreateDefaultBuilder(args)
                .UseOrleans(siloBuilder =>
                {
                    siloBuilder.UseLocalhostClustering();
                    SiloConfig.Configure(siloBuilder);
                })
                .ConfigureLogging(logging => logging.AddConsole().SetMinimumLevel(LogLevel.Warning))
                .RunConsoleAsync();
        }
    }
}
