/*
 * Holds fixed rows of weights, one row per turn, for how many copies of a threat card to create.
 * Two tables are built once in the constructor, one for local conditions and one for units, each
 * with 51 rows covering turns 0 through 50. GetWeights selects a table by card type and a row by
 * turn.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Threat
{
    internal class ThreatDuplicateWeightsLookupTable
    {
        private readonly ImmutableArray<ImmutableArray<double>> LocalConditionWeightsTable;
        private readonly ImmutableArray<ImmutableArray<double>> UnitWeightsTable;
    
        public ThreatDuplicateWeightsLookupTable()
        {
            List<ImmutableArray<double>> weightsWorkingList = new List<ImmutableArray<double>>();
    
            // Local Conditions
            for (int i = 0; i <= 5; i++)
                weightsWorkingList.Add(new double[] { 9, 1 }.ToImmutableArray());
            for (int i = 6; i <= 10; i++)
                weightsWorkingList.Add(new double[] { 4, 6 }.ToImmutableArray());
            for (int i = 11; i <= 15; i++)
                weightsWorkingList.Add(new double[] { 1, 5, 4 }.ToImmutableArray());
            for (int i = 16; i <= 20; i++)
                weightsWorkingList.Add(new double[] { 1, 3, 6 }.ToImmutableArray());
            for (int i = 21; i <= 50; i++)
                weightsWorkingList.Add(new double[] { 1, 2, 7 }.ToImmutableArray());
            LocalConditionWeightsTable = weightsWorkingList.ToImmutableArray().ToImmutableArray();
    
            // Units
            weightsWorkingList.Clear();
            for (int i = 0; i <= 5; i++)
                weightsWorkingList.Add(new double[] { 9, 1 }.ToImmutableArray());
            for (int i = 6; i <= 10; i++)
                weightsWorkingList.Add(new double[] { 7, 3 }.ToImmutableArray());
            for (int i = 11; i <= 15; i++)
                weightsWorkingList.Add(new double[] { 5, 4, 1 }.ToImmutableArray());
            for (int i = 16; i <= 20; i++)
                weightsWorkingList.Add(new double[] { 3, 5, 2 }.ToImmutableArray());
            for (int i = 21; i <= 25; i++)
                weightsWorkingList.Add(new double[] { 2, 4, 4 }.ToImmutableArray());
            for (int i = 26; i <= 30; i++)
                weightsWorkingList.Add(new double[] { 2, 3, 5 }.ToImmutableArray());
            for (int i = 31; i <= 50; i++)
                weightsWorkingList.Add(new double[] { 2, 2, 6 }.ToImmutableArray());
            UnitWeightsTable = weightsWorkingList.ToImmutableArray().ToImmutableArray();
        }

        /// <summary>
        /// The weights of one, two, three... copies of a threat card of the given type on the given turn.
        /// </summary>
        public ImmutableArray<double> GetWeights(CardType cardType, int numTurn)
        {
            // Every card type other than Unit reads the local condition table.
            var table = cardType == CardType.Unit ? UnitWeightsTable : LocalConditionWeightsTable;
            // Turns past the last row reuse it. Turn 70 maps to index 50, giving 1, 2, 7 for local
            // conditions or 2, 2, 6 for units.
            return table[System.Math.Min(numTurn, table.Length - 1)];
        }
    }
}
