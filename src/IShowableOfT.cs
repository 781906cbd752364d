/// <summary>
/// Shows something using a context of type T, unlike IShowable.
/// </summary>
public interface IShowable<T>
{
	void Show(T context);
}
