// Stand-in for the host program (Siemens.Automation.ComponentContracts), not the real host: a small working replacement.
using System;

namespace Siemens.Automation.ComponentContracts
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class PrivateAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class InternalUseAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class PublicImplementsAttribute : Attribute
    {
    }
}
