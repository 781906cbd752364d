/*
 * Marker component; Unity's SelectionBase attribute makes scene clicks select this object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[SelectionBase]
public class SelectionBase : MonoBehaviour
{
}
