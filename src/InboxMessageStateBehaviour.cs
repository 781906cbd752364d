/*
 * Specialises ContextualWindowStateBehaviour with InboxMessageContext as its context type.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "States/InboxMessage")]
public class InboxMessageStateBehaviour : ContextualWindowStateBehaviour<InboxMessageContext>
{
}
