/*
 * Extends activity readings with a check for Walking mode or raw mode value 512.
 */
using Lumia.Sense;

namespace SenseTestApplication.Model
{
    public static class ActivityExtensions
    {
        public static bool OnFoot(this ActivityMonitorReading reading)
        {
            return reading.Mode == Activity.Walking || (int)reading.Mode == 512;
        }
    }
}
