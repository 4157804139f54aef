// Stands in for the OEM framework namespaces that 009_MCTP imports and uses no member of.
namespace Cubic.CSTC.Base { class Placeholder { } }
namespace Cubic.CSTC.Gateway { class Placeholder { } }
namespace Cubic.CSTC.XSim { class Placeholder { } }
namespace Cubic.CSTC.XSim64 { class Placeholder { } }
namespace Cubic.CSTC.Broker.XSim64 { class Placeholder { } }
namespace Cubic.Broker.Log { class Placeholder { } }
namespace Cubic.Dialogs { class Placeholder { } }
namespace Cubic.Fenvivia { class Placeholder { } }
namespace Cubic.Fenvivia.Data { class Placeholder { } }
namespace Cubic.Fenvivia.Layout { class Placeholder { } }
namespace Cubic.Logging { class Placeholder { } }
namespace Fenvivia.Logging { class Placeholder { } }
namespace Fenvivia.Remote { class Placeholder { } }
namespace acMultiBroker { class Placeholder { } }
namespace XSim64 { class Placeholder { } }
