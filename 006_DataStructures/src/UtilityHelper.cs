/*
 * Registers ProbabilityService as the one shared IProbabilityService in the given service
 * collection.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Telmetra.Utility;

public static class UtilityHelper
{
    public static void RegisterServices(IServiceCollection serviceCollection)
    {
        serviceCollection.AddSingleton<IProbabilityService, ProbabilityService>();
    }
}
