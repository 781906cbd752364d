/*
 * Asset listing resources in three download groups, each entry flagged for always retaining;
 * BootLoader passes it to CoreAssetDownload.
 */
using UnityEngine;



[CreateAssetMenu(menuName = "Loaders/PreloadAssetDownloadList")]
public class PreloadedAssetDownloadList : ScriptableObject
{
    [System.Serializable]
    public class PreloadedAsset
    {
        public ResourceObject Resource;
        public bool AlwaysRetain;
    }

    public PreloadedAsset[] BlockingDownloadAssets;
    public PreloadedAsset[] HackCityLinkedDownloadAssets;
    public PreloadedAsset[] NonBlockingDownloadAssets;
}
