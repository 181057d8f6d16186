/*
 * Declares a contract for objects that expose a readable, writable instance path.
 */
namespace DbControl.Model {
	public interface ISerializableObject {
		string InstancePath { get; set; }
	}
}
