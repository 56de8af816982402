/*
 * Serializable response holding a highLoad flag, false unless it is set.
 */
using System;

namespace PRIDALIN.DQ2
{
    [Serializable]
    public class HighLoadResponse
    {
        public bool highLoad = false;
    }
}
