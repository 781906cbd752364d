/*
 * Looks up story background and speaker resources by name; each lookup returns the resource of the
 * first entry whose Name matches exactly, or null when none matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoryManifest : Manifest
{
    [System.Serializable]
    public class StoryResource
    {
        public string Name;
        public GameObjectResource Resource;
    }

    public List<StoryResource> Backgrounds;
    public List<StoryResource> Speakers;

    public GameObjectResource GetBackground(string id)
    {
        StoryResource manifest = Backgrounds.Find(r => r.Name == id);
        if (manifest != null)
        {
            return manifest.Resource;
        }

        return null;
    }

    public GameObjectResource GetSpeaker(string id)
    {
        StoryResource manifest = Speakers.Find(r => r.Name == id);
        if (manifest != null)
        {
            return manifest.Resource;
        }

        return null;
    }
}
