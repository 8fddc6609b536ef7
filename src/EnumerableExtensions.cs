using System;
using System.Linq;
using System.Collections.Generic;

public static class EnumerableExtensions
{
    /// <summary>
    /// Shuffles an array
    /// </summary>
    /// <param name="source"> The array you want to shuffle</param>
    /// <returns>the shuffled array</returns>
    public static T[] Shuffle<T>(this T[] source)
    {
        // Returns a new array; the input array is never reordered because the iterator works on a
        // copy.
        return source.Shuffle(new Random()).ToArray();
    }

    /// <summary>
    /// Shuffles an array
    /// </summary>
    /// <param name="source"> The array you want to shuffle</param>
    /// <param name="rng"> The random number generator</param>
    /// <returns>the shuffled array</returns>
    public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source, Random rng)
    {
        // Checked here, outside the iterator, so null arguments throw at the call rather than at
        // first enumeration.
        if (source == null) throw new ArgumentNullException("source");
        if (rng == null) throw new ArgumentNullException("rng");

        return source.ShuffleIterator(rng);
    }

    /// <summary>
    /// Iterate through the source
    /// </summary>
    /// <param name="source"> The source</param>
    /// <param name="rng"> The random number generator</param>
    private static IEnumerable<T> ShuffleIterator<T>(this IEnumerable<T> source, Random rng)
    {
        // The copy is taken on each enumeration, so enumerating twice gives two different orders
        // from the same rng.
        var buffer = source.ToList();
        for (int i = 0; i < buffer.Count; i++)
        {
            // Fisher-Yates: pick from the not-yet-yielded range i..Count-1, then move buffer[i]
            // into the freed slot j. buffer[i] is never read again.
            int j = rng.Next(i, buffer.Count);
            yield return buffer[j];

            buffer[j] = buffer[i];
        }
    }

    /// <summary>
    /// Converts an IEnumerable to a List
    /// </summary>
    /// <param name="source"> The source</param>
    public static List<T> ConvertToList<T>(this IEnumerable<T> source){
        return source.ToList();
    }
}
