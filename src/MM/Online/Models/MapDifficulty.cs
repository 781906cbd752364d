/*
 * Defines three map difficulty levels; Normal is 0 and the default.
 */
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
    public enum MapDifficulty
	{
		Normal,
        Hard,
        Master,
	}
}
