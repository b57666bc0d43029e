/*
 * Three kinds of force description, valued 0, 1 and 2 in order.
 */
namespace Briteto.ContentLibrary {
	public enum ForceDescriptionType {
		Direct,
		DirectPoint,
		Explosion
	}
}
