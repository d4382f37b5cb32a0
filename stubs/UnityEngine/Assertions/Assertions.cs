// Stand-in for UnityEngine.Assertions: HeadApp's files only import the namespace.
namespace UnityEngine.Assertions { internal class Placeholder { } }
