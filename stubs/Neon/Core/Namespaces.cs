// Stand-in for namespaces of the Neon engine that the game's files import without using any type of them.
namespace Neon { }
namespace Neon.Signals { }
namespace Neon.Multiplayer { }
namespace Neon.MVVM.Views { }
namespace Neon.Core.RPC { }
namespace Neon.Core.SDK { }
namespace Neon.Core.SDK.DebugOverlay { }
namespace Neon.Core.Graphics { }
namespace Neon.Core.Data { }
namespace Neon.Core.Math { }
namespace Neon.Core.MessageHandling { }
namespace Neon.Core.Networking { }
namespace Neon.Core.Network { }
namespace Neon.Core.Network.Messages { }
namespace Neon.Core.IO.WireProtocols { }
namespace Neon.Apps.GameServer { }
namespace Neon.Entities.Components { }
