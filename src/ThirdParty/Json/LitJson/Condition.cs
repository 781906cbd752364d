/*
 * Internal states for the LitJson code: in an array or object, or at a property or value.
 */
namespace ThirdParty.Json.LitJson
{
	internal enum Condition {
		InArray,
		InObject,
		NotAProperty,
		Property,
		Value
	}
}
