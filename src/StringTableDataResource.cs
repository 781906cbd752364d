/// <summary>
/// Resource wrapper whose cached asset is string table data; loading and caching come from
/// Resource&lt;T&gt;.
/// </summary>
public class StringTableDataResource : Resource<Definitions.StringTableData>
{
}
