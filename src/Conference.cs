/*
 * Holds a conference booking: schedule, name and size sent to the service, plus room, pin and
 * phone numbers read back from it.
 */
using System;

namespace Telmex
{
    public class Conference
    {
        public string Room { get; set; }

        public string Pin { get; set; }

        public DateTime StartsOn { get; set; }

        public TimeSpan Duration { get; set; }

        public string Name { get; set; }

        public int Participants { get; set; }

        public string RemoteCallPhone { get; set; }

        public string LocalCallPhone { get; set; }

    }
}
