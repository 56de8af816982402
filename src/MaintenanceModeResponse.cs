/*
 * Serializable response holding an inMaintenance flag, false unless it is set.
 */
using System;

namespace PRIDALIN.DQ2
{
    [Serializable]
    public class MaintenanceModeResponse
    {
        public bool inMaintenance = false;
    }
}
