/*
 * Holds the assets an upsell bundle provides, and the context passed to the intro window.
 */
using UnityEngine;

public class UpsellManifest : ScriptableObject
{
    public GameObject UpsellIntroPrefab;
    public EventOfferGraphics OfferGraphics;
    public Sprite OfferButtonIcon;
}

public class UpsellContext
{
    public GameObject UpsellIntroPrefab;
    public MMStoreProduct UpsellProduct;
}
