// Stand-in for DOTween (DG.Tweening): HeadApp's files only import its namespaces, no tween is called.
namespace DG.Tweening { internal class Placeholder { } }
namespace DG.Tweening.Plugins.Options { internal class Placeholder { } }
