/*
 * Serializable record pairing a gem's graphics prefab with its element type.
 */
using UnityEngine;
using MelriLor.Core;
using MM.Online.Models;
using System;

namespace Definitions
{
    [Serializable]
    public class GemDefinition
    {
        public GameObject Graphics;
        public Element.Type Element;
    }
}
