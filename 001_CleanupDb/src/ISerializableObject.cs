/*
 * Requires a readable and writable InstancePath string, implemented by most model classes.
 */
namespace CleanupDb
{
    public interface ISerializableObject
    {
        string InstancePath { get; set; }

    }
}
