/*
 * Resource type over BackgroundManifest; all behaviour comes from the generic base.
 */
using UnityEngine;

public class BackgroundResource : Resource<BackgroundManifest> {
}
