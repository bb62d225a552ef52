using Telmetra.Thronedream.Core.Operations;

namespace Telmetra.Thronedream.Model.Enrichment;

/// <summary>Stores the generation configuration and informs callers if the configuration changes within the current session.</summary>
public interface IGenerationConfigurationStore
{
    /// <summary>Triggered when the configuration has been updated.</summary>
    event Action<GenerationConfig> GenerationConfigurationUpdated;
    
    /// <summary>Returns the last cached configuration for generative tasks.</summary>
    GenerationConfig GenerationConfig { get; }
    
    /// <summary>Updates the configuration cache,  when the configuration changes. </summary>
    void UpdateGenerationConfig(GenerationConfig newConfig);
}
