
/// <summary>
/// Resource type over BoardLayout; all behaviour comes from the generic base.
/// </summary>
public class BoardLayoutResource : Resource<BoardLayout>
{
}
