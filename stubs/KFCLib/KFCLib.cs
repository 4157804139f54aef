// Stands in for the quote vendor's helper libraries that 010_ElsaVia imports: Cube.KFCLib.CCycleQueueSM (the quote
// queue ElsaVia fills when one is given; it passes none) and the namespaces KFCLibNet and QuoteUtils, imported with
// no member used.
using System.Collections.Generic;

namespace Cube.KFCLib
{
    /// <summary>A cycle queue of byte records: past its capacity the oldest record goes.</summary>
    public class CCycleQueueSM
    {
        private readonly Queue<byte[]> _records = new Queue<byte[]>();
        private readonly int _capacity;

        public CCycleQueueSM(int capacity)
        {
            _capacity = capacity;
        }

        public void Add(byte[] data)
        {
            lock (_records)
            {
                _records.Enqueue(data);
                while (_records.Count > _capacity)
                    _records.Dequeue();
            }
        }
    }
}

namespace KFCLibNet
{
    /// <summary>Only makes the namespace exist for the using line.</summary>
    public static class Placeholder
    {
    }
}

namespace QuoteUtils
{
    /// <summary>Only makes the namespace exist for the using line.</summary>
    public static class Placeholder
    {
    }
}
