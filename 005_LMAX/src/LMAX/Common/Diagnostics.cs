/*
 * Three errors for input this module does not handle: an unsupported FieldType, an unsupported
 * symbol category, or an instrument name it does not know. Each one formats its argument into a
 * fixed message with String.Format, which uses the argument's ToString. Each also keeps a
 * protected serialisation constructor, so instances can be rebuilt from SerializationInfo like the
 * LMAXException base.
 */
using System;

namespace LMAX.Common
{
    [Serializable]
    public class UnsupportedFiledTypeException : LMAXException
    {
        public UnsupportedFiledTypeException(FieldType _type)
            : base(String.Format("Field {0} are not supported.", _type))
        {}

        protected UnsupportedFiledTypeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {}
    }

    [Serializable]
    public class UnsupportedSymbolCategoryException : LMAXException
    {
        public UnsupportedSymbolCategoryException(IxteTo.DataFeeds.SymbolCategory _cat)
            : base(String.Format("Category {0} are not supported.", _cat))
        {}

        protected UnsupportedSymbolCategoryException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {}
    }

    [Serializable]
    public class UnknownSymbolException : LMAXException
    {
        public UnknownSymbolException(string _sym)
            : base(String.Format("Unknown instrument {0}.", _sym))
        {}

        protected UnknownSymbolException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {}
    }
}
