/*
 * Keeps the current generation configuration, a writer suite and an artist suite, in PlayerPrefs.
 * The constructor reads it once, and UpdateGenerationConfig replaces it, writes it back and raises
 * GenerationConfigurationUpdated.
 */
using System;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Model.Enrichment;

namespace Telmetra.Thronedream.Main
{
    internal class GenerationConfigService : IGenerationConfigurationStore
    {
        public GenerationConfig GenerationConfig
        {
            get;
            private set;
        }

        public event Action<GenerationConfig> GenerationConfigurationUpdated;

        public GenerationConfigService()
        {
            GenerationConfig = LoadGenerationConfigFromPlayerPrefs();
        }

        public void UpdateGenerationConfig(GenerationConfig newConfig)
        {
            // Stored before the event is raised, so subscribers that read PlayerPrefs see the new
            // values.
            GenerationConfig = newConfig;
            SaveGenerationConfigToPlayerPrefs(GenerationConfig);
            GenerationConfigurationUpdated?.Invoke(newConfig);
        }

        private static GenerationConfig LoadGenerationConfigFromPlayerPrefs()
        {
            // WriterLevel only provides a default. Quick, Standard and Deep map to Low, Medium and
            // High, and a missing key or any other text gives Medium.
            string writerLevelString = UnityEngine.PlayerPrefs.GetString("GenerationConfig.WriterLevel", "Standard");
            WriterSuite defaultWriterLevel = writerLevelString switch
            {
                "Quick" => WriterSuite.Low,
                "Standard" => WriterSuite.Medium,
                "Deep" => WriterSuite.High,
                _ => WriterSuite.Medium
            };
            // The WriterSuite key, when present, takes priority. For example, WriterLevel "Quick"
            // with WriterSuite "High" yields High. Names other than the three presets go to the
            // WriterSuite constructor and are kept only if IsValid.
            string writerSuite = UnityEngine.PlayerPrefs.GetString("GenerationConfig.WriterSuite", defaultWriterLevel.ToString());
            WriterSuite writerSuiteObj = writerSuite switch
            {
                "Low" => WriterSuite.Low,
                "Medium" => WriterSuite.Medium,
                "High" => WriterSuite.High,
                _ => new WriterSuite(writerSuite)
            };
            if (!writerSuiteObj.IsValid)
            {
                writerSuiteObj = defaultWriterLevel;
            }
            // ArtistEffort and ArtistSuite follow the same default-then-override rules as the
            // writer keys.
            string artistTypeString = UnityEngine.PlayerPrefs.GetString("GenerationConfig.ArtistEffort", "Standard");
            ArtistSuite artistTypeBaseline = artistTypeString switch
            {
                "Quick" => ArtistSuite.Low,
                "Standard" => ArtistSuite.Medium,
                "Deep" => ArtistSuite.High,
                _ => ArtistSuite.Medium
            };
            string artistSuite = UnityEngine.PlayerPrefs.GetString("GenerationConfig.ArtistSuite", artistTypeBaseline.ToString());
            ArtistSuite artistSuiteObj = artistSuite switch
            {
                "Low" => ArtistSuite.Low,
                "Medium" => ArtistSuite.Medium,
                "High" => ArtistSuite.High,
                _ => new ArtistSuite(artistSuite)
            };
            if (!artistSuiteObj.IsValid)
            {
                artistSuiteObj = artistTypeBaseline;
            }

            return new GenerationConfig(writerSuiteObj, artistSuiteObj);
        }

        private static void SaveGenerationConfigToPlayerPrefs(GenerationConfig config)
        {
            // Presets are written under the same names the loader matches, and any other suite
            // goes through ToString, which the loader hands back to the constructor. Only the
            // WriterSuite and ArtistSuite keys are written here.
            if (config.WriterSuite == WriterSuite.Low)
            {
                UnityEngine.PlayerPrefs.SetString("GenerationConfig.WriterSuite", "Low");
            }
            else if (config.WriterSuite == WriterSuite.Medium)
            {
                UnityEngine.PlayerPrefs.SetString("GenerationConfig.WriterSuite", "Medium");
            }
            else if (config.WriterSuite == WriterSuite.High)
            {
                UnityEngine.PlayerPrefs.SetString("GenerationConfig.WriterSuite", "High");
            }
            else
            {
                UnityEngine.PlayerPrefs.SetString("GenerationConfig.WriterSuite", config.WriterSuite.ToString());
            }

            if (config.ArtistSuite == ArtistSuite.Low)
            {
                UnityEngine.PlayerPrefs.SetString("GenerationConfig.ArtistSuite", "Low");
            }
            else if (config.ArtistSuite == ArtistSuite.Medium)
            {
                UnityEngine.PlayerPrefs.SetString("GenerationConfig.ArtistSuite", "Medium");
            }
            else if (config.ArtistSuite == ArtistSuite.High)
            {
                UnityEngine.PlayerPrefs.SetString("GenerationConfig.ArtistSuite", "High");
            }
            else
            {
                UnityEngine.PlayerPrefs.SetString("GenerationConfig.ArtistSuite", config.ArtistSuite.ToString());
            }
        }
    }
}
