/*
 * A clickable cell in the layout editor showing one board gem. Init redraws the preview, colouring
 * the cell and creating child graphics based on the gem's identifier: blank for empty, "R" for
 * random, "N" for none, the element's gem for "STANDARD", and a power gem for any other
 * identifier. OnClick changes the gem using the editor's active tool and then calls Init again.
 */
using UnityEngine;
using UnityEngine.UI;
using Definitions;
using MelriLor.Core;

public class GemOption : MonoBehaviour
{
    public Image Image;
    public Text Text;
    public GameObject Panel;
    public BoardGem Gem;
    /// <summary>
    /// Any non-empty identifier other than the three reserved names counts as a power gem.
    /// </summary>
    public bool IsPowerGem { get { return Gem.Identifier != string.Empty && !IsNone && !IsRandom && !IsElemental; } }
    public bool IsElemental { get { return Gem.Identifier == "STANDARD"; } }
    public bool IsRandom { get { return Gem.Identifier == "RANDOM"; } }
    public bool IsNone { get { return Gem.Identifier == "NONE"; } }
    public bool HasPopper { get { return Gem.BlockBehaviour != null; } }

    public void Init(BoardGem gem)
    {
        // Existing previews are cleared first, so calling Init again does not pile up graphics.
        Panel.DestroyChildrenImmediate();
        Gem = gem;
        Image = GetComponent<Image>();
        Element element = Elements.CreateByIndex((int)gem.ElementType);
        // The element colour stays as the tint for elemental and power gems; only the random and
        // none branches override it.
        Color c = element.Colour;
        Gem gemBehaviour = null;
        // An empty identifier returns early, so no popper icon is drawn even when a block
        // behaviour is set.
        if (string.IsNullOrEmpty(Gem.Identifier))
        {
            c = Color.white;
            Text.text = string.Empty;
            Image.color = c;
            return;
        }

        if (IsRandom)
        {
            Text.text = "R";
            c = Color.grey;
        }
        else if (IsNone)
        {
            Text.text = "N";
            c = Color.black;
        }
        else if (IsElemental)
        {
            Text.text = string.Empty;
            Definitions.GemDefinition elem = GemDatabaseManager.Database.GetGemDefinition(element.Identifier);
            GameObject go2 = GameObject.Instantiate(elem.Graphics);
            gemBehaviour = (Gem)go2.GetComponent<Gem>();
            gemBehaviour.DisablePositioning = true;
            go2.transform.parent = Panel.transform;
            go2.transform.localScale = new Vector2(60, 60);
            go2.transform.localPosition = new Vector3(0, 0, -1);
            go2.SetActive(false);
        }
        else if (IsPowerGem)
        {
            PowerGemDefinition pwrgem = GemDatabaseManager.Database.GetPowerGemDefinition(Gem.Identifier);
            GameObject go2 = pwrgem.GetElementPrefab(Gem.ElementType);
            GameObject go3 = GameObject.Instantiate(go2, Vector3.zero, Quaternion.identity) as GameObject;
            gemBehaviour = go3.GetComponent<Gem>();
            gemBehaviour.DisablePositioning = true;
            go3.transform.parent = Panel.transform;
            go3.transform.localScale = new Vector2(60, 60);
            go3.transform.localPosition = new Vector3(0, 0, -1);
        }
        Image.color = c;
        // The popper icon is layered over any gem except a none gem, including random ones.
        if (!IsNone && HasPopper)
        {
            GameObject popper = GameObject.Instantiate(Gem.BlockBehaviour.Icon);
            popper.transform.parent = Panel.transform;
            popper.transform.localScale = new Vector2(60, 60);
            popper.transform.localPosition = new Vector3(0, 0, -1);
        }
    }

    public void OnClick()
    {
        BoardToolSelect tool = SceneSingleton<BoardLayoutEditor>.Instance.ToolSelect;
        if (tool != null)
        {
            // Tool modes are checked in a fixed order: clear popper, copy popper, clear power gem,
            // then paint.
            if (tool.ClearPopper)
            {
                Gem.BlockBehaviour = null;
            }
            else if (tool.HasPopper)
            {
                Gem.BlockBehaviour = tool.GemOption.Gem.BlockBehaviour;
            }
            else if (tool.ClearPowerGem)
            {
                // Clearing turns a power gem back into a standard gem of the same element and
                // leaves other gems unchanged.
                if (IsPowerGem)
                {
                    Gem.Identifier = "STANDARD";
                }
            }
            else
            {
                // An elemental tool only recolours a power gem: with a fire standard tool on a
                // power gem, the identifier stays and the element type becomes fire. Other tools
                // replace the identifier and keep the element type.
                if (!tool.GemOption.IsElemental || !IsPowerGem)
                {
                    Gem.Identifier = tool.GemOption.Gem.Identifier;
                }
                if (tool.GemOption.IsElemental)
                {
                    Gem.ElementType = tool.GemOption.Gem.ElementType;
                }
            }
            // The preview is redrawn after every edit so the cell matches the changed gem.
            Init(Gem);
        }
    }
}
