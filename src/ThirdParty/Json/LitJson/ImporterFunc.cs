namespace ThirdParty.Json.LitJson
{
	/// <summary>
	/// delegate used for all dynamically created and primitive type importers
	/// </summary>
	internal delegate object ImporterFunc (object input);
	
	/// <summary>
	/// delegate used for custom importers
	/// </summary>
	/// <returns>
	/// Instance of the new type built from the given JSON data.
	/// </returns>
	/// <exception cref='LitJson.JsonException'>
	/// Is thrown when there is an error importing JSON into a type
	/// with a custom importer
	/// </exception>
	public delegate TValue ImporterFunc<TJson, TValue> (TJson input);
}
