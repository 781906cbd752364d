/*
 * Window state asset that shows its window with an EventOfferContext.
 */
using MM.Online;
using UnityEngine;

[CreateAssetMenu(menuName = "States/EventOffer")]
public class EventOfferStateBehaviour : ContextualWindowStateBehaviour<EventOfferContext> {}
