/*
 * Formats parts of the current local date and time as strings or numbers, chosen by a small typ
 * code. Every call reads the clock anew, so two calls can fall on either side of a minute or day
 * change.
 */
using System;

public class CDaT
{
    public CDaT()
    {
    }

    /// <summary>
    /// typ 0 gives year-month-day joined by hyphens and 1 gives day.month.year; any other code
    /// gives an empty string.
    /// </summary>
    public string get_date(int typ) {
        if (typ == 0) return (DateTime.Now.ToString("yyyy-MM-dd"));
        if (typ == 1) return (DateTime.Now.ToString("dd.MM.yyyy"));
        return ("");
    }

    public string get_time(int typ) {
        if (typ == 0) return (DateTime.Now.ToString("HH-mm"));
        if (typ == 1) return (DateTime.Now.ToString("HH:mm"));
        if (typ == 2) return (DateTime.Now.ToString("HH:mm:ss"));
        return ("");
    }

    public int get_timn(int typ) {
        if (typ == 0) return (DateTime.Now.Millisecond);
        if (typ == 1) return (DateTime.Now.Second);
        if (typ == 2) return (DateTime.Now.Minute);
        if (typ == 3) return (DateTime.Now.Hour);
        return (0);
    }

    /// <summary>
    /// Maps the weekday name to 1 for Monday through 7 for Sunday, which differs from DayOfWeek's
    /// own numbering, where Sunday is 0.
    /// </summary>
    public int get_dow()
    {
        DateTime dt = DateTime.Now;

        switch (dt.DayOfWeek.ToString())
        {
            case "Monday":
                return (1);
            case "Tuesday":
                return (2);
            case "Wednesday":
                return (3);
            case "Thursday":
                return (4);
            case "Friday":
                return (5);
            case "Saturday":
                return (6);
            case "Sunday":
                return (7);
        }

        return (0);
    }

    /// <summary>
    /// typ 0 to 6 selects Mo through So, with Monday first; 7 or more yields an empty string.
    /// </summary>
    public string get_wday(int typ) {
        string[] wday = { "Mo", "Tu", "We", "Th", "Fr", "Sa", "So" };
        if (typ < 7) return (wday[typ]);

        return ("");
    }

    public int get_year() {
        DateTime dt = DateTime.Now;

        return (dt.Year);
    }
}
