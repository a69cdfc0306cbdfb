/// <summary>
/// Lists three narrative chat types, with no behavior of its own.
/// </summary>
public enum NarrativeChatType
{
	Piffle,
	FriendText,
	FriendEmoji
}
