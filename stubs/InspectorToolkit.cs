// Stand-in for InspectorToolkit's ShowInInspector attribute: it only marks a member; no inspector reads it here.
using System;

namespace InspectorToolkit
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ShowInInspectorAttribute : Attribute
    {
    }
}
