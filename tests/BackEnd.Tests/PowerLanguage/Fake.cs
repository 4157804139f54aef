using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace BackEnd.Tests.PowerLanguage
{
    // A host object of the tests: answers property reads and calls from a table by member name; else an empty fake
    // for an interface, the default value otherwise.
    sealed class Fake : RealProxy, IRemotingTypeInfo
    {
        readonly Dictionary<string, Func<object[], object>> m_members = new Dictionary<string, Func<object[], object>>();

        Fake() : base(typeof(MarshalByRefObject)) { }

        public static T Of<T>(params object[] nameValue)
        {
            var f = new Fake();
            for (int i = 0; i < nameValue.Length; i += 2)
            {
                var v = nameValue[i + 1];
                f.m_members[(string)nameValue[i]] = v as Func<object[], object> ?? (a => v);
            }
            return (T)f.GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var name = call.MethodName.StartsWith("get_") ? call.MethodName.Substring(4) : call.MethodName;
            Func<object[], object> member;
            var ret = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
            object value = m_members.TryGetValue(name, out member) ? member(call.Args)
                : ret.IsInterface ? new Fake().GetTransparentProxy()
                : ret.IsValueType && ret != typeof(void) ? Activator.CreateInstance(ret) : null;
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }

        public string TypeName { get; set; }
        public bool CanCastTo(Type fromType, object o) { return true; }
    }
}
