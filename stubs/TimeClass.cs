// Stand-in for the maker's date library (Bralarex.TimeFunction.Port), which no registry serves:
// dates as whole day numbers, counted from DateTime.MinValue.
namespace Bralarex.TimeFunction.Port
{
    using System;

    public class TimeClass
    {
        public int MathDateNow()
        {
            return (int)(DateTime.Today.Ticks / TimeSpan.TicksPerDay);
        }

        public DateTime DammiDateTime(int giorno)
        {
            return new DateTime(giorno * TimeSpan.TicksPerDay);
        }
    }
}
