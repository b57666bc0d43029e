/*
 * Six quest states, from Disabled at zero to Failed at 5, in declaration order.
 */
namespace Briteto.ContentLibrary.QuestModule
{
	public enum QuestStatus
	{
		Disabled,

		Available,

		Active,

		Completed,

		HandedIn,

		Failed,
	}
}
