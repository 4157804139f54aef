using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("BackEnd.Tests.CollectionOrder", "BackEnd.Tests")]

namespace BackEnd.Tests
{
    // The test classes run one after another in a fixed order, MCTP's first: under Mono the first thread that runs a
    // WinForms message loop takes the quit of every later ExitThread, so MCTP's one loop for all its sessions comes first.
    public class CollectionOrder : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName.Contains(".MCTP.") ? 0 : 1).ThenBy(c => c.DisplayName);
        }
    }
}
