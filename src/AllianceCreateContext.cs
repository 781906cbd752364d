using MelriLor.Core;

/// <summary>
/// This class is used to pass data to the alliance create screen
/// </summary>
public class AllianceCreateContext : Singleton<AllianceCreateContext> 
{
	/// <summary>
	/// Whether the player will be creating free or paying
	/// </summary>
	private bool m_createFree;
	
    /// <summary>
    /// Gets or sets whether the alliance will be created for free.
    /// </summary>
	public bool CreateFree { get {return m_createFree;} set {m_createFree = value;} }
}	
