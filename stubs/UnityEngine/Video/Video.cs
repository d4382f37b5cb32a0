// Stand-in for UnityEngine.Video: HeadApp's files only import the namespace.
namespace UnityEngine.Video { internal class Placeholder { } }
