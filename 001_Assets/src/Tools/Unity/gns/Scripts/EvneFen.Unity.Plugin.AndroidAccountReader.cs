/*
 * Empty class with only a parameterless constructor; it holds no state or behaviour.
 */
using UnityEngine;

namespace EvneFen.Unity.Plugin {
    public class AndroidAccountReader {

        public AndroidAccountReader() {
        }
    }
}
