/// <summary>
/// Resource wrapper whose cached asset is a StoryDatabase; loading and caching come from
/// Resource&lt;T&gt;.
/// </summary>
public class StoryResource : Resource<StoryDatabase>
{
}
