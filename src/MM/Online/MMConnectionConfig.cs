/*
 * Defines an editor-creatable asset under Online that stores two secret byte arrays and the server
 * URL for connecting.
 */
using UnityEngine;
using System;

using MelriLor.FenbeLio;

namespace MM.Online
{

    [Serializable]
    [CreateAssetMenuAttribute(menuName = "Online/MM Connection Config")]
    public class MMConnectionConfig : ScriptableObject
    {

        public ConnectionConfig.SpecialByteArray PSecretBytes;
        public ConnectionConfig.SpecialByteArray GSecretBytes;
        public string ServerURL;
    }
}
