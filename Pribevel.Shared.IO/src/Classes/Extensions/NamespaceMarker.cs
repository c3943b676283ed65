namespace Pribevel.Shared.IO.Classes.Extensions
{
    /// <summary>
    /// Callers import this namespace but use nothing from it; a namespace of a referenced
    /// assembly exists only while it holds a type.
    /// </summary>
    public static class SharedIOClassesExtensionsNamespace
    {
    }
}
