/*
 * Defines the actions a game message can trigger and the message categories.
 */
using MelriLor.FenbeLio;
using UnityEngine;

namespace Inbox
{
	public enum GameMessageAction
	{
		None,
		DisableAds,
		ForceCloudSync,

		NumTypes
	}

	public enum GameMessageType
	{
		AppAnnouncement,
		CustomerSupport,
		NumMessageTypes,
	}
}
