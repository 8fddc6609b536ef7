using System;
/// <summary>
/// Both ends are inclusive, so a date equal to start or end counts as between. If start is after
/// end, no date matches. DateTime.Compare ignores Kind.
/// </summary>
internal static class DateTimeUtility
{
   /// <summary>
    /// Seeing if the provided date is between two provided dates 
    /// </summary>
    /// <param name="date"> The provided date </param>
    /// <param name="start"> The starter date range </param>
    /// <param name="end"> The last date range </param>
    /// 
    /// <returns>
    /// Returns true or false
    /// 
    /// True: If the date is between
    /// False: If the date is outside the range
    /// </returns>
    public static bool IsBewteenTwoDates(this DateTime date, DateTime start, DateTime end)
    {
        //Seeing if the provided date is getting started after the date range
        bool afterDateRangeStarts = DateTime.Compare(date, start) >= 0;
        //Seeing if the provided date is getting started before the date range
        bool beforeDateRangeEnds = DateTime.Compare(date, end) <= 0;

        //Returns if the provided date is in range
        if (afterDateRangeStarts && beforeDateRangeEnds)      return true;
        //Returns if the provided date is out of range
        else                                                  return false;
    }
}
