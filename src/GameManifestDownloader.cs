using UnityEngine;

/// <summary>
/// The boot screen's game-manifest download indicator; BootLoader enables it when the manifest download starts.
/// </summary>
public class GameManifestDownloader : MonoBehaviour
{
}
