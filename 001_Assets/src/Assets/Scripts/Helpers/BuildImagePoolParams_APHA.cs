/*
 * Carries the user and word list handed to the APHA pool builder.
 */
using System.Collections.Generic;

namespace ObdaRo
{
    public class BuildImagePoolParams_APHA
    {
        public HA_User user;
        public List<string> aphasiaWords;
    }
}
