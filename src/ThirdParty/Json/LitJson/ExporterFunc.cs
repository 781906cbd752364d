namespace ThirdParty.Json.LitJson
{
	/// <summary>
	/// delegate used for all dynamically created exporters
	/// </summary>
	internal delegate void ExporterFunc (object obj, JsonWriter writer);
	
	/// <summary>
	/// delegate used for custom exporters
	/// </summary>
	/// <exception cref='LitJson.JsonException'>
	/// Is thrown when there is an error exporting an object of the given type
	/// with a custom exporter
	/// </exception>
	public delegate void ExporterFunc<T> (T obj, JsonWriter writer);
}
