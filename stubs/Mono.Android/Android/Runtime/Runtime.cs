// Stand-in for Android.Runtime (Mono.Android): the binding's attributes and resource-id hook.
using System;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    /// <summary>
    /// Resource ids are the constants of each Resource class: there is one resource space and nothing
    /// to rewrite when a class is first used.
    /// </summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector) : this(name)
        {
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }
        public string Signature { get; set; }
        public string Connector { get; set; }
    }
}
