// Stand-in for the management console's framework (LandetroAppFramework): the attribute that
// marks a class as a page the console can host.
using System;

namespace LandetroAppFramework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PageAttribute : Attribute
    {
    }
}
