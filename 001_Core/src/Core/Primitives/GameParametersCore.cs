/*
 * Supplies fixed game tuning numbers through IGameParametersCore by returning private constants,
 * so every instance reports identical values that cannot change at run time.
 */
namespace Telmetra.Thronedream.Core {
    public class GameParametersCore : IGameParametersCore {

        private const int _InitialResourceGenerationAmount = 5;
        private const int _LocationDamageThresholdDivisor = 3;
        private const int _InitialCharacterLoyalty = 2;
        private const int _NumTurnsToSummarize = 4;
        private const int _RegionalInfluenceThreshold = 4;
        private const int _NationalInfluenceThreshold = 8;


        /// <summary>
        /// Each getter returns its constant, so editing a constant changes the value seen through
        /// every instance.
        /// </summary>
        public int InitialResourceGenerationAmount => _InitialResourceGenerationAmount;

        public int LocationDamageThresholdDivisor => _LocationDamageThresholdDivisor;

        public int InitialCharacterLoyalty => _InitialCharacterLoyalty;

        public int NumTurnsToSummarize => _NumTurnsToSummarize;

        public int RegionalInfluenceThreshold => _RegionalInfluenceThreshold;

        public int NationalInfluenceThreshold => _NationalInfluenceThreshold;
    }
}
