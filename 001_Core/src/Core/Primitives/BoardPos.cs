/*
 * A board position held as an immutable row and column pair and compared by value, where (-1, -1)
 * marks an undefined position. Newtonsoft.Json builds it through the two-argument constructor and
 * skips IsUndefined.
 */
using Newtonsoft.Json;
using System;

namespace Telmetra.Thronedream.Core {
    public readonly struct BoardPos : IEquatable<BoardPos> {

        public static readonly BoardPos Undefined = new BoardPos(-1, -1);

        public readonly int Row;
        public readonly int Column;

        [JsonIgnore]
        public bool IsUndefined => this == Undefined;

        [JsonConstructor]
        public BoardPos(int row, int column) {
            Row = row;
            Column = column;
        }

        public bool IsAdjacentTo(BoardPos other) {
            // Only orthogonal neighbours count: (2, 3) and (2, 4) give 0 + 1 = 1, while the
            // diagonal (3, 4) gives 2.
            return Math.Abs(Row - other.Row) + Math.Abs(Column - other.Column) == 1;
        }

        public bool Equals(BoardPos other) {
            return Row == other.Row && Column == other.Column;
        }

        public override bool Equals(object obj) {
            return obj is BoardPos other && Equals(other);
        }

        public override int GetHashCode() {
            return HashCode.Combine(Row, Column);
        }

        public static bool operator ==(BoardPos pos1, BoardPos pos2) {
            return pos1.Equals(pos2);
        }

        public static bool operator !=(BoardPos pos1, BoardPos pos2) {
            return !pos1.Equals(pos2);
        }

        public override string ToString() {
            return $"({Row}, {Column})";
        }
    }
}
