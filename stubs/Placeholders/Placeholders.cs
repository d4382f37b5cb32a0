// Stand-ins for outside namespaces that HeadApp's files only import (nothing from them is called).
namespace EasyButtons { internal class Placeholder { } }
namespace MardakGames.EasyDebugLogger { internal class Placeholder { } }
namespace UnitySpeechToText.Utilities { internal class Placeholder { } }
namespace Heuristic.WebImageNS { internal class Placeholder { } }
namespace Ubiq.WebSocketJsonTransport { internal class Placeholder { } }
namespace FSB { internal class Placeholder { } }
namespace Spine.Unity { internal class Placeholder { } }
namespace Vectrosity { internal class Placeholder { } }
namespace Unity.Profiling { internal class Placeholder { } }
