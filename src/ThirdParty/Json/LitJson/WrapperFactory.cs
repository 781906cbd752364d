/*
 * Parameterless delegate returning an IJsonWrapper, so callers choose how wrappers are produced.
 */
namespace ThirdParty.Json.LitJson
{
	public delegate IJsonWrapper WrapperFactory ();
}
