/*
 * Describes server state: a single-precision version, an optional minimum client version, a
 * landing message with optional update time, a maintenance flag and an optional tip list update
 * time.
 */
using System;

namespace DorroVel.GMR.Dto
{
    public class ServerStateDto
    {
        public Single Version { get; set; }
        public Single? MinClientVersion { get; set; }
        public DateTime? LandingMessageUpdate { get; set; }
        public string LandingMessage { get; set; }
        public bool IsInMaintenance { get; set; }
        public DateTime? TipListUpdate { get; set; }
    }
}
