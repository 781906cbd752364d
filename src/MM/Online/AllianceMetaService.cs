namespace MM.Online
{
    /// <summary>
    /// Alliance data that is the same for every player; registered with the other game-server services.
    /// </summary>
    public class AllianceMetaService : MMService
    {
    }
}
