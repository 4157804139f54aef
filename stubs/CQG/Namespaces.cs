// Placeholder for the CQG vendor API, which no registry serves. 002_CQGAPI imports these
// namespaces (CQG_API.cs, CQG_API_Evts.cs) and calls none of their members, so they are empty.
namespace CQG { internal static class Placeholder { } }
namespace CQG.Trader.Core { internal static class Placeholder { } }
namespace CQG.Market.Domain.Data { internal static class Placeholder { } }
