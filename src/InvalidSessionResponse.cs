/*
 * Serializable response holding an invalidSession flag, false unless it is set.
 */
using System;

namespace PRIDALIN.DQ2
{
    [Serializable]
    public class InvalidSessionResponse
    {
        public bool invalidSession = false;
    }
}
