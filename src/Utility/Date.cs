/*
 * Day and week values are reduced to a whole-day count from DateTime.MinValue, so equality, order
 * and subtraction are plain int operations and the time of day is dropped on construction.
 * DateRange and PageRange are ranges with both ends included. DateTimeExtension supplies the
 * Monday-first week helpers that Week and Counter rely on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ProtoBuf;

namespace Utility
{
    /// <summary>A calendar day, saved as its day number.</summary>
    [ProtoContract]
    public struct Date : IEquatable<Date>, IComparable<Date>, IFormattable
    {
        [ProtoMember(1)]
        private int dayNumber;

        public Date(DateTime dateTime)
        {
            // Ticks of a midnight divide exactly by TicksPerDay, so 0001-01-01 is day 0 and
            // 0001-01-02 is day 1, whatever the time of day given.
            dayNumber = (int)(dateTime.Date.Ticks / TimeSpan.TicksPerDay);
        }

        public static Date MinValue => new Date(DateTime.MinValue);
        /// <summary>
        /// Reads the local clock.
        /// </summary>
        public static Date Today => new Date(DateTime.Now);

        /// <summary>
        /// The int is widened to long before the multiply, so it does not overflow; the result is
        /// midnight with DateTimeKind.Unspecified.
        /// </summary>
        public DateTime InnerDateTime => new DateTime(dayNumber * TimeSpan.TicksPerDay);

        /// <summary>
        /// Round-trips through DateTime, so it throws where DateTime.AddDays would leave the
        /// calendar range.
        /// </summary>
        public Date AddDays(int days) => new Date(InnerDateTime.AddDays(days));

        public bool IsBetween(Date start, Date end) => start <= this && this <= end;

        /// <summary>
        /// Equality, hashing and ordering all use dayNumber alone, so they agree with the operators
        /// below.
        /// </summary>
        public bool Equals(Date other) => dayNumber == other.dayNumber;
        public override bool Equals(object obj) => obj is Date other && Equals(other);
        public override int GetHashCode() => dayNumber;
        public int CompareTo(Date other) => dayNumber.CompareTo(other.dayNumber);

        public static bool operator ==(Date a, Date b) => a.dayNumber == b.dayNumber;
        public static bool operator !=(Date a, Date b) => a.dayNumber != b.dayNumber;
        public static bool operator <(Date a, Date b) => a.dayNumber < b.dayNumber;
        public static bool operator >(Date a, Date b) => a.dayNumber > b.dayNumber;
        public static bool operator <=(Date a, Date b) => a.dayNumber <= b.dayNumber;
        public static bool operator >=(Date a, Date b) => a.dayNumber >= b.dayNumber;
        /// <summary>The number of days from b to a.</summary>
        public static int operator -(Date a, Date b) => a.dayNumber - b.dayNumber;

        public override string ToString() => InnerDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        /// <summary>
        /// A null format falls back to the same yyyy-MM-dd as ToString().
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider) => InnerDateTime.ToString(format ?? "yyyy-MM-dd", formatProvider);
    }

    /// <summary>A week, Monday to Sunday, saved as the day number of its Monday.</summary>
    [ProtoContract]
    public struct Week : IEquatable<Week>, IComparable<Week>
    {
        [ProtoMember(1)]
        private int firstDayNumber;

        public Week(DateTime dateTime)
        {
            // Stores the Monday's day number, so a Wednesday on day 9 gives Monday day 7.
            firstDayNumber = (int)(dateTime.Date.FirstDayOfWeek().Ticks / TimeSpan.TicksPerDay);
        }

        /// <summary>
        /// This is the week starting day 7, the second week of the calendar, not the one holding
        /// DateTime.MinValue.
        /// </summary>
        public static Week MinValue => new Week(DateTime.MinValue.AddDays(7));

        public DateTime InnerDateTime => FirstDate;
        public DateTime FirstDate => new DateTime(firstDayNumber * TimeSpan.TicksPerDay);
        public DateTime LastDate => FirstDate.AddDays(6);

        public bool Equals(Week other) => firstDayNumber == other.firstDayNumber;
        public override bool Equals(object obj) => obj is Week other && Equals(other);
        public override int GetHashCode() => firstDayNumber;
        public int CompareTo(Week other) => firstDayNumber.CompareTo(other.firstDayNumber);

        public static bool operator ==(Week a, Week b) => a.firstDayNumber == b.firstDayNumber;
        public static bool operator !=(Week a, Week b) => a.firstDayNumber != b.firstDayNumber;
        public static bool operator <=(Week a, Week b) => a.firstDayNumber <= b.firstDayNumber;
        public static bool operator >=(Week a, Week b) => a.firstDayNumber >= b.firstDayNumber;
        public static bool operator <(Week a, Week b) => a.firstDayNumber < b.firstDayNumber;
        public static bool operator >(Week a, Week b) => a.firstDayNumber > b.firstDayNumber;
    }

    /// <summary>The days from StartDate to EndDate, both included.</summary>
    [ProtoContract]
    public class DateRange
    {
        [ProtoMember(1)]
        public Date StartDate { get; set; }
        [ProtoMember(2)]
        public Date EndDate { get; set; }

        /// <summary>
        /// Both ends are included, so a range whose StartDate is after EndDate contains nothing.
        /// </summary>
        public bool Contains(Date date) => StartDate <= date && date <= EndDate;

        public List<Date> GetAllDates()
        {
            var dates = new List<Date>();
            // Steps one day at a time, so a five-day range gives five dates and an inverted range
            // gives an empty list.
            for (var date = StartDate; date <= EndDate; date = date.AddDays(1))
            {
                dates.Add(date);
            }
            return dates;
        }
    }

    /// <summary>Items Start to End of a list, counted from 1, both included.</summary>
    public class PageRange
    {
        public int Start { get; set; }
        public int End { get; set; }

        /// <summary>
        /// There is no check that start is at most end; SafeGetRange and GetAllRanges turn such a
        /// range into nothing.
        /// </summary>
        public PageRange(int start, int end)
        {
            Start = start;
            End = end;
        }
    }

    /// <summary>
    /// Monday-first helpers: DayOfWeekNum maps Sunday to 7, so FirstDayOfWeek of a Sunday goes back
    /// six days.
    /// </summary>
    public static class DateTimeExtension
    {
        public static Date ToDate(this DateTime dateTime) => new Date(dateTime);

        /// <summary>The start of the hour of dateTime.</summary>
        public static DateTime HourTime(this DateTime dateTime) => dateTime.Date.AddHours(dateTime.Hour);

        /// <summary>Monday 1 to Sunday 7.</summary>
        public static int DayOfWeekNum(this DateTime dateTime) => dateTime.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)dateTime.DayOfWeek;

        /// <summary>The Monday of the week of dateTime.</summary>
        public static DateTime FirstDayOfWeek(this DateTime dateTime) => dateTime.AddDays(1 - dateTime.DayOfWeekNum());

        /// <summary>The ISO week number of the year.</summary>
        public static int WeekRangeOfYear(this DateTime dateTime) => ISOWeek.GetWeekOfYear(dateTime);

        /// <summary>
        /// Uses the day's midnight, and ISO weeks also begin on Monday, so every day of one Week
        /// gets the same number here.
        /// </summary>
        public static int WeekRangeOfYear(this Date date) => WeekRangeOfYear(date.InnerDateTime);

        /// <summary>yyyyMMdd, comparable as a number.</summary>
        public static string ToYMDString(this DateTime dateTime) => dateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
    }
}
