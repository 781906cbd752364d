/// <summary>
/// Shows something without an argument; IShowable&lt;T&gt; is the variant that takes a context.
/// </summary>
public interface IShowable
{
	void Show();
}
