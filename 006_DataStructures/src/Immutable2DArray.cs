/*
 * A fixed-size 2D array wrapper that is read by indexer and changed only through Set, which copies
 * the whole array and writes one cell, so each change costs a full copy and earlier instances keep
 * their contents.
 */
using Newtonsoft.Json;

namespace Telmetra.Utility;

public readonly struct Immutable2DArray<T>
{
    public static readonly Immutable2DArray<T> Empty = new Immutable2DArray<T>(0, 0);

    [field: JsonProperty]
    private readonly T[,] Array;

    [JsonIgnore()]
    public int Rows => Array.GetLength(0);

    [JsonIgnore()]
    public int Columns => Array.GetLength(1);

    public Immutable2DArray(int x, int y) => Array = new T[x, y];

    [JsonConstructor()]
    public Immutable2DArray(T[,] array) => Array = (T[,])array.Clone();

    public T this[int x, int y] => Array[x, y];

    public Immutable2DArray<T> Set(int x, int y, T value)
    {
        var array = new Immutable2DArray<T>(Array);
        array.Array[x, y] = value;
        return array;
    }
}
