// Stand-in for FluorineFx.RemotingServiceAttribute: marks a class whose public methods the AMF gateway lets a Flash
// client call. Nothing reads it here; the gateway's part is a plain call of the method (see the README).
using System;

namespace FluorineFx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class RemotingServiceAttribute : Attribute
    {
    }
}
