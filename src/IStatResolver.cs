/// <summary>
/// Computes a value-typed stat for a Monster; the struct constraint rules out reference types.
/// </summary>
public interface IStatResolver<T> where T : struct
{
	T GetValue(Monster monster);
}
