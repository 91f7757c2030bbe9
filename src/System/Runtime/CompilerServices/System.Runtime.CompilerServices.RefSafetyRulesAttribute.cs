/*
 * Declares a module-level attribute that stores one integer Version. It can be applied at most
 * once per module and is not inherited.
 */
namespace System.Runtime.CompilerServices
{
    [System.AttributeUsage(
        System.AttributeTargets.Module,
        Inherited = false,
        AllowMultiple = false)]
    internal sealed class RefSafetyRulesAttribute : System.Attribute
    {
        public readonly int Version;
        public RefSafetyRulesAttribute(int version) => this.Version = version;
    }
}
